using System.ComponentModel;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Runtime.Versioning;
using System.Text;
using Daldatra.Shared.Abstractions.Device.Exceptions;
using Daldatra.Shared.Abstractions.Device.FileSystem;
using Daldatra.Shared.Abstractions.Device.Windows.Native;
using Microsoft.Win32.SafeHandles;

namespace Daldatra.Shared.Abstractions.Device.Processes;

/// <summary>
/// Starts one process and drains its output into memory from the start, so the child never blocks
/// on a full pipe and every reader from OpenStandardOutputReader sees the output from its
/// beginning. The system context starts the process as this process's account; the user context
/// starts it as the user logged on to the active console session (Windows only).
/// </summary>
public class ProcessRunner : IDisposable
{
    private const int HANDLE_FLAG_INHERIT = 1;

    private readonly object _sync = new();
    private readonly MemoryStream _output = new();
    private TaskCompletionSource _outputChanged = new(TaskCreationOptions.RunContinuationsAsynchronously);
    // True while nothing runs, so a reader opened before or after a failed start ends at once.
    private bool _outputComplete = true;
    private Process? _process;

    public ProcessRunner(IFileSystemEx fileSystem)
    {
    }

    /// <summary>
    /// When set, standard error is written into the same stream as standard output; otherwise it is
    /// not captured.
    /// </summary>
    public bool RedirectStandardOutputAndErrorToSingleStream { get; set; }

    public uint ProcessId { get; private set; }

    /// <summary>
    /// Also true when no process has been started.
    /// </summary>
    public bool HasExited => _process?.HasExited ?? true;

    /// <summary>
    /// The first token of commandLine, quoted or not, is the program and the rest its arguments.
    /// Returns the process id.
    /// </summary>
    public uint StartCommandLine(string commandLine, bool userContext)
    {
        if (userContext) return StartInUserSession(commandLine);

        var line = commandLine.TrimStart();
        var end = line.StartsWith('"') ? line.IndexOf('"', 1) + 1 : line.IndexOf(' ');
        if (end <= 0) end = line.Length;
        return StartProcess(new ProcessStartInfo(line[..end].Trim('"'), line[end..].TrimStart()));
    }

    /// <summary>
    /// Each of args reaches the program as one argument. Returns the process id.
    /// </summary>
    public uint Start(string program, bool userContext, params string[] args)
    {
        return userContext
            ? StartInUserSession(string.Join(' ', args.Prepend(program).Select(Quote)))
            : StartProcess(new ProcessStartInfo(program, args));
    }

    /// <summary>
    /// Each reader starts at the beginning of the output and ends once the process has closed its
    /// output, or at once when no process is running.
    /// </summary>
    public StreamReader OpenStandardOutputReader() => new(new OutputStream(this), Encoding.UTF8);

    /// <summary>
    /// Throws TimeoutException when the process is still running after timeout.
    /// </summary>
    public async Task WaitForExitAsync(TimeSpan timeout, CancellationToken cancellationToken = default)
    {
        var process = _process ?? throw new InvalidOperationException("No process has been started.");
        await process.WaitForExitAsync(cancellationToken).WaitAsync(timeout, cancellationToken);
    }

    /// <summary>
    /// Releases the process handle; the process itself keeps running.
    /// </summary>
    public void Dispose()
    {
        _process?.Dispose();
        GC.SuppressFinalize(this);
    }

