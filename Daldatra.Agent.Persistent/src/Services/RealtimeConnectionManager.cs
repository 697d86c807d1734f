/*
 * Brings the agent's hub connection up once at service start: the device registrar first registers
 * the device, then connection attempts repeat until a connection and an agent session on the
 * server both succeed or the host stops. Each attempt runs under a single-holder lock, connects,
 * asks the server to create an agent session, handles a rekey request by rekeying and failing the
 * attempt, and finally asks the server for pending remote-control sessions. Failed attempts back
 * off for a fixed three seconds when the environment reports debug, otherwise for an exponential
 * wait driven by the attempt count.
 */
using Daldatra.Shared.Abstractions.Device;
using Daldatra.Shared.Abstractions.Device.Timers;
using Daldatra.Shared.Extensions;
using Daldatra.Shared.Primitives;
using Daldatra.Shared.Primitives.Helpers;

namespace Daldatra.Agent.Persistent.Services
{
    using Shared = Daldatra.Shared;

    /// <summary>
    /// This class is responsible for connecting to the hubs on various realtime connections.
    /// </summary>
    internal class RealtimeConnectionManager : BackgroundService
    {
        private readonly IAgentHubConnection _hubConnection;
        private readonly IDeviceRegistrar _deviceRegistrar;
        private readonly ISystemEnvironment _systemEnvironment;
        private readonly IDelayer _delayer;
        private readonly ILogger<RealtimeConnectionManager> _logger;
        /// <summary>
        /// Cap and jitter passed to WaitHelper.WaitExponentially for non-debug retries.
        /// </summary>
        private readonly TimeSpan _maxReconnectDelay = TimeSpan.FromSeconds(30);
        private readonly TimeSpan _maxReconnectJitter = TimeSpan.FromSeconds(20);
        /// <summary>
        /// Held for the whole of one attempt; a later attempt tries it without waiting and counts
        /// as failed if it is taken.
        /// </summary>
        private readonly SemaphoreSlim _connectLock = new SemaphoreSlim(1, 1);


        public RealtimeConnectionManager(IAgentHubConnection hubConnection, IDeviceRegistrar deviceRegistrar, ISystemEnvironment systemEnvironment, IDelayer delayer, ILogger<RealtimeConnectionManager> logger)
        {

            _hubConnection = hubConnection;
            _deviceRegistrar = deviceRegistrar;
            _systemEnvironment = systemEnvironment;
            _delayer = delayer;
            _logger = logger;
        }

        protected override async Task ExecuteAsync(CancellationToken stoppingToken)
        {
            try
            {
                // Registers the device, or loads its saved registration, before connecting needs it.
                await _deviceRegistrar.RegisterDevice(stoppingToken);
                await ConnectToHub(stoppingToken);
            }
            catch (OperationCanceledException)
            {
                //if the cancellation token is cancelled, we don't need to try again
                _logger.LogInformation("Application shutting down.  Aborting realtime connection attempt.");
            }
        }

        private async Task ConnectToHub(CancellationToken cancellationToken)
        {
            // Counts failed connection attempts only; waits for registration do not raise it, so
            // backoff starts small once registration completes.
            var count = 0;

            while (!cancellationToken.IsCancellationRequested)
            {
                if (!_deviceRegistrar.IsDeviceRegistered)
                {
                    _logger.LogInformation("Waiting for device registration to complete before attempting realtime connection.");
                    await _delayer.WaitFor(() => _deviceRegistrar.IsDeviceRegistered, TimeSpan.FromSeconds(1), cancellationToken);
                    // Loops back to re-check cancellation and registration rather than assuming
                    // the wait succeeded.
                    continue;
                }

                // ConnectToHubImpl receives no token, so cancellation is seen only between
                // attempts, at the loop condition or in Pause.
                if (await ConnectToHubImpl())
                {
                    break;
                }

                await Pause(count++, cancellationToken);
            }
        }

        private async Task<bool> ConnectToHubImpl()
        {
            if (!await _connectLock.WaitAsync(0))
            {
                return false;
            }

            try
            {
                var connectResult = await _hubConnection.Connect();

                // A failed connect ends the attempt before any session request is made.
                if (!connectResult.IsSuccess)
                {
                    _logger.LogFailure(connectResult, LogLevel.Warning);
                    return false;
                }

                var createAgentSessionResult = await _hubConnection.CreateAgentSessionOnServer();

                // Only Success falls through to the pending-session check; every other result,
                // including an unrecognised value, fails the attempt so the loop backs off and
                // retries.
                switch (createAgentSessionResult.ResultType)
                {
                    case Shared.DataContracts.Signalr.AgentDtos.AddAgentSessionResultType.Success:
                        _logger.LogInformation("Agent session created on server.");
                        break;
                    case Shared.DataContracts.Signalr.AgentDtos.AddAgentSessionResultType.Failure:
                        var addSessionFailure = OpResult.Fail($"Failed to create agent session on server.  Reason: {createAgentSessionResult.FailureReason}");
                        _logger.LogFailure(addSessionFailure, LogLevel.Error);
                        return false;
                    case Shared.DataContracts.Signalr.AgentDtos.AddAgentSessionResultType.RekeyRequired:
                        _logger.LogWarning("Agent rekey required.");
                        // The rekey outcome isn't examined; the attempt still fails, and the next
                        // attempt repeats the whole connect and session sequence.
                        await _hubConnection.TryRekeyAgent();
                        return false;
                    case Shared.DataContracts.Signalr.AgentDtos.AddAgentSessionResultType.Unknown:
                    default:
                        var sessionFailure = OpResult.Fail($"Unknown result type from CreateAgentSessionOnServer.  Result: {createAgentSessionResult.FailureReason}.  Type: {createAgentSessionResult.ResultType}.");
                        _logger.LogFailure(sessionFailure, LogLevel.Error);
                        return false;
                }

                //server should return if any pending sessions, works on disconnect/reconnect or device boot
                await _hubConnection.CheckForPendingRemoteControlSessions();

                return true;
            }
            catch (Exception ex)
            {
                // Any exception from connecting or the session calls becomes a failed attempt
                // rather than ending the service.
                _logger.LogError(ex, "Error while attempting to connect to the server.");
                return false;
            }
            finally
            {
                // Released on every path after the lock was taken; the early return above skips
                // this because it sits outside the try.
                _connectLock.Release();
            }
        }

        /// <summary>
        /// Task.Delay and WaitExponentially both get the token, so shutdown during a pause throws
        /// OperationCanceledException up to ExecuteAsync's catch.
        /// </summary>
        private async Task Pause(double count, CancellationToken cancellationToken)
        {
            if (_systemEnvironment.IsDebug)//for debugging
            {
                _logger.LogDebug("Retrying realtime connection in 3 seconds.");
                await Task.Delay(TimeSpan.FromSeconds(3), cancellationToken);
                return;
            }

            await WaitHelper.WaitExponentially(count, _maxReconnectDelay, 2, _maxReconnectJitter,
                                               false,
                    async waitTime =>
                {
                    _logger.LogInformation("Retrying realtime connection in {WaitSeconds} seconds.", waitTime.TotalSeconds);
                    await Task.CompletedTask;
                }, null, cancellationToken);
        }
    }
}
