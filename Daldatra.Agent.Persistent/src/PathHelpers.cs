/*
 * Computes the agent's fixed file locations and registry key: executable paths under a DaldaTra
 * folder in 32-bit Program Files, and JSON and text state files under a machine-wide
 * application-data folder, each recomputed on every access.
 */
namespace Daldatra.Agent.Persistent;

public static class PathHelpers
{
    public const string AgentRegistryDisplayName = "DaldaTra Agent";
    /// <summary>
    /// Wow6432Node is the registry view where 64-bit Windows keeps uninstall entries for 32-bit
    /// programs.
    /// </summary>
    public const string UninstallRegistryKeyPath = @"Software\Wow6432Node\Microsoft\Windows\CurrentVersion\Uninstall";
    /// <summary>
    /// The backup copy keeps the executable's full name and adds ".bak" in the same install folder.
    /// </summary>
    public static string AgentExeBackupPath => Path.Combine(AgentInstallDirectory, AgentExeFileName + ".bak");
    public static string AgentExeFileName => "Daldatra.Agent.exe";
    public static string AgentExeInstallPath => Path.Combine(AgentInstallDirectory, AgentExeFileName);
    public static string AgentExeInstallPathOld => Path.Combine(AgentInstallDirectory, "DaldaTra.Agent.Service.exe");
    /// <summary>
    /// Resolves under the current account's temp folder, so it differs per user.
    /// </summary>
    public static string AgentExeTempPath => Path.Combine(Path.GetTempPath(), AgentExeFileName);
    public static string AgentInstallDirectory => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86), "DaldaTra");
    /// <summary>
    /// The service name and registry display name share one value, so changing either changes both.
    /// </summary>
    public static string AgentServiceName => AgentRegistryDisplayName;
    public static string ConfigFilePath => Path.Combine(ProgramCADPath, "config.json");
    public static string DirtyShutdownFilePath => Path.Combine(ProgramCADPath, "shutdown.dirty");
    public static string FailedUpdatesFilePath => Path.Combine(ProgramCADPath, "failed-updates.txt");
    public static string ProgramCADPath => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "DaldaTraAgentService");
    public static string RegistrationFilePath => Path.Combine(ProgramCADPath, "registration.json");
}
