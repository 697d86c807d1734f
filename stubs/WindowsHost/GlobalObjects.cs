// Stand-ins for the Windows Global\ named semaphores and events, which do not exist elsewhere.
// Both work between processes through files in the state folder:
// - a semaphore handle holds an exclusive lock file for its name while it is open; a handle opened
//   while another holds the lock starts with no count, so WaitOne(0) fails there;
// - a manual-reset event is set for every process once a process that sets it writes a marker
//   file with its id; the marker counts only while that process lives and is removed when its
//   handle closes. Each handle polls the marker and mirrors it.
using Daldatra.Shared.Abstractions.Device.Windows.Threading;

namespace Daldatra.WindowsHost;

public sealed class FileGlobalSemaphoreProvider(string stateDirectory) : IGlobalSemaphoreProvider
{
    public Semaphore GetSecuredSemaphore(string name, int initialCount, int maximumCount, out bool createdNew)
    {
        var fileLock = LockFile.TryAcquire(GlobalObjectFiles.PathFor(stateDirectory, name, ".lock"));
        createdNew = fileLock is not null;
        var semaphore = new Semaphore(fileLock is null ? 0 : initialCount, maximumCount);
        if (fileLock is not null)
        {
            _ = GlobalObjectFiles.WhileOpenAsync(semaphore, () => { }, fileLock.Dispose);
        }
        return semaphore;
    }
}

public sealed class FileGlobalEventWaitProvider(string stateDirectory) : IGlobalEventWaitProvider
{
    public EventWaitHandle GetSecuredWaitHandle(bool initialState, EventResetMode mode, string name, out bool createdNew)
    {
        var marker = GlobalObjectFiles.PathFor(stateDirectory, name, ".set");
        createdNew = SetterOf(marker) is null;
        var handle = new EventWaitHandle(initialState, mode);
        var ownsMarker = false;
        _ = GlobalObjectFiles.WhileOpenAsync(handle, () =>
        {
            var setter = SetterOf(marker);
            if (setter is null && handle.WaitOne(0))
            {
                File.WriteAllText(marker, Environment.ProcessId.ToString());
                ownsMarker = true;
            }
            else if (setter is not null && setter != Environment.ProcessId)
            {
                handle.Set();
            }
        }, () =>
        {
            if (ownsMarker)
            {
                File.Delete(marker);
            }
        });
        return handle;
    }

    /// <summary>
    /// The id of the live process whose set the marker records, or null when the event is not set.
    /// </summary>
    private static int? SetterOf(string marker)
    {
        using var process = AgentServiceController.LiveProcess(marker);
        return process?.Id;
    }
}

internal static class GlobalObjectFiles
{
    public static string PathFor(string stateDirectory, string name, string extension)
    {
        Directory.CreateDirectory(stateDirectory);
        return Path.Combine(stateDirectory, name.Replace('\\', '_') + extension);
    }

    /// <summary>
    /// Runs the poll every 100 ms while the handle stays open, then the close action once.
    /// </summary>
    public static async Task WhileOpenAsync(WaitHandle handle, Action poll, Action closed)
    {
        try
        {
            while (!handle.SafeWaitHandle.IsClosed)
            {
                poll();
                await Task.Delay(100);
            }
        }
        catch (ObjectDisposedException)
        {
        }
        closed();
    }
}
