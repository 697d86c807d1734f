using System.Collections.Concurrent;
using Daldatra.Shared.Abstractions.Device.Processes;
using Daldatra.Shared.Primitives;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;

namespace Daldatra.Agent.Ephemeral.Services.PowerShellExecutionHost;

/// <summary>
/// Keeps each script execution by its Ulid from start until it is acknowledged; each executor
/// lives in its own service scope, disposed with it.
/// </summary>
public class PowerShellExecutionService(IServiceScopeFactory scopeFactory, ILogger<PowerShellExecutionService> logger) : IPowerShellExecutionService
{
    private readonly ConcurrentDictionary<Ulid, (AsyncServiceScope Scope, IPowerShellScriptExecutor Executor)> _executions = new();

    public async Task<Ulid> StartScriptInvocationAsync(PowershellContext targetContext, string cliXmlParams, string script, CancellationToken scriptSubmissionCancellationToken)
    {
        var scope = scopeFactory.CreateAsyncScope();
        var executor = scope.ServiceProvider.GetRequiredService<IPowerShellScriptExecutor>();
        _executions[executor.ExecutionId] = (scope, executor);
        try
        {
            await executor.StartScriptExecutionAsync(targetContext, cliXmlParams, script, () =>
            {
                logger.LogInformation("Script execution {ExecutionId} is complete and awaits acknowledgement.", executor.ExecutionId);
                return Task.CompletedTask;
            }, scriptSubmissionCancellationToken);
        }
        catch
        {
            _executions.TryRemove(executor.ExecutionId, out _);
            await scope.DisposeAsync();
            throw;
        }
        return executor.ExecutionId;
    }

    public Task<IReadOnlyList<IPowershellHostOutput>> ReadOutputBatchAsync(Ulid executionId, int maxBatchSize, uint? lastReceivedOutputIndex, CancellationToken token)
    {
        return _executions.TryGetValue(executionId, out var execution)
            ? execution.Executor.ReadBatchAsync(maxBatchSize, lastReceivedOutputIndex, token)
            : throw new KeyNotFoundException($"No script execution {executionId}.");
    }

    public async Task<OpResult> CancelScriptExecutionAsync(Ulid executionId)
    {
        if (!_executions.TryGetValue(executionId, out var execution))
            return OpResult.Fail($"No script execution {executionId}.");
        try
        {
            await execution.Executor.CancelScriptExecutionAsync();
            return OpResult.Ok();
        }
        catch (Exception ex)
        {
            logger.LogError(ex, "Failed to cancel script execution {ExecutionId}.", executionId);
            return OpResult.Fail(ex, $"Failed to cancel script execution {executionId}.");
        }
    }

    public async Task<OpResult> AcknowledgeCompletedScriptExecution(Ulid executionId)
    {
        if (!_executions.TryGetValue(executionId, out var execution))
            return OpResult.Fail($"No script execution {executionId}.");
        try
        {
            await execution.Executor.AcknowledgeCompletedScriptExecution();
        }
        catch (Exception ex)
        {
            return OpResult.Fail(ex);
        }
        if (_executions.TryRemove(executionId, out _)) await execution.Scope.DisposeAsync();
        return OpResult.Ok();
    }

    public Task StartAsync(CancellationToken cancellationToken) => Task.CompletedTask;

    public async Task StopAsync(CancellationToken cancellationToken)
    {
        foreach (var executionId in _executions.Keys)
        {
            if (_executions.TryRemove(executionId, out var execution)) await execution.Scope.DisposeAsync();
        }
    }
}
