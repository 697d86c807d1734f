/*
 * One PowerShell host tied to a single ExecutionContext. InitializeHostAsync prepares it for a
 * target context and returns a string. StartInvokeScriptAsync writes script output into a channel
 * writer that the caller supplies, and CancelScriptExecutionAsync stops a run. The PID, the
 * running flag and the timestamps are the values that the DTO mapping copies.
 */
using System.Threading.Channels;
using Daldatra.Shared.Abstractions.Device.Processes;

namespace Daldatra.Agent.Ephemeral.Services.PowerShellExecutionHost;

public interface IPowerShellExecutionHost : IAsyncDisposable
{
    bool IsRunningPowershell { get; }
    DateTime CreatedAt { get; }
    DateTime LastUsedAt { get; }
    DateTime LastOutputAt { get; }
    PowershellContext ExecutionContext { get; }
    uint PipeHostPID { get; }
    Task<string> InitializeHostAsync(PowershellContext targetContext, CancellationToken token);
    Task<PowerShellHostStatus> GetStatusAsync(CancellationToken token);
    Task StartInvokeScriptAsync(
        string cliXmlParams,
        string script,
        ChannelWriter<IPowershellHostOutput> outputChannelWriter,
        CancellationToken startInvocationCancellationToken
    );
    Task CancelScriptExecutionAsync();
}
