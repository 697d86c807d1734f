using System.Collections.Concurrent;
using Daldatra.Agent.Configuration.Options;
using Daldatra.Agent.Ephemeral.Resilience;
using Daldatra.Shared.Abstractions.Device.Exceptions;
using Daldatra.Shared.Abstractions.Device.Processes;
using Daldatra.Shared.Services;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Polly.Registry;

namespace Daldatra.Agent.Ephemeral.Services.PowerShellExecutionHost;

public interface IPowerShellExecutionHostPool : IObjectPoolServer<IPowerShellExecutionHost, PowershellContext>
{
    /// <summary>
    /// Every host the pool holds now, idle or rented.
    /// </summary>
    IReadOnlyCollection<IPowerShellExecutionHost> Hosts { get; }
}

/// <summary>
/// Warm PowerShell hosts, one pool per context. Each host lives in its own service scope, which is
/// disposed, and the host with it, when the pool destroys the host.
/// </summary>
public class PowerShellExecutionHostPool(
    IServiceScopeFactory scopeFactory,
    ResiliencePipelineProvider<string> resiliencePipelineProvider,
    ILogger<ObjectPoolServer<IPowerShellExecutionHost, PowershellContext, PowershellContext, PowerShellHostStatus, PowerShellExecutionHostPoolOptions>> logger,
    TimeProvider timeProvider,
    IOptionsMonitor<PowerShellExecutionHostPoolOptions> optionsMonitor)
    : ObjectPoolServer<IPowerShellExecutionHost, PowershellContext, PowershellContext, PowerShellHostStatus, PowerShellExecutionHostPoolOptions>(logger, timeProvider, optionsMonitor),
        IPowerShellExecutionHostPool
{
    private readonly ConcurrentDictionary<IPowerShellExecutionHost, AsyncServiceScope> _hosts = new();

    public IReadOnlyCollection<IPowerShellExecutionHost> Hosts => _hosts.Keys.ToArray();

    protected override PowershellContext DeriveKey(PowershellContext request) => request;

    protected override async Task<IPowerShellExecutionHost> CreateObjectAsync(PowershellContext key, CancellationToken token)
    {
        var pipeline = resiliencePipelineProvider.GetPipeline(AgentPowershellExecutionHostInitPolicy.Key);
        return await pipeline.ExecuteAsync(async ct =>
        {
            var scope = scopeFactory.CreateAsyncScope();
            var host = scope.ServiceProvider.GetRequiredService<IPowerShellExecutionHost>();
            try
            {
                await host.InitializeHostAsync(key, ct);
            }
            catch
            {
                await scope.DisposeAsync();
                throw;
            }
            _hosts[host] = scope;
            return host;
        }, token);
    }

    protected override async Task DestroyObjectAsync(IPowerShellExecutionHost host, CancellationToken token)
    {
        if (_hosts.TryRemove(host, out var scope)) await scope.DisposeAsync();
        else await host.DisposeAsync();
    }

    protected override async Task<PowerShellHostStatus> OnBorrowingAsync(PowershellContext request, IPowerShellExecutionHost host, CancellationToken token)
    {
        var status = await host.GetStatusAsync(token);
        return status == PowerShellHostStatus.Ready
            ? status
            : throw new PSExecutionHostNotReadyException($"PSPipeHost({host.PipeHostPID}) is {status}, not Ready.");
    }

    protected override async Task<bool> OnReturnedAsync(IPowerShellExecutionHost host, PowerShellHostStatus state, CancellationToken token)
    {
        // A host comes back as soon as its End item has been read, a moment before it clears
        // IsRunningPowershell, so a running status is given a second to clear.
        var status = await host.GetStatusAsync(token);
        for (var wait = 0; status == PowerShellHostStatus.RunningScript && wait < 50; wait++)
        {
            await Task.Delay(TimeSpan.FromMilliseconds(20), token);
            status = await host.GetStatusAsync(token);
        }
        return status == PowerShellHostStatus.Ready;
    }
}
