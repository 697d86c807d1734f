/*
 * Handles a single script execution, identified by ExecutionId, and offers the service's per-ID
 * operations without an ID. StartScriptExecutionAsync also takes a Func<Task> callback for when
 * output is drained. ReadBatchAsync pages output after the given index.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Daldatra.Shared.Abstractions.Device.Processes;

namespace Daldatra.Agent.Ephemeral.Services.PowerShellExecutionHost;

public interface IPowerShellScriptExecutor : IAsyncDisposable
{
    Ulid ExecutionId { get; }

    Task StartScriptExecutionAsync(
        PowershellContext targetContext,
        string cliXmlParams,
        string script,
        Func<Task> onScriptOutputDrainedAction,
        CancellationToken scriptSubmissionCancellationToken
    );

    Task<IReadOnlyList<IPowershellHostOutput>> ReadBatchAsync(
        int maxBatchSize,
        uint? lastReceivedOutputIndex,
        CancellationToken token
    );

    Task AcknowledgeCompletedScriptExecution();
    Task CancelScriptExecutionAsync();
}
