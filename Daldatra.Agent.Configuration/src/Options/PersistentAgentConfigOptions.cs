/*
 * Holds mutable agent connection and identity settings, and derives a server origin from whichever
 * backend URI is set.
 */
using System.Diagnostics.CodeAnalysis;

using Daldatra.Shared.Extensions;

namespace Daldatra.Agent.Configuration.Options;

public class PersistentAgentConfigOptions
{
    public Uri? AgentHubEndpoint { get; set; }
    public Uri? AgentInstallerBackendAddress { get; set; }
    public string? AgentInstallerID { get; set; }
    public string? AgentInstallerKey { get; set; }
    public string? BoardSerialNumber { get; set; }
    public Guid DeviceId { get; set; }
    public bool TryGetServerOrigin([NotNullWhen(true)] out Uri? originUri)
    {
        // The installer backend address wins; the hub endpoint is used only when that address is
        // null or its origin comes back null.
        originUri = AgentInstallerBackendAddress?.ToHttpUri().GetOrigin()
            ?? AgentHubEndpoint?.ToHttpUri().GetOrigin();

        return originUri is not null;
    }
    public string? ReKeyEndpoint { get; set; }
}
