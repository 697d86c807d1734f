/*
 * Holds the installer ID, installer key bytes and backend address, each defaulting to empty rather
 * than null.
 */
namespace Daldatra.Agent.Persistent.Configuration;

public class AgentRegistrationParams
{
    public string AgentInstallerID { get; set; } = string.Empty;
    public byte[] AgentInstallerKey { get; set; } = [];
    public string AgentInstallerBackendAddress { get; set; } = string.Empty;
}
