/*
 * Disposes every element of a sequence in order and skips nulls. An exception from one element
 * propagates and leaves the remaining elements undisposed.
 */
namespace Daldatra.Shared.Primitives;

public static class Disposables
{
    public static void Dispose(IEnumerable<IDisposable?> objects)
    {
        foreach (var disposable in objects)
        {
            disposable?.Dispose();
        }
    }

    public static async ValueTask DisposeAsync(IEnumerable<IAsyncDisposable?> objects)
    {
        foreach (var disposable in objects)
        {
            if (disposable is not null)
            {
                // Elements are awaited one after another, so each disposal finishes before the
                // next begins.
                await disposable.DisposeAsync().ConfigureAwait(false);
            }
        }
    }

    public static void Dispose<T>(ReadOnlySpan<T> objects) where T : IDisposable
    {
        foreach (var d in objects)
        {
            d?.Dispose();
        }
    }

    public static ValueTask DisposeAsync(params IAsyncDisposable[] objects) => DisposeAsync(objects.AsEnumerable());
}
