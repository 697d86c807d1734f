using System;

namespace Daldatra.Agent.Shared
{
    /// <summary>
    /// Shares INSTALL_SOLRANEXMSI with AInstallSolraNexMsiRuntimeDownload; both carry the same
    /// four settings.
    /// </summary>
    public abstract class AInstallSolraNexMsi : ICommandModule
    {
        public CommandModuleType Type => CommandModuleType.INSTALL_SOLRANEXMSI;
        public string AgentVersion { get; set; }
        public string BackendAddress { get; set; }
        public string InstallerID { get; set; }
        public string InstallerKey { get; set; }
    }
}
