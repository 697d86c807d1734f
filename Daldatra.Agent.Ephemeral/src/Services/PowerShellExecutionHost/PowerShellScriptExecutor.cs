using System.Threading.Channels;
using Daldatra.Agent.Ephemeral.Helpers;
using Daldatra.Agent.Ephemeral.Services.MemoryBackedCircularBuffer;
using Daldatra.Agent.Ephemeral.Services.MemoryBackedCircularBuffer.Exceptions;
using Daldatra.Shared.Abstractions.Device.Processes;
using Daldatra.Shared.Services;
using K4os.Compression.LZ4;
using MemoryPack;
using Microsoft.Extensions.Logging;

namespace Daldatra.Agent.Ephemeral.Services.PowerShellExecutionHost;

/// <summary>
/// Runs one script on a host borrowed from the pool. The script's output is kept in a circular
/// buffer under the output's own indexes, so the backend reads it in batches at its own pace; the
/// host goes back to the pool as soon as the output has ended.
/// </summary>
public class PowerShellScriptExecutor(IPowerShellExecutionHostPool hostPool, ILogger<PowerShellScriptExecutor> logger) : IPowerShellScriptExecutor
{
    /// <summary>
    /// Compressed bytes of output kept; past that the oldest output is evicted, read or not.
    /// </summary>
    private const uint OutputBufferCapacityInBytes = 16 * 1024 * 1024;

    private readonly MemoryBackedCircularBuffer<ScriptOutputItem> _output = new(OutputBufferCapacityInBytes, LZ4Level.L00_FAST);
    private readonly Channel<IPowershellHostOutput> _outputChannel = Channel.CreateUnbounded<IPowershellHostOutput>(new UnboundedChannelOptions { SingleReader = true });
    // Guards the rental, so a cancel never reaches a host that is already back in the pool.
    private readonly SemaphoreSlim _rentalLock = new(1, 1);
    private IObjectPoolRental<IPowerShellExecutionHost, PowershellContext>? _rental;
    private Task _outputPump = Task.CompletedTask;

    public Ulid ExecutionId { get; } = Ulid.NewUlid();

    public async Task StartScriptExecutionAsync(PowershellContext targetContext, string cliXmlParams, string script, Func<Task> onScriptOutputDrainedAction, CancellationToken scriptSubmissionCancellationToken)
    {
        _rental = await hostPool.BorrowAsync(targetContext, scriptSubmissionCancellationToken);
        var host = _rental.Object;
        try
        {
            await host.StartInvokeScriptAsync(cliXmlParams, script, _outputChannel.Writer, scriptSubmissionCancellationToken);
        }
        catch
        {
            await ReturnHostAsync();
            throw;
        }
        logger.LogInformation("Script execution {ExecutionId} started on PSPipeHost({PipeHostPID}).", ExecutionId, host.PipeHostPID);
        _outputPump = Task.Run(() => PumpOutputAsync(onScriptOutputDrainedAction));
    }

    private async Task PumpOutputAsync(Func<Task> onScriptOutputDrainedAction)
    {
        await foreach (var item in _outputChannel.Reader.ReadAllAsync())
        {
            var bufferedItem = item is PowershellHostOutputContent content ? new ScriptOutputItem(content.Index, false, content.Payload) : new ScriptOutputItem(item.Index, true, null);
            lock (_output)
            {
                try
                {
                    _output.PushBack(bufferedItem);
                }
                catch (ItemTooLargeException ex)
                {
                    // The item keeps its index, so the buffer's indexes stay the output's indexes.
                    _output.PushBack(bufferedItem with { Payload = ex.Message });
                }
            }
            if (bufferedItem.IsEnd) break;
        }

        await ReturnHostAsync();
        logger.LogInformation("Script execution {ExecutionId} output ended; host returned to the pool.", ExecutionId);
        await onScriptOutputDrainedAction();
    }

    public Task<IReadOnlyList<IPowershellHostOutput>> ReadBatchAsync(int maxBatchSize, uint? lastReceivedOutputIndex, CancellationToken token)
    {
        var batch = new List<IPowershellHostOutput>();
        lock (_output)
        {
            // Output evicted before it was read is skipped.
            var start = Math.Max(lastReceivedOutputIndex + 1 ?? 0, _output.TailIndex);
            var end = (uint)Math.Min((long)start + maxBatchSize, _output.HeadIndex);
            foreach (var (_, item) in _output.GetEnumerator(start, end))
            {
                batch.Add(item.IsEnd ? new PowershellHostOutputEnd(item.Index) : new PowershellHostOutputContent(item.Index, item.Payload ?? ""));
            }
        }
        return Task.FromResult<IReadOnlyList<IPowershellHostOutput>>(batch.ToArray());
    }

    public Task AcknowledgeCompletedScriptExecution()
    {
        if (!_outputPump.IsCompleted)
            throw new InvalidOperationException($"Script execution {ExecutionId} has not completed yet.");
        logger.LogInformation("Script execution {ExecutionId} acknowledged.", ExecutionId);
        return Task.CompletedTask;
    }

    public async Task CancelScriptExecutionAsync()
    {
        await _rentalLock.WaitAsync();
        try
        {
            // The host shuts down, which ends the output with its End item; the pool does not
            // reuse a host that was shut down.
            if (_rental is { } rental)
            {
                logger.LogInformation("Cancelling script execution {ExecutionId}.", ExecutionId);
                await rental.Object.CancelScriptExecutionAsync();
            }
        }
        finally
        {
            _rentalLock.Release();
        }
        await _outputPump;
    }

    private async Task ReturnHostAsync()
    {
        await _rentalLock.WaitAsync();
        try
        {
            if (_rental is { } rental)
            {
                _rental = null;
                await rental.DisposeAsync();
            }
        }
        finally
        {
            _rentalLock.Release();
        }
    }

    public async ValueTask DisposeAsync()
    {
        // Stops a script still running, so its host is not left rented.
        await CancelScriptExecutionAsync();
        _rentalLock.Dispose();
    }
}

/// <summary>
/// One output item as the buffer stores it; IsEnd marks the End item, which has no payload.
/// </summary>
[MemoryPackable]
internal partial record ScriptOutputItem(uint Index, bool IsEnd, string? Payload);
