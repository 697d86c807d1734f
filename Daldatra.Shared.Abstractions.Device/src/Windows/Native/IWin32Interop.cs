namespace Daldatra.Shared.Abstractions.Device.Windows.Native;

public interface IWin32Interop
{
    /// <summary>
    /// Starts commandLine as System on the interactive desktop of targetSessionId (a negative id
    /// means the active console session). On false, Marshal.GetLastWin32Error() tells why. The
    /// caller owns the handles in procInfo.
    /// </summary>
    bool CreateInteractiveSystemProcess(string commandLine, int targetSessionId, bool hiddenWindow, out PROCESS_INFORMATION procInfo);
}
