namespace Daldatra.Shared.Primitives;

/// <summary>
/// Base for classes that release resources once: Dispose may be called any number of times, and
/// Dispose(bool) runs on the first call only.
/// </summary>
public abstract class Disposable : IDisposable
{
    private int _disposed;

    public void Dispose()
    {
        if (Interlocked.Exchange(ref _disposed, 1) == 0)
        {
            Dispose(disposing: true);
            GC.SuppressFinalize(this);
        }
    }

    protected virtual void Dispose(bool disposing)
    {
    }
}
