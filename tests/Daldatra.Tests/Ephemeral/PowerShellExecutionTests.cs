using System.Diagnostics;
using System.Text.RegularExpressions;
using Daldatra.Agent.Ephemeral.Services.PowerShellExecutionHost;
using Daldatra.Shared.Abstractions.Device.Processes;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;

namespace Daldatra.Tests.Ephemeral;

/// <summary>
/// Real scripts in a child pwsh, through PowerShellExecutionService, the pool and the pipe host.
/// </summary>
public class PowerShellExecutionTests : IAsyncLifetime
{
    /// <summary>
    /// CliXml for a hashtable that binds Name to World, matching the script's param block.
    /// </summary>
    private const string NameParameter = """<Objs Version="1.1.0.1" xmlns="http://schemas.microsoft.com/powershell/2004/04"><Obj RefId="0"><TN RefId="0"><T>System.Collections.Hashtable</T><T>System.Object</T></TN><DCT><En><S N="Key">Name</S><S N="Value">World</S></En></DCT></Obj></Objs>""";

    private IHost _agent = null!;
    private IPowerShellExecutionService Executions => _agent.Services.GetRequiredService<IPowerShellExecutionService>();
    private uint[] HostPids => _agent.Services.GetRequiredService<IPowerShellExecutionHostPool>().Hosts.Select(host => host.PipeHostPID).ToArray();

    public async Task InitializeAsync() => _agent = await EphemeralAgent.StartAsync();

    public async Task DisposeAsync()
    {
        await _agent.StopAsync();
        _agent.Dispose();
    }

    private async Task<(Ulid Id, List<IPowershellHostOutput> Output)> RunAsync(string script, string cliXmlParams = "")
    {
        var id = await Executions.StartScriptInvocationAsync(PowershellContext.SYSTEM_CONTEXT, cliXmlParams, script, CancellationToken.None);
        // Reads in batches of two, each after the last item read, so several reads are needed to
        // reach the end.
        var output = await EphemeralAgent.ReadToEndAsync(last => Executions.ReadOutputBatchAsync(id, 2, last, CancellationToken.None), 2);
        return (id, output);
    }

    /// <summary>
    /// Takes the first Int32 in the payload as a PID; only used on outputs of scripts that emit
    /// $PID.
    /// </summary>
    private static uint Pid(IPowershellHostOutput output) => uint.Parse(Regex.Match(EphemeralAgent.Payload(output), @"<I32>(\d+)</I32>").Groups[1].Value);

    [Fact]
    public async Task Script_with_parameters_is_read_in_batches_to_its_end_and_a_second_script_reuses_the_warm_host()
    {
        var (id, output) = await RunAsync("param($Name) \"Hello $Name\"; 1..2; $PID", NameParameter);

        // Five items: the greeting, 1, 2, the PID, then the end marker.
        Assert.Equal([0u, 1, 2, 3, 4], output.Select(item => item.Index));
        Assert.Contains("<S>Hello World</S>", EphemeralAgent.Payload(output[0]));
        Assert.Contains("<I32>2</I32>", EphemeralAgent.Payload(output[2]));
        Assert.IsType<PowershellHostOutputEnd>(output[4]);
        Assert.True((await Executions.AcknowledgeCompletedScriptExecution(id)).IsSuccess);

        // The pool gets the host back once it is idle; a borrow before that could be served by a
        // host made for it instead.
        var pool = _agent.Services.GetRequiredService<IPowerShellExecutionHostPool>();
        // Waits until every host has a live helper (PID not 0) and none is running a script.
        await EphemeralAgent.Eventually(() => Task.FromResult(pool.Hosts.All(host => host.PipeHostPID != 0 && !host.IsRunningPowershell)));
        var warmHosts = HostPids;
        var (_, second) = await RunAsync("$PID");

        // The second script ran in one of the hosts that were already warm.
        Assert.Contains(Pid(second[0]), warmHosts);
        // The host of the first run is still pooled after the second.
        Assert.Contains(Pid(output[3]), HostPids);
    }

    [Fact]
    public async Task Cancel_stops_a_long_script_and_its_host_is_not_reused()
    {
        var id = await Executions.StartScriptInvocationAsync(PowershellContext.SYSTEM_CONTEXT, "", "$PID; Start-Sleep -Seconds 60", CancellationToken.None);
        IReadOnlyList<IPowershellHostOutput> started = [];
        // Polls batches of one until the first output, the PID, appears, so the cancel reaches a
        // script that is running.
        await EphemeralAgent.Eventually(async () => (started = await Executions.ReadOutputBatchAsync(id, 1, null, CancellationToken.None)).Count > 0);
        var pid = Pid(started[0]);

        Assert.True((await Executions.CancelScriptExecutionAsync(id)).IsSuccess);

        // After the cancel, output is still read through to the end marker.
        var output = await EphemeralAgent.ReadToEndAsync(last => Executions.ReadOutputBatchAsync(id, 10, last, CancellationToken.None), 10);
        Assert.IsType<PowershellHostOutputEnd>(output[^1]);
        // The host that ran the cancelled script leaves the pool and its process exits.
        await EphemeralAgent.Eventually(() => Task.FromResult(!HostPids.Contains(pid) && Process.GetProcesses().All(process => process.Id != pid)));
        Assert.True((await Executions.AcknowledgeCompletedScriptExecution(id)).IsSuccess);
    }

    [Fact]
    public async Task A_host_whose_helper_has_died_is_shut_down_on_stop_and_its_log_file_deleted()
    {
        var (_, output) = await RunAsync("$PID");
        // Picks the host that ran the script by its helper's PID.
        var host = (PowerShellExecutionHost)_agent.Services.GetRequiredService<IPowerShellExecutionHostPool>().Hosts.Single(host => host.PipeHostPID == Pid(output[0]));
        var logFile = host.PipeHostLogFilePath!;
        using (var helper = Process.GetProcessById((int)host.PipeHostPID))
        {
            // Kills the helper and waits for its exit, so the host meets the stop with its helper
            // already gone.
            helper.Kill();
            await helper.WaitForExitAsync();
        }

        await _agent.StopAsync();
        // The log file may be deleted after StopAsync returns, so this polls.
        await EphemeralAgent.Eventually(() => Task.FromResult(!File.Exists(logFile)));
    }

    [Fact]
    public async Task A_failing_script_reports_its_error()
    {
        var (_, output) = await RunAsync("throw 'Something went wrong'");

        // The thrown message appears in the first output, ahead of the end marker.
        Assert.Contains("Something went wrong", EphemeralAgent.Payload(output[0]));
        Assert.IsType<PowershellHostOutputEnd>(output[^1]);
    }
}
