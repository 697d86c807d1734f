#nullable enable
using System.Threading;
using System.Threading.Tasks;
using Daldatra.Agent.Configuration.Options;
using Daldatra.Agent.Ephemeral.Services;
using Daldatra.Agent.Persistent.Constants;
using Daldatra.Agent.Persistent.Resilience;
using Daldatra.Agent.Startup.Shared.Services;
using Daldatra.Shared.Configuration.InMemory;
using Daldatra.Shared.Constants;
using Daldatra.Shared.DataContracts.Signalr.AgentDtos;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using Polly.Registry;

namespace Daldatra.Agent.Persistent.Services;

/// <summary>
/// Keeps one ephemeral session running at a time on top of the persistent hub connection. A new
/// session starts after each one ends, until the backend says to stop or the host shuts down.
/// </summary>
public class EphemeralConnectionManager : BackgroundService {
    private readonly TimeSpan _maxReconnectDelay;
    private readonly ResiliencePipelineProvider<string> _resilienceProvider;
    private readonly TimeProvider _timeProvider;
    private readonly IServiceProvider _serviceProvider;
    private readonly IAgentHubConnection _agentHubConnection;
    private readonly IAgentVersionProvider _agentVersionProvider;
    private readonly IInMemoryConfigurationSource<EphemeralAgentOptions> _ephemeralOptionsSource;
    private readonly ILogger<EphemeralConnectionManager> _logger;
    private readonly string _agentInstanceId;

    public EphemeralConnectionManager(
        ResiliencePipelineProvider<string> resilienceProvider,
        TimeProvider timeProvider,
        IServiceProvider serviceProvider,
        IAgentHubConnection agentHubConnection,
        IAgentVersionProvider agentVersionProvider,
        IInMemoryConfigurationSource<EphemeralAgentOptions> ephemeralOptionsSource,
        ILogger<EphemeralConnectionManager> logger) {
        _resilienceProvider = resilienceProvider;
        _timeProvider = timeProvider;
        _serviceProvider = serviceProvider;
        _agentHubConnection = agentHubConnection;
        _agentVersionProvider = agentVersionProvider;
        _ephemeralOptionsSource = ephemeralOptionsSource;
        _logger = logger;
        _maxReconnectDelay = TimeSpan.FromSeconds(10);
        // Generated once per process, so every ephemeral session from this run reports the same
        // instance ID.
        _agentInstanceId = Ulid.NewUlid().ToString();
    }

    protected override async Task ExecuteAsync(CancellationToken stoppingToken) {
        while (!stoppingToken.IsCancellationRequested) {
            try {
                // The static lambda takes this through state, so no closure is allocated for each
                // retry. A false result means the backend refused this agent for good.
                var shouldContinue = await _resilienceProvider.GetPipeline(EphemeralReconnectPolicy.Key).ExecuteAsync(static async (self, ct) => {
                    return await self.StartEphemeralConnection(ct);
                },
                state: this,
                cancellationToken: stoppingToken);
                _logger.LogInformation("Ephemeral connection has ended.");
                if (!shouldContinue) {
                    _logger.LogInformation("Ephemeral connection attempt yielded a result indicating it should no-longer attempt trying. Exiting loop.");
                    break;
                }
            }
            catch (Exception ex) when (!stoppingToken.IsCancellationRequested) {
                _logger.LogError(ex, "Error occurred while running ephemeral connection.");
            }
            if (!stoppingToken.IsCancellationRequested) {
                // Wait a random amount of time before reconnecting
                // This is to prevent the thundering herd problem where all connections are made at the same time.
                var delay = _maxReconnectDelay.TotalSeconds * Random.Shared.NextDouble();
                _logger.LogInformation("Waiting {WaitSeconds:N0} seconds to retry connection...", delay);
                // SuppressThrowing lets a cancelled delay finish quietly, so the loop condition
                // handles shutdown.
                await Task.Delay(TimeSpan.FromSeconds(delay), _timeProvider, stoppingToken).ConfigureAwait(ConfigureAwaitOptions.SuppressThrowing);
            }
        }
        _logger.LogInformation("Ephemeral connection manager has stopped.");
    }

    private async Task<bool> StartEphemeralConnection(CancellationToken cancellationToken) {
        _logger.LogInformation("Starting ephemeral connection.");
        if (!_agentHubConnection.IsConnected) {
            _logger.LogDebug("Waiting for persistent connection to agent hub.");
        }
        // The ephemeral session is requested over the persistent hub, so it can't start until that
        // connection is up.
        await _agentHubConnection.WaitForConnection(cancellationToken);
        _logger.LogInformation("Persistent connection to agent hub established.  Starting ephemeral connection.");

        CreateEphemeralSessionResult result = await _agentHubConnection.CreateEphemeralSession();
        _logger.LogInformation("Received create ephemeral session result: {ResultType}", result.Status);
        if (!result.IsSuccessStatus) {
            // Only BackendIgnoring stops reconnection. Any other failed status returns true, and
            // the caller retries after the random delay.
            if (result.Status == CreateEphemeralSessionResultStatus.BackendIgnoring) {
                _logger.LogWarning("Backend rejected ephemeral session creation due to agent version mismatch. We will not continue trying to connect an ephemeral session.");
                return false;
            }
            return true;
        }
        Version? agentVersion = _agentVersionProvider.GetAgentFileVersion();
        // The options are published before the RPC connection is resolved, so the service reads
        // the values for this session.
        _ephemeralOptionsSource.Update(_ => new EphemeralAgentOptions {
            BackendAddress = result.BackendWebSocketAddress,
            SessionId = result.SessionId,
            AgentInstanceId = _agentInstanceId,
            ProviderAgentId = result.ProviderAgentId,
            TormetixScriptPath = Environment.ExpandEnvironmentVariables(result.TormetixScriptPath),
            AgentAssemblyVersion = agentVersion
        });
        // Each session's connection comes from a scope of its own, so ending the session disposes
        // it instead of the root provider holding it until the process stops.
        await using var sessionScope = _serviceProvider.CreateAsyncScope();
        var ephemeralRpcConnection = sessionScope.ServiceProvider.GetRequiredService<IEphemeralRpcConnection>();
        await ephemeralRpcConnection.RunAsync(cancellationToken);
        return true;
    }
}
