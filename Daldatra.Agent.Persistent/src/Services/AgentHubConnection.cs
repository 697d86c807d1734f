using System.Net;
using CommunityToolkit.Mvvm.Messaging;
using Daldatra.Agent.Persistent.Constants;
using Daldatra.Agent.Persistent.Messages;
using Daldatra.Shared.Abstractions.Device.Processes;
using Daldatra.Shared.Abstractions.Device.Windows.Threading;
using Daldatra.Shared.Constants;
using Daldatra.Shared.DataContracts.Signalr.AgentDtos;
using Daldatra.Shared.Extensions;
using Daldatra.Shared.Primitives;
using Microsoft.AspNetCore.SignalR.Client;
using Microsoft.Extensions.DependencyInjection;

namespace Daldatra.Agent.Persistent.Services;

/// <summary>
/// The agent's connection to the agent hub at the registration's endpoint (MessagePack, through the
/// system proxy, reconnecting on its own). It answers the hub's calls to the agent, publishes every
/// state change, and redoes the agent session after a reconnect.
/// </summary>
internal class AgentHubConnection : IAgentHubConnection, IAsyncDisposable
{
    private readonly Func<IHubConnectionBuilder> _hubConnectionBuilderFactory;
    private readonly IWebProxy _webProxy;
    private readonly IDeviceRegistrar _deviceRegistrar;
    private readonly IRegistrationPersistence _registrationPersistence;
    private readonly IBackendApiClient _backendApiClient;
    private readonly IHardwareIdentifier _hardwareIdentifier;
    private readonly IRemoteControlLauncher _remoteControlLauncher;
    private readonly IProcessManager _processManager;
    private readonly IGlobalEventWaitProvider _globalEventWaitProvider;
    private readonly IMessenger _messenger;
    private readonly ILogger<AgentHubConnection> _logger;
    private readonly SemaphoreSlim _connectionLock = new(1, 1);
    private HubConnection? _connection;
    /// <summary>
    /// Held open for the life of the process once set, so the installer that started this agent
    /// sees the signal whenever it looks.
    /// </summary>
    private EventWaitHandle? _connectedSignal;

    public AgentHubConnection(
        Func<IHubConnectionBuilder> hubConnectionBuilderFactory,
        IWebProxy webProxy,
        IDeviceRegistrar deviceRegistrar,
        IRegistrationPersistence registrationPersistence,
        IBackendApiClient backendApiClient,
        IHardwareIdentifier hardwareIdentifier,
        IRemoteControlLauncher remoteControlLauncher,
        IProcessManager processManager,
        IGlobalEventWaitProvider globalEventWaitProvider,
        IMessenger messenger,
        ILogger<AgentHubConnection> logger)
    {
        _hubConnectionBuilderFactory = hubConnectionBuilderFactory;
        _webProxy = webProxy;
        _deviceRegistrar = deviceRegistrar;
        _registrationPersistence = registrationPersistence;
        _backendApiClient = backendApiClient;
        _hardwareIdentifier = hardwareIdentifier;
        _remoteControlLauncher = remoteControlLauncher;
        _processManager = processManager;
        _globalEventWaitProvider = globalEventWaitProvider;
        _messenger = messenger;
        _logger = logger;
    }

    public HubConnectionState ConnectionState => _connection?.State ?? HubConnectionState.Disconnected;

    public bool IsConnected => ConnectionState == HubConnectionState.Connected;

    public async Task<OpResult> Connect()
    {
        await _connectionLock.WaitAsync();
        try
        {
            // A connection that is up or on its way up is left alone, so repeated calls are safe.
            if (_connection is { State: not HubConnectionState.Disconnected })
            {
                return OpResult.Ok();
            }

            _connection ??= BuildConnection();
            _logger.LogInformation("Connecting to the agent hub at {AgentHubEndpoint}.", _deviceRegistrar.RegistrationInformation.AgentHubEndpoint);
            await _connection.StartAsync();
            PublishState(HubConnectionState.Connected);
            return OpResult.Ok();
        }
        catch (Exception ex)
        {
            return OpResult.Fail(ex, "Failed to connect to the agent hub.");
        }
        finally
        {
            _connectionLock.Release();
        }
    }

    public async Task<AddAgentSessionResult> CreateAgentSessionOnServer()
    {
        var deviceDetails = await _hardwareIdentifier.GenerateDeviceDetails();
        var result = await Connection.InvokeAsync<AddAgentSessionResult>(AgentHubMethods.CreateAgentSession, deviceDetails);
        if (result.ResultType == AddAgentSessionResultType.Success && _connectedSignal is null)
        {
            _connectedSignal = _globalEventWaitProvider.GetSecuredWaitHandle(false, EventResetMode.ManualReset, GlobalObjectNames.PersistentAgentConnected, out _);
            _connectedSignal.Set();
        }
        return result;
    }

    public Task<CreateEphemeralSessionResult> CreateEphemeralSession() =>
        Connection.InvokeAsync<CreateEphemeralSessionResult>(AgentHubMethods.CreateEphemeralSession);

    public Task CheckForPendingRemoteControlSessions() =>
        Connection.InvokeAsync(AgentHubMethods.CheckForPendingRemoteControlSessions);

