namespace Daldatra.Shared.Scripts
{
    /// <summary>
    /// The agent runs PowerShell through PowerShell and every other language through the system
    /// shell (cmd on Windows, /bin/sh elsewhere).
    /// </summary>
    public enum ScriptLanguage
    {
        PowerShell = 0,
        Shell = 1,
    }
}
