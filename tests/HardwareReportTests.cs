/*
 * Tests HardwareReport against small WMI repositories in JSON: UseRepository writes one, and each
 * test then calls a HardwareReport method and checks the value it picks. Every test reuses the
 * same file and the process-wide WMI_REPOSITORY variable, so a test must call UseRepository just
 * before the method it checks. One test instead runs the built assembly as a child process.
 */
using System.Diagnostics;
using System.IO;
using System.Linq;
using HardwareLicense;
using Xunit;

// One class, so that the tests, which each point WMI_REPOSITORY at their own file, don't run at once.
public class HardwareReportTests
{
    private static void UseRepository(string json)
    {
        // Every call overwrites this single file, so only the last repository written stays
        // visible.
        string file = Path.Combine(System.AppContext.BaseDirectory, "wmi-repository.json");
        File.WriteAllText(file, json);
        System.Environment.SetEnvironmentVariable("WMI_REPOSITORY", file);
    }

    [Fact]
    public void StartExitsZeroWithoutOutputAfterExpiry()
    {
        var start = new ProcessStartInfo("dotnet", typeof(HardwareReport).Assembly.Location) { RedirectStandardOutput = true, RedirectStandardInput = true };
        using var process = Process.Start(start)!;
        // Reading all output before WaitForExit keeps the child from blocking on a full output
        // pipe.
        string output = process.StandardOutput.ReadToEnd();
        process.WaitForExit();
        Assert.Equal(0, process.ExitCode);
        Assert.Equal("", output);
    }

    [Fact]
    public void GetProcessorIdReadsFirstNonUsbDiskSerial()
    {
        // The USB disk is skipped and the first other disk wins, with spaces and the hyphen
        // dropped, so " WD-12 34 " gives "WD1234". The IDE disk after it is never reached.
        UseRepository("""{"Win32_DiskDrive": [{"InterfaceType": "USB", "SerialNumber": "USB1"}, {"InterfaceType": "SCSI", "SerialNumber": " WD-12 34 "}, {"InterfaceType": "IDE", "SerialNumber": "IDE9"}]}""");
        Assert.Equal("WD1234", HardwareReport.GetProcessorId());
    }

    [Fact]
    public void GetBoardSerialReadsFirstProcessorSerial()
    {
        UseRepository("""{"Win32_Processor": [{"SerialNumber": "CPU-1"}, {"SerialNumber": "CPU-2"}]}""");
        Assert.Equal("CPU-1", HardwareReport.GetBoardSerial());
    }

    [Fact]
    public void GetBiosSerialReadsRemovableVolumeNameOrEmpty()
    {
        // Only the DriveType 2 disk qualifies. The second repository has none, so the result is an
        // empty string, not an error.
        UseRepository("""{"Win32_LogicalDisk": [{"DeviceID": "C:", "DriveType": 3, "VolumeName": "System"}, {"DeviceID": "E:", "DriveType": 2, "VolumeName": "KEY"}]}""");
        Assert.Equal("KEY", HardwareReport.GetBiosSerial());
        UseRepository("""{"Win32_LogicalDisk": [{"DeviceID": "C:", "DriveType": 3, "VolumeName": "System"}]}""");
        Assert.Equal("", HardwareReport.GetBiosSerial());
    }

    [Fact]
    public void GetDiskSerialKeepsLettersAndDigitsOfBaseboardSerial()
    {
        UseRepository("""{"Win32_BaseBoard": [{"SerialNumber": "AB-12 3"}]}""");
        Assert.Equal("AB123", HardwareReport.GetDiskSerial());
    }

    [Fact]
    public void GetVolumeSerialLooksUpDriveWithoutTrailingSeparator()
    {
        string firstReady = DriveInfo.GetDrives().First(drive => drive.IsReady).RootDirectory.ToString();
        UseRepository($$"""{"Win32_LogicalDisk": [{"DeviceID": "{{firstReady}}", "VolumeSerialNumber": "0000FFFF"}, {"DeviceID": "C:", "VolumeSerialNumber": "A4F2C91E"}]}""");
        // A path of "C:\" must find the entry stored as "C:". An empty argument must give the
        // first ready drive's entry. A drive with no entry makes the lookup throw.
        Assert.Equal("A4F2C91E", HardwareReport.GetVolumeSerial(@"C:\"));
        Assert.Equal("0000FFFF", HardwareReport.GetVolumeSerial(""));
        Assert.ThrowsAny<System.Exception>(() => HardwareReport.GetVolumeSerial(@"Z:\"));
    }
}
