namespace Daldatra.Agent.Configuration;


/// <summary>
/// Specifies the startup mode for the agent application.
/// </summary>
/// <value>One of the following startup modes: None, EphemeralRun, ServiceInstall, ServiceUninstall, ServiceRun, RemoteControl.</value>
public enum StartupMode
{
    /// <summary>
    /// Zero, so an unset or missing value means None; the later members take consecutive values in
    /// declaration order.
    /// </summary>
    None = 0,
    EphemeralRun,
    ServiceInstall,
    ServiceUninstall,
    ServiceRun,
    RemoteControl,
}
