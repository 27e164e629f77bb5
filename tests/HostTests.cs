using System;
using System.Diagnostics;
using System.IO;
using Xunit;

// Each run is a host process in a folder of its own: the static constructor runs once per process.
public class HostTests
{
    const string Proxy = "e7599d4b20b3478d9433f600196733a0_Proxy.dll";
    const string Template = "ProxyDllTemplate.tpl";

    static string NewFolder()
    {
        string folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(folder);
        foreach (string file in new[] { "Host.exe", "ParkingDropKerb_D13.dll", Template })
            File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, file), Path.Combine(folder, file));
        return folder;
    }

    static (int ExitCode, string Output) RunHost(string folder)
    {
        var start = new ProcessStartInfo("mono", "Host.exe ParkingDropKerb_D13.dll Subassembly.ParkingDropKerb_D13")
        {
            WorkingDirectory = folder, UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true
        };
        using (Process host = Process.Start(start))
        {
            // Standard error is appended after standard output, so the compiler errors checked in
            // the broken-template case reach the returned text.
            string output = host.StandardOutput.ReadToEnd() + host.StandardError.ReadToEnd();
            host.WaitForExit();
            return (host.ExitCode, output);
        }
    }

    static void AssertFourCalls((int ExitCode, string Output) run)
    {
        Assert.Equal(0, run.ExitCode);
        string[] calls = { "GetLogicalNames", "GetInputParameters", "GetOutputParameters", "Draw" };
        // The output must hold exactly these four lines in this order, each with the same name,
        // version and token prefix.
        Assert.Equal(Array.ConvertAll(calls, call => "ParkingDropKerb_D13 13.4.1358.0 (e7599d4b20b3478d9433f600196733a0): " + call),
            run.Output.Trim().Split('\n'));
    }

    [Fact]
    public void FirstUseBuildsProxyAndForwardsCalls()
    {
        string folder = NewFolder();
        AssertFourCalls(RunHost(folder));
        Assert.True(File.Exists(Path.Combine(folder, Proxy)));
    }

    [Theory]
    [InlineData(-1, true)]
    [InlineData(0, false)]
    public void ProxyOlderThanTemplateIsRebuilt(int hoursBeforeTemplate, bool rebuilt)
    {
        string folder = NewFolder();
        RunHost(folder);
        string proxy = Path.Combine(folder, Proxy);
        DateTime templateTime = new DateTime(2026, 1, 1);
        File.SetLastWriteTime(Path.Combine(folder, Template), templateTime);
        // With -1 the proxy is an hour older than the template and is expected to be rebuilt; with
        // 0 the times are equal and the proxy is expected to be kept.
        DateTime before = templateTime.AddHours(hoursBeforeTemplate);
        File.SetLastWriteTime(proxy, before);
        AssertFourCalls(RunHost(folder));
        Assert.Equal(rebuilt, File.GetLastWriteTime(proxy) != before);
    }

    [Fact]
    public void MissingOrBrokenTemplate()
    {
        string folder = NewFolder();
        File.Delete(Path.Combine(folder, Template));
        Assert.NotEqual(0, RunHost(folder).ExitCode);

        // The proxy is built first, so deleting the template afterwards must still leave the calls
        // working.
        folder = NewFolder();
        RunHost(folder);
        File.Delete(Path.Combine(folder, Template));
        AssertFourCalls(RunHost(folder));

        folder = NewFolder();
        // Invalid C# text as the template should make the run fail with a C# compiler error in its
        // output.
        File.WriteAllText(Path.Combine(folder, Template), "class {");
        var broken = RunHost(folder);
        Assert.NotEqual(0, broken.ExitCode);
        Assert.Contains("error CS", broken.Output);
    }
}
