using Daldatra.Shared.Constants;
using Daldatra.Shared.DataContracts.Signalr.AgentDtos;
using Daldatra.Shared.Primitives;
using Microsoft.AspNetCore.SignalR;

namespace Daldatra.BackendStandIn;

/// <summary>
/// The agent hub as the agent sees it: it creates the agent session for the device details it is
/// given, and starts a pending remote-control session when the agent asks for one.
/// </summary>
public class AgentHub(BackendState state, IHubContext<AgentHub> hubContext, IConfiguration configuration, ILogger<AgentHub> logger) : Hub
{
    [HubMethodName(AgentHubMethods.CreateAgentSession)]
    public AddAgentSessionResult CreateAgentSession(AgentDeviceDetails deviceDetails)
    {
        logger.LogInformation("Agent session requested on connection {ConnectionId} with device details: {DeviceDetails}", Context.ConnectionId, deviceDetails);
        state.Devices[deviceDetails.AgentDeviceId] = deviceDetails;
        if (state.RekeyRequired.TryRemove(deviceDetails.AgentDeviceId, out _))
        {
            logger.LogInformation("Device {DeviceId} must rekey first.", deviceDetails.AgentDeviceId);
            state.Sessions.Enqueue((Context.ConnectionId, AddAgentSessionResultType.RekeyRequired));
            return new AddAgentSessionResult { ResultType = AddAgentSessionResultType.RekeyRequired };
        }

        // With RefuseAgentSessions set, no agent gets a session, so a newly installed agent never
        // signals that it connected.
        if (configuration.GetValue<bool>("RefuseAgentSessions"))
        {
            logger.LogInformation("Agent session refused (RefuseAgentSessions).");
            return new AddAgentSessionResult { ResultType = AddAgentSessionResultType.Failure, FailureReason = "Refused by the backend stand-in." };
        }

        state.CurrentAgentConnectionId = Context.ConnectionId;
        state.Sessions.Enqueue((Context.ConnectionId, AddAgentSessionResultType.Success));
        logger.LogInformation("Agent session created for device {DeviceId}.", deviceDetails.AgentDeviceId);
        return new AddAgentSessionResult { ResultType = AddAgentSessionResultType.Success };
    }

    [HubMethodName(AgentHubMethods.CreateEphemeralSession)]
    public CreateEphemeralSessionResult CreateEphemeralSession()
    {
        if (state.IgnoreEphemeralSessions || configuration.GetValue<bool>("IgnoreEphemeralSessions"))
        {
            logger.LogInformation("Ephemeral session refused for good on connection {ConnectionId}.", Context.ConnectionId);
            return new CreateEphemeralSessionResult { Status = CreateEphemeralSessionResultStatus.BackendIgnoring };
        }
        var request = Context.GetHttpContext()!.Request;
        var sessionId = Guid.NewGuid();
        logger.LogInformation("Ephemeral session {SessionId} created for connection {ConnectionId}.", sessionId, Context.ConnectionId);
        return new CreateEphemeralSessionResult
        {
            Status = CreateEphemeralSessionResultStatus.Success,
            BackendWebSocketAddress = new Uri($"{request.Scheme}://{request.Host}"),
            SessionId = sessionId,
            ProviderAgentId = 1,
            TormetixScriptPath = "%HOME%/.daldatra/scripts",
        };
    }

    [HubMethodName(AgentHubMethods.CheckForPendingRemoteControlSessions)]
    public void CheckForPendingRemoteControlSessions()
    {
        var pending = state.PendingRemoteControl;
        state.PendingRemoteControl = null;
        logger.LogInformation("Agent on {ConnectionId} checked for pending remote-control sessions: {Pending}", Context.ConnectionId, pending?.RemoteControlSessionId.ToString() ?? "none");
        if (pending is null)
        {
            return;
        }

        // The agent's answer can only come once this call has returned, so it is awaited apart.
        var connectionId = Context.ConnectionId;
        _ = Task.Run(async () =>
        {
            var result = await hubContext.Clients.Client(connectionId).InvokeAsync<OpResult>(AgentHubMethods.StartRemoteControl, pending, CancellationToken.None);
            logger.LogInformation("Pending remote-control session {SessionId} started: {IsSuccess} {Reason}", pending.RemoteControlSessionId, result.IsSuccess, result.Reason);
        });
    }
}
