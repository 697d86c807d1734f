namespace Daldatra.WindowsHost;

/// <summary>
/// An exclusive lock between processes: the lock file opened with no sharing, held until disposed.
/// </summary>
internal static class LockFile
{
    public static FileStream? TryAcquire(string path)
    {
        try
        {
            return new FileStream(path, FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.None);
        }
        catch (IOException)
        {
            return null;
        }
    }

    public static FileStream Acquire(string path)
    {
        while (true)
        {
            if (TryAcquire(path) is { } fileLock)
            {
                return fileLock;
            }
            Thread.Sleep(10);
        }
    }
}
