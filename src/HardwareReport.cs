/*
 * Prints a machine fingerprint built from WMI hardware queries. Main quits silently once the clock
 * passes a fixed cutoff. Otherwise it joins three values with no separators: the first removable
 * drive's volume name, the baseboard serial with non-alphanumerics removed, and the volume serial
 * of the drive holding the current directory. It then waits for a key. Each query helper reads
 * only the first object WMI returns and gives an empty string when none comes back.
 */
using System;
using System.IO;
using System.Text;
using System.Management;
using System.Security.Cryptography;
using System.Text.RegularExpressions;
using System.Runtime.CompilerServices;

namespace HardwareLicense
{
    internal class HardwareReport
    {
		[MethodImpl(MethodImplOptions.NoInlining)]
        static void Main(string[] args)
        {
            DateTime now = DateTime.Now;
            DateTime expiry = new DateTime(2021, 2, 1);
            // Exit code 0 with nothing printed, so a caller cannot tell expiry apart from a normal
            // run by exit status alone.
            if (now > expiry)
            {
                Environment.Exit(0);
            }
            // With no separators, the boundary between the three parts cannot be recovered from
            // the printed text.
            Console.WriteLine(GetBiosSerial() + GetDiskSerial() + GetVolumeSerial(System.IO.Path.GetPathRoot(new FileInfo(Directory.GetCurrentDirectory()).FullName)));
            Console.ReadKey();
        }
		[MethodImpl(MethodImplOptions.NoInlining)]
        public static string GetProcessorId()
        {
            string serial = string.Empty;
            // Excludes USB-attached disks, then takes the first remaining drive's serial.
            ManagementObjectSearcher hardDiskSearcher = new ManagementObjectSearcher("SELECT * FROM Win32_DiskDrive WHERE InterfaceType <> 'USB'");
            foreach (ManagementObject hardDisk in hardDiskSearcher.Get())
            {
                serial = hardDisk["SerialNumber"].ToString();
                break;
            }

            return Regex.Replace(serial, "[^a-zA-Z0-9]", "");
        }
		[MethodImpl(MethodImplOptions.NoInlining)]
        public static string GetBoardSerial()
        {
            string cpuInfo = string.Empty;
            // Only the first processor's serial is read, and it is returned without filtering
            // characters.
            ManagementObjectSearcher searcher = new ManagementObjectSearcher("SELECT * FROM Win32_Processor");
            foreach (ManagementObject mo in searcher.Get())
            {
                cpuInfo = mo["SerialNumber"].ToString();
                break;
            }

            return cpuInfo;
        }
		[MethodImpl(MethodImplOptions.NoInlining)]
        public static string GetBiosSerial()
        {
            string diskName = string.Empty;
            // DriveType=2 selects removable logical disks; the first one's volume name is
            // returned.
            ManagementObjectSearcher diskSearch = new ManagementObjectSearcher("SELECT * FROM Win32_LogicalDisk WHERE DriveType=2");
            foreach (ManagementObject disk in diskSearch.Get())
            {
                diskName = disk["VolumeName"].ToString();
                break;
            }

            return diskName;
        }
		[MethodImpl(MethodImplOptions.NoInlining)]
        public static string GetDiskSerial()
        {
            string mbInfo = string.Empty;
            ManagementObjectSearcher searcher = new ManagementObjectSearcher("SELECT * FROM Win32_BaseBoard");
            foreach (ManagementObject mo in searcher.Get())
            {
                mbInfo = mo["SerialNumber"].ToString();
                break;
            }

            // Keeps only ASCII letters and digits, for example "AB-12 3" becomes "AB123".
            return Regex.Replace(mbInfo, "[^a-zA-Z0-9]", "");
        }
		[MethodImpl(MethodImplOptions.NoInlining)]
        public static string GetVolumeSerial(string volumeRoot)
        {
            string serial;

            // fallback for any supplied invalid volume root
            if (string.IsNullOrEmpty(volumeRoot))
            {
                // When no root is given, the first drive reporting ready supplies it.
                foreach (var drive in DriveInfo.GetDrives())
                {
                    if (drive.IsReady)
                    {
                        volumeRoot = drive.RootDirectory.ToString();
                        break;
                    }
                }
            }

            // remove trailing directory separation character
            if (!string.IsNullOrEmpty(volumeRoot) && volumeRoot.EndsWith(@"\"))
            {
                // WMI DeviceID values have no trailing separator, so "C:\" becomes "C:" before
                // building the object path.
                volumeRoot = volumeRoot.Substring(0, volumeRoot.Length - 1);
            }

            // ensure the management object is fresh by disposing when finished
            ManagementObject disk = new ManagementObject(@"win32_logicaldisk.deviceid=""" + volumeRoot + @"""");
            // Get loads the object's properties before the indexer reads them.
            disk.Get();
            serial = disk["VolumeSerialNumber"].ToString();
            disk.Dispose();

            return serial;
        }
		[MethodImpl(MethodImplOptions.NoInlining)]
        private static string GetMd5Hash(string input)
        {
            MD5CryptoServiceProvider md5 = new MD5CryptoServiceProvider();
            byte[] data = Encoding.UTF8.GetBytes(input);
            data = md5.ComputeHash(data);
            StringBuilder builder = new StringBuilder();
            foreach (byte byteStr in data)
            {
                // Each hash byte becomes two lowercase hex digits, so 0x0A gives "0a" and the
                // 16-byte MD5 yields 32 characters.
                builder.Append(byteStr.ToString("X2").ToLower());
            }

            return builder.ToString();
        }

    }
}
