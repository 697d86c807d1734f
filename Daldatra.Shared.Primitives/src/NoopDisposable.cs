/*
 * Disposables whose disposal only suppresses finalization, for places that need an IDisposable or
 * IAsyncDisposable with nothing to release.
 */
namespace Daldatra.Shared.Primitives;

public class NoopDisposable : IDisposable
{
    public void Dispose()
    {
        GC.SuppressFinalize(this);
    }
}

public class NoopAsyncDisposable : IAsyncDisposable
{
    public ValueTask DisposeAsync()
    {
        GC.SuppressFinalize(this);
        return ValueTask.CompletedTask;
    }
}
