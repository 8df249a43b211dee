using System.Diagnostics;
using HardwareLicense;
using Xunit;

public class HardwareReportTests
{
    [Fact]
    public void StartExitsZeroWithoutOutputAfterExpiry()
    {
        var start = new ProcessStartInfo("dotnet", typeof(HardwareReport).Assembly.Location) { RedirectStandardOutput = true, RedirectStandardInput = true };
        using var process = Process.Start(start)!;
        string output = process.StandardOutput.ReadToEnd();
        process.WaitForExit();
        Assert.Equal(0, process.ExitCode);
        Assert.Equal("", output);
    }
}