    private static string Quote(string arg) =>
        arg.Length > 0 && !arg.Any(c => c is ' ' or '\t' or '"') ? arg : $"\"{arg.Replace("\"", "\\\"")}\"";

    private uint StartProcess(ProcessStartInfo startInfo)
    {
        startInfo.UseShellExecute = false;
        startInfo.CreateNoWindow = true;
        startInfo.RedirectStandardOutput = true;
        startInfo.RedirectStandardError = RedirectStandardOutputAndErrorToSingleStream;
        return Track(() =>
        {
            var process = Process.Start(startInfo)!;
            return (process, startInfo.RedirectStandardError ? [process.StandardOutput, process.StandardError] : [process.StandardOutput]);
        });
    }

    private uint StartInUserSession(string commandLine)
    {
        if (!OperatingSystem.IsWindows())
        {
            throw new PlatformNotSupportedException("Starting a process in the logged-on user's session needs Windows.");
        }
        return Track(() => CreateUserProcess(commandLine));
    }

    private uint Track(Func<(Process Process, TextReader[] Outputs)> start)
    {
        _outputComplete = false;
        try
        {
            var (process, outputs) = start();
            _process = process;
            ProcessId = (uint)process.Id;
            _ = DrainAsync(outputs);
            return ProcessId;
        }
        catch
        {
            lock (_sync) CompleteOutput();
            throw;
        }
    }

    private async Task DrainAsync(TextReader[] outputs)
    {
        try
        {
            await Task.WhenAll(outputs.Select(output => Task.Run(async () =>
            {
                var chars = new char[4096];
                var encoder = Encoding.UTF8.GetEncoder();
                int count;
                while ((count = await output.ReadAsync(chars)) > 0)
                {
                    var bytes = new byte[encoder.GetByteCount(chars, 0, count, false)];
                    encoder.GetBytes(chars, 0, count, bytes, 0, false);
                    lock (_sync)
                    {
                        _output.Write(bytes);
                        SignalOutputChanged();
                    }
                }
            })));
        }
        catch (Exception)
        {
            // An output closed by Dispose ends the output like the process closing it does.
        }
        finally
        {
            lock (_sync) CompleteOutput();
        }
    }

    private void CompleteOutput()
    {
        _outputComplete = true;
        SignalOutputChanged();
    }

    private void SignalOutputChanged()
    {
        _outputChanged.TrySetResult();
        _outputChanged = new(TaskCreationOptions.RunContinuationsAsynchronously);
    }

    [SupportedOSPlatform("windows")]
    private (Process, TextReader[]) CreateUserProcess(string commandLine)
    {
        if (!Win32Interop.WTSQueryUserToken(Win32Interop.WTSGetActiveConsoleSessionId(), out var token))
        {
            throw new NoLoggedOnUserException($"No user is logged on to the active console session (Win32 error {Marshal.GetLastWin32Error()}).");
        }

        var environment = IntPtr.Zero;
        SafeFileHandle? readPipe = null, writePipe = null;
        try
        {
            var attributes = new Win32Interop.SECURITY_ATTRIBUTES { nLength = Marshal.SizeOf<Win32Interop.SECURITY_ATTRIBUTES>(), bInheritHandle = true };
            if (!Win32Interop.CreateEnvironmentBlock(out environment, token, false)
                || !Win32Interop.CreatePipe(out readPipe, out writePipe, ref attributes, 0)
                || !Win32Interop.SetHandleInformation(readPipe, HANDLE_FLAG_INHERIT, 0))
            {
                throw new Win32Exception();
            }

            var output = writePipe.DangerousGetHandle();
            var startupInfo = new Win32Interop.STARTUPINFO
            {
                cb = Marshal.SizeOf<Win32Interop.STARTUPINFO>(),
                lpDesktop = @"winsta0\default",
                dwFlags = Win32Interop.STARTF_USESTDHANDLES,
                hStdOutput = output,
                hStdError = RedirectStandardOutputAndErrorToSingleStream ? output : IntPtr.Zero,
            };
            // Started suspended, so the process cannot exit before its Process object holds a handle.
            const uint flags = Win32Interop.CREATE_SUSPENDED | Win32Interop.CREATE_NO_WINDOW | Win32Interop.CREATE_UNICODE_ENVIRONMENT;
            if (!Win32Interop.CreateProcessAsUser(token, null, new StringBuilder(commandLine), IntPtr.Zero, IntPtr.Zero, true, flags,
                    environment, null, ref startupInfo, out var info))
            {
                throw new Win32Exception();
            }

            try
            {
                var process = Process.GetProcessById(info.dwProcessId);
                _ = process.Handle;
                Win32Interop.ResumeThread(info.hThread);
                return (process, [new StreamReader(new FileStream(readPipe, FileAccess.Read))]);
            }
            finally
            {
                Win32Interop.CloseHandle(info.hThread);
                Win32Interop.CloseHandle(info.hProcess);
            }
        }
        catch
        {
            readPipe?.Dispose();
            throw;
        }
        finally
        {
            // The child holds its own copy of the write end; closing ours lets the output end when
            // the child exits.
            writePipe?.Dispose();
            if (environment != IntPtr.Zero) Win32Interop.DestroyEnvironmentBlock(environment);
            Win32Interop.CloseHandle(token);
        }
    }

    /// <summary>
    /// A read-only view of the runner's output from its beginning; a read waits for more output
    /// until the output is complete.
    /// </summary>
    private sealed class OutputStream(ProcessRunner runner) : Stream
    {
        private long _position;

        public override bool CanRead => true;
        public override bool CanSeek => false;
        public override bool CanWrite => false;
        public override long Length => throw new NotSupportedException();
        public override long Position { get => _position; set => throw new NotSupportedException(); }

        public override async ValueTask<int> ReadAsync(Memory<byte> buffer, CancellationToken cancellationToken = default)
        {
            while (true)
            {
                Task outputChanged;
                lock (runner._sync)
                {
                    var count = (int)Math.Min(buffer.Length, runner._output.Length - _position);
                    if (count > 0)
                    {
                        runner._output.GetBuffer().AsMemory((int)_position, count).CopyTo(buffer);
                        _position += count;
                        return count;
                    }
                    if (runner._outputComplete) return 0;
                    outputChanged = runner._outputChanged.Task;
                }
                await outputChanged.WaitAsync(cancellationToken);
            }
        }

        public override Task<int> ReadAsync(byte[] buffer, int offset, int count, CancellationToken cancellationToken) =>
            ReadAsync(buffer.AsMemory(offset, count), cancellationToken).AsTask();
        public override int Read(byte[] buffer, int offset, int count) => ReadAsync(buffer, offset, count, default).GetAwaiter().GetResult();
        public override void Flush() { }
        public override long Seek(long offset, SeekOrigin origin) => throw new NotSupportedException();
        public override void SetLength(long value) => throw new NotSupportedException();
        public override void Write(byte[] buffer, int offset, int count) => throw new NotSupportedException();
    }
}
