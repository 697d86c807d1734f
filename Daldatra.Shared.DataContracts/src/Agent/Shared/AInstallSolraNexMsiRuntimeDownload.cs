using System;

namespace Daldatra.Agent.Shared;

/// <summary>
/// Shares INSTALL_SOLRANEXMSI with AInstallSolraNexMsi, so the type value alone cannot tell
/// them apart.
/// </summary>
public abstract class AInstallSolraNexMsiRuntimeDownload : ICommandModule
{
    public CommandModuleType Type => CommandModuleType.INSTALL_SOLRANEXMSI;
    public string AgentVersion { get; set; }
    public string BackendAddress { get; set; }
    public string InstallerID { get; set; }
    public string InstallerKey { get; set; }
}
