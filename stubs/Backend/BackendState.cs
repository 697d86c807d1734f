using System.Collections.Concurrent;
using Daldatra.Shared.DataContracts.DeviceRegistration;
using Daldatra.Shared.DataContracts.Signalr.AgentDtos;

namespace Daldatra.BackendStandIn;

/// <summary>
/// What the backend stand-in remembers while it runs: installers, issued challenges, registered
/// devices and the connected agents.
/// </summary>
public class BackendState
{
    /// <summary>Installer ID → the installer's public key.</summary>
    public ConcurrentDictionary<string, byte[]> Installers { get; } = new();

    /// <summary>Challenge (base64) → the challenge as issued and the installer it was issued to.</summary>
    public ConcurrentDictionary<string, (ChallengeRequest Challenge, string InstallerId)> Challenges { get; } = new();

    /// <summary>Devices the stand-in knows: registered here or seen on the hub.</summary>
    public ConcurrentDictionary<Guid, AgentDeviceDetails> Devices { get; } = new();

    /// <summary>Devices whose next agent session answers RekeyRequired.</summary>
    public ConcurrentDictionary<Guid, bool> RekeyRequired { get; } = new();

    /// <summary>Agent session requests in order: the hub connection and the answer it got.</summary>
    public ConcurrentQueue<(string ConnectionId, AddAgentSessionResultType Result)> Sessions { get; } = new();

    /// <summary>How often an agent asked for the current agent build.</summary>
    public int AgentHashRequests;

    /// <summary>Agent hub connection ID of the agent that last created its session.</summary>
    public string? CurrentAgentConnectionId { get; set; }

    /// <summary>Connection ID of the agent's current ephemeral session.</summary>
    public string? CurrentEphemeralConnectionId { get; set; }

    /// <summary>When set, or with the IgnoreEphemeralSessions setting, the hub refuses ephemeral sessions for good (BackendIgnoring).</summary>
    public bool IgnoreEphemeralSessions { get; set; }

    /// <summary>A remote-control session held for the agent's next pending-sessions check.</summary>
    public StartRemoteControlRequest? PendingRemoteControl { get; set; }

    /// <summary>The stand-in's own key pair, signing the challenges it issues.</summary>
    public org.whispersystems.curve25519.Curve25519KeyPair BackendKeys { get; } = org.whispersystems.curve25519.Curve25519.getInstance(org.whispersystems.curve25519.Curve25519.BEST).generateKeyPair();
}
