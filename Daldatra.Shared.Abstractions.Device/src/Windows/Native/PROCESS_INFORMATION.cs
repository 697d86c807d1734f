using System.Runtime.InteropServices;

namespace Daldatra.Shared.Abstractions.Device.Windows.Native;

/// <summary>
/// Win32 PROCESS_INFORMATION: the new process's and its main thread's handles and ids.
/// </summary>
[StructLayout(LayoutKind.Sequential)]
public struct PROCESS_INFORMATION
{
    public IntPtr hProcess;
    public IntPtr hThread;
    public int dwProcessId;
    public int dwThreadId;
}
