/*
 * A hosted service that runs scripts by ID. StartScriptInvocationAsync returns a Ulid for the run.
 * The caller passes that Ulid to ReadOutputBatchAsync to page output, giving a batch size and the
 * last output index received, or null on the first read. The same Ulid is used to cancel the run
 * or acknowledge that it has completed.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Daldatra.Shared.Abstractions.Device.Processes;
using Daldatra.Shared.Primitives;
using Microsoft.Extensions.Hosting;

namespace Daldatra.Agent.Ephemeral.Services.PowerShellExecutionHost;

public interface IPowerShellExecutionService : IHostedService
{
    Task<Ulid> StartScriptInvocationAsync(
        PowershellContext targetContext,
        string cliXmlParams,
        string script,
        CancellationToken scriptSubmissionCancellationToken
    );

    Task<IReadOnlyList<IPowershellHostOutput>> ReadOutputBatchAsync(
        Ulid executionId,
        int maxBatchSize,
        uint? lastReceivedOutputIndex,
        CancellationToken token
    );

    Task<OpResult> CancelScriptExecutionAsync(Ulid executionId);
    Task<OpResult> AcknowledgeCompletedScriptExecution(Ulid executionId);
}
