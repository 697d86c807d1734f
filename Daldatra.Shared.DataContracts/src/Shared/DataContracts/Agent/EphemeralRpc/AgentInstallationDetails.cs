using System.Runtime.Serialization;

namespace Daldatra.Shared.DataContracts.Agent.EphemeralRpc
{
    /// <summary>
    /// The installed agent service as the ephemeral agent finds it; a missing registry entry gives an
    /// empty DetectedInstalledVersion.
    /// </summary>
    [DataContract]
    public record AgentInstallationDetails(
        [property: DataMember] bool IsServicePresent,
        [property: DataMember] bool IsRegistryEntryPresent,
        [property: DataMember] bool IsAgentRunning,
        [property: DataMember] string RunningBinaryVersion,
        [property: DataMember] string DetectedInstalledVersion);
}
