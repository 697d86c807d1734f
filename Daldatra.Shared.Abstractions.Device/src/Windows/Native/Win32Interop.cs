using System.Runtime.InteropServices;
using System.Runtime.Versioning;
using System.Text;
using Microsoft.Win32.SafeHandles;

namespace Daldatra.Shared.Abstractions.Device.Windows.Native;

[SupportedOSPlatform("windows")]
public class Win32Interop : IWin32Interop
{
    internal const int STARTF_USESHOWWINDOW = 0x1, STARTF_USESTDHANDLES = 0x100;
    internal const uint CREATE_SUSPENDED = 0x4, CREATE_NEW_CONSOLE = 0x10, NORMAL_PRIORITY_CLASS = 0x20,
        CREATE_UNICODE_ENVIRONMENT = 0x400, CREATE_NO_WINDOW = 0x08000000;
    private const uint TOKEN_DUPLICATE = 0x2, MAXIMUM_ALLOWED = 0x02000000;
    private const int SecurityIdentification = 1, TokenPrimary = 1, TokenSessionId = 12, SW_HIDE = 0, SW_SHOW = 5;

    public bool CreateInteractiveSystemProcess(string commandLine, int targetSessionId, bool hiddenWindow, out PROCESS_INFORMATION procInfo)
    {
        procInfo = default;
        var sessionId = targetSessionId < 0 ? (int)WTSGetActiveConsoleSessionId() : targetSessionId;
        // -1 is the pseudo handle of the current process: this process's System token, moved to
        // the target session, runs the new process there.
        if (!OpenProcessToken(new IntPtr(-1), TOKEN_DUPLICATE, out var processToken)) return false;
        try
        {
            if (!DuplicateTokenEx(processToken, MAXIMUM_ALLOWED, IntPtr.Zero, SecurityIdentification, TokenPrimary, out var token)) return false;
            try
            {
                if (!SetTokenInformation(token, TokenSessionId, ref sessionId, sizeof(int))) return false;
                var startupInfo = new STARTUPINFO
                {
                    cb = Marshal.SizeOf<STARTUPINFO>(),
                    lpDesktop = @"winsta0\default",
                    dwFlags = STARTF_USESHOWWINDOW,
                    wShowWindow = (short)(hiddenWindow ? SW_HIDE : SW_SHOW),
                };
                var flags = NORMAL_PRIORITY_CLASS | (hiddenWindow ? CREATE_NO_WINDOW : CREATE_NEW_CONSOLE);
                return CreateProcessAsUser(token, null, new StringBuilder(commandLine), IntPtr.Zero, IntPtr.Zero, false, flags, IntPtr.Zero, null, ref startupInfo, out procInfo);
            }
            finally
            {
                CloseHandle(token);
            }
        }
        finally
        {
            CloseHandle(processToken);
        }
    }

    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    internal struct STARTUPINFO
    {
        public int cb;
        public string? lpReserved, lpDesktop, lpTitle;
        public int dwX, dwY, dwXSize, dwYSize, dwXCountChars, dwYCountChars, dwFillAttribute, dwFlags;
        public short wShowWindow, cbReserved2;
        public IntPtr lpReserved2, hStdInput, hStdOutput, hStdError;
    }

    [StructLayout(LayoutKind.Sequential)]
    internal struct SECURITY_ATTRIBUTES
    {
        public int nLength;
        public IntPtr lpSecurityDescriptor;
        public bool bInheritHandle;
    }

    // CloseHandle and the clean-up calls do not set the last error, so a failed call's error
    // survives the clean-up that follows it.
    [DllImport("kernel32.dll")]
    internal static extern bool CloseHandle(IntPtr handle);

    [DllImport("kernel32.dll")]
    internal static extern uint WTSGetActiveConsoleSessionId();

    [DllImport("kernel32.dll")]
    internal static extern uint ResumeThread(IntPtr thread);

    [DllImport("kernel32.dll", SetLastError = true)]
    internal static extern bool CreatePipe(out SafeFileHandle readPipe, out SafeFileHandle writePipe, ref SECURITY_ATTRIBUTES attributes, int size);

    [DllImport("kernel32.dll", SetLastError = true)]
    internal static extern bool SetHandleInformation(SafeHandle handle, int mask, int flags);

    [DllImport("wtsapi32.dll", SetLastError = true)]
    internal static extern bool WTSQueryUserToken(uint sessionId, out IntPtr token);

    [DllImport("userenv.dll", SetLastError = true)]
    internal static extern bool CreateEnvironmentBlock(out IntPtr environment, IntPtr token, bool inherit);

    [DllImport("userenv.dll")]
    internal static extern bool DestroyEnvironmentBlock(IntPtr environment);

    [DllImport("advapi32.dll", SetLastError = true)]
    private static extern bool OpenProcessToken(IntPtr process, uint access, out IntPtr token);

    [DllImport("advapi32.dll", SetLastError = true)]
    private static extern bool DuplicateTokenEx(IntPtr token, uint access, IntPtr attributes, int impersonationLevel, int tokenType, out IntPtr newToken);

    [DllImport("advapi32.dll", SetLastError = true)]
    private static extern bool SetTokenInformation(IntPtr token, int informationClass, ref int information, int length);

    [DllImport("advapi32.dll", SetLastError = true, CharSet = CharSet.Unicode, EntryPoint = "CreateProcessAsUserW")]
    internal static extern bool CreateProcessAsUser(IntPtr token, string? applicationName, StringBuilder commandLine, IntPtr processAttributes,
        IntPtr threadAttributes, bool inheritHandles, uint creationFlags, IntPtr environment, string? currentDirectory,
        ref STARTUPINFO startupInfo, out PROCESS_INFORMATION processInformation);
}
