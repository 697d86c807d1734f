using Microsoft.AspNetCore.SignalR.Client;

namespace Daldatra.Agent.Persistent.Messages;

/// <summary>
/// Sent through the messenger on every change of the agent hub connection's state.
/// </summary>
public record HubConnectionStateChangedMessage(HubConnectionState NewState);
