using System.ComponentModel;
using System.Diagnostics;
using Daldatra.Shared.Abstractions.Device.FileSystem;
using Daldatra.Shared.Abstractions.Device.Processes;
using Microsoft.Extensions.Logging.Abstractions;

namespace Daldatra.Tests.Device;

public class ProcessTests
{
    [Fact]
    public async Task RunScript_RunsOtherLanguagesThroughTheShell_ReturningOutputAndErrorTrimmed()
    {
        var manager = new ProcessManager(NullLogger<ProcessManager>.Instance, new FileSystemEx());

        var output = await manager.RunScript("echo hello; echo oops >&2", scriptLanguage: "Shell");

        Assert.Equal(["hello", "oops"], output.Split('\n').Order());
    }

    [Fact]
    public async Task ProcessRunner_MergesOutputAndError_AndEveryReaderSeesItAll()
    {
        using var runner = new ProcessRunner(new FileSystemEx()) { RedirectStandardOutputAndErrorToSingleStream = true };

        var pid = runner.Start("/bin/sh", false, "-c", "echo out; sleep 0.2; echo err >&2; exit 3");
        var firstReader = runner.OpenStandardOutputReader();
        await runner.WaitForExitAsync(TimeSpan.FromSeconds(10));

        Assert.Equal(pid, runner.ProcessId);
        Assert.True(runner.HasExited);
        Assert.Equal("out\nerr\n", await firstReader.ReadToEndAsync());
        Assert.Equal("out\nerr\n", await runner.OpenStandardOutputReader().ReadToEndAsync());
    }

    [Fact]
    public async Task ProcessRunner_ThrowsWhenTheWaitTimesOut_AndAFailedStartLeavesAnEmptyOutput()
    {
        using (var runner = new ProcessRunner(new FileSystemEx()))
        {
            runner.StartCommandLine("/bin/sh -c \"sleep 10\"", false);
            await Assert.ThrowsAsync<TimeoutException>(() => runner.WaitForExitAsync(TimeSpan.FromMilliseconds(100)));
            Process.GetProcessById((int)runner.ProcessId).Kill();
        }

        using var failed = new ProcessRunner(new FileSystemEx());
        Assert.Throws<Win32Exception>(() => failed.Start("/nonexistent/program", false));
        Assert.Equal("", await failed.OpenStandardOutputReader().ReadToEndAsync());
    }
}