    /// <summary>
    /// Saves the registration the backend issues on rekey, reloads it into the registrar and drops
    /// the connection, so the next connect uses the new registration.
    /// </summary>
    public async Task TryRekeyAgent()
    {
        var rekeyResult = await _backendApiClient.RekeyDevice();
        if (!rekeyResult.IsSuccess)
        {
            _logger.LogFailure(rekeyResult);
            return;
        }

        var saveResult = await _registrationPersistence.SaveConfigurationParameters(rekeyResult.Value);
        if (!saveResult.IsSuccess)
        {
            _logger.LogFailure(saveResult);
            return;
        }

        await _deviceRegistrar.RegisterDevice(CancellationToken.None);
        _logger.LogInformation("Agent rekeyed; reconnecting with the new registration.");
        await DisposeConnectionAsync();
    }

    public async Task WaitForConnection(CancellationToken cancellationToken)
    {
        while (!IsConnected)
        {
            await Task.Delay(TimeSpan.FromMilliseconds(250), cancellationToken);
        }
    }

    public async ValueTask DisposeAsync()
    {
        await DisposeConnectionAsync();
        _connectedSignal?.Dispose();
    }

    private HubConnection Connection => _connection ?? throw new InvalidOperationException("The agent hub connection has not been started.");

    private HubConnection BuildConnection()
    {
        var endpoint = _deviceRegistrar.RegistrationInformation.AgentHubEndpoint
            ?? throw new InvalidOperationException("The registration holds no agent hub endpoint.");
        var connection = _hubConnectionBuilderFactory()
            .WithUrl(endpoint, options => options.Proxy = _webProxy)
            .WithAutomaticReconnect(new RetryForeverPolicy())
            .AddMessagePackProtocol()
            .Build();

        connection.Reconnecting += _ => { PublishState(HubConnectionState.Reconnecting); return Task.CompletedTask; };
        connection.Closed += _ => { PublishState(HubConnectionState.Disconnected); return Task.CompletedTask; };
        connection.Reconnected += async _ =>
        {
            PublishState(HubConnectionState.Connected);
            await RedoAgentSession();
        };

        connection.On<StartRemoteControlRequest, OpResult>(AgentHubMethods.StartRemoteControl, request =>
            _remoteControlLauncher.LaunchRemoteControl(request.TargetWindowsSession, request.RemoteControlSessionId, request.AccessKey, request.RequesterName, request.OrganizationName));
        connection.On<RestartRemoteControlRequest, OpResult>(AgentHubMethods.RestartRemoteControl, request =>
            _remoteControlLauncher.RestartRemoteControlSession(request.ViewerIds, request.RemoteControlSessionId.ToString(), request.AccessKey, request.RequesterName, request.OrganizationName, request.TargetWindowsSession));
        connection.On<int, string, string, string, OpResult>(AgentHubMethods.LaunchChatClient, _remoteControlLauncher.LaunchChatClient);
        connection.On<RunScriptRequest, string>(AgentHubMethods.RunScript, async request =>
        {
            using var timeout = new CancellationTokenSource(request.Timeout);
            return await _processManager.RunScript(request.ScriptCode, timeout.Token, request.ScriptLanguage.ToString());
        });
        return connection;
    }

    /// <summary>
    /// The hub forgets the agent's session when the connection drops, so it is created again on
    /// every reconnect.
    /// </summary>
    private async Task RedoAgentSession()
    {
        try
        {
            var result = await CreateAgentSessionOnServer();
            if (result.ResultType == AddAgentSessionResultType.RekeyRequired)
            {
                await TryRekeyAgent();
                if (!(await Connect()).IsSuccess)
                {
                    return;
                }
                result = await CreateAgentSessionOnServer();
            }

            if (result.ResultType != AddAgentSessionResultType.Success)
            {
                _logger.LogError("Failed to recreate the agent session after reconnecting: {ResultType} {FailureReason}", result.ResultType, result.FailureReason);
                return;
            }
            _logger.LogInformation("Agent session recreated on server after reconnecting.");
            await CheckForPendingRemoteControlSessions();
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error while recreating the agent session after reconnecting.");
        }
    }

    private async Task DisposeConnectionAsync()
    {
        var connection = Interlocked.Exchange(ref _connection, null);
        if (connection is not null)
        {
            await connection.DisposeAsync();
        }
    }

    private void PublishState(HubConnectionState newState)
    {
        _logger.LogInformation("Agent hub connection is {ConnectionState}.", newState);
        _messenger.Send(new HubConnectionStateChangedMessage(newState));
    }

    /// <summary>
    /// The agent keeps trying to reach its hub for as long as it runs: 0, 2, 4, 8 … seconds between
    /// attempts, at most 30.
    /// </summary>
    private sealed class RetryForeverPolicy : IRetryPolicy
    {
        public TimeSpan? NextRetryDelay(RetryContext retryContext) =>
            TimeSpan.FromSeconds(Math.Min(30, retryContext.PreviousRetryCount == 0 ? 0 : Math.Pow(2, retryContext.PreviousRetryCount)));
    }
}
