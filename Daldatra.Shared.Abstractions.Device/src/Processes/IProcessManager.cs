namespace Daldatra.Shared.Abstractions.Device.Processes;

public interface IProcessManager
{
    Task<ProcessRunner> EnsureScriptExistsAndValidatedThenExecute(PowershellContext desiredContext, PowershellScript script, string scriptDir, string? additionalArgs = null);
    IProcess GetCurrentProcess();
    IProcess[] GetProcessesByName(string processName);
    /// <summary>
    /// To pass additionalArgs positionally, callers must first supply token, scriptLanguage and
    /// tmpScriptDirOverride.
    /// </summary>
    Task<string> RunScript(string script, CancellationToken token = default, string scriptLanguage = "PowerShell", string? tmpScriptDirOverride = null, params string[] additionalArgs);
    IProcess Start(string filename, string arguments);
}
