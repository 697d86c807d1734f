namespace Daldatra.Agent.Ephemeral.Services.PowerShellExecutionHost;

/// <summary>
/// The bytes both ends of the PSPipeHost pipe agree on; PowerShellScripts/Invoke-PSPipeHost.ps1
/// uses the same values. Integers are little-endian UInt32 and strings are 7-bit length-prefixed
/// UTF-8, as BinaryWriter writes them. On connect the child sends its PID and its log file path.
/// </summary>
public static class PowerShellExecutionHostProtocol
{
    /// <summary>
    /// Agent to child. ExecuteScript is followed by the CLIXML parameters and the script text.
    /// </summary>
    public enum PSPipeHostRequestHeaderType : byte
    {
        ExecuteScript = 1,
        Ping = 2,
        Quit = 3,
    }

    /// <summary>
    /// Child to agent while a script runs: OutputContinueExact is followed by one output object as
    /// a CLIXML string; RequestClose ends the script's output.
    /// </summary>
    public enum ScriptResponseStatus : byte
    {
        OutputContinueExact = 1,
        RequestClose = 2,
    }

    /// <summary>
    /// Child to agent, the answer to a Ping.
    /// </summary>
    public enum PowershellHostStatusCode : byte
    {
        Ready = 1,
    }
}
