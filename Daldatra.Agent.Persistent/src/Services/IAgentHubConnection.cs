/*
 * Declares the agent's hub connection on the SignalR client. It exposes connection state and a
 * cancellable wait for a connection, plus calls that create agent or ephemeral sessions, check
 * pending remote-control sessions and try a rekey.
 */
using Daldatra.Shared.DataContracts.Signalr.AgentDtos;
using Daldatra.Shared.Primitives;
using Microsoft.AspNetCore.SignalR.Client;

namespace Daldatra.Agent.Persistent.Services;

public interface IAgentHubConnection
{
    HubConnectionState ConnectionState { get; }
    bool IsConnected { get; }
    Task<OpResult> Connect();
    Task<AddAgentSessionResult> CreateAgentSessionOnServer();
    Task<CreateEphemeralSessionResult> CreateEphemeralSession();
    Task CheckForPendingRemoteControlSessions();
    Task TryRekeyAgent();
    Task WaitForConnection(CancellationToken cancellationToken);
}
