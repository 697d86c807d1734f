/*
 * Ties a value to a dispose action that runs once, through Nito's SingleNonblockingDisposable.
 * CreateDisposableValue calls a factory and then runs an async function on the object it made. It
 * disposes that object itself if the function fails, and otherwise returns the result wrapped so
 * that disposing the wrapper disposes the object. The Using overloads run a function on the value
 * and dispose the wrapper afterwards, even when the function throws.
 */
namespace Daldatra.Shared.Primitives;

using Nito.Disposables;

public static class DisposableValue
{
    public static DisposableValue<T> Create<T>(T value, Action onDisposedCallback, Action<Exception>? exceptionHandler = null) => new(value, onDisposedCallback, exceptionHandler);
    /// <summary>
    /// The lambda captures value, so the callback gets the same value that the wrapper exposes.
    /// </summary>
    public static DisposableValue<T> Create<T>(T value, Action<T> onDisposedCallback, Action<Exception>? exceptionHandler = null) => new(value, () => onDisposedCallback?.Invoke(value), exceptionHandler);
}

public static class DisposableValueExtensions
{
    public static async Task<DisposableValue<TValue>> CreateDisposableValue<TDisposable, TValue>(
        this Func<TDisposable> factoryFunc, Func<TDisposable, Task<TValue>> func)
        where TDisposable : IDisposable
    {
        var obj = factoryFunc();
        // Checked here, so an object that also implements IAsyncDisposable is later released
        // through DisposeAsync instead of Dispose.
        var disposable = obj as IAsyncDisposable;
        TValue val;
        try
        {
            val = await func(obj);
        }
        catch
        {
            // No wrapper owns the object yet, so it is disposed here.
            obj.Dispose();
            // A bare throw rethrows the original exception with its stack trace.
            throw;
        }

        if (disposable is not null)
        {
            // Waited for, so disposal is done when Dispose returns and its failure reaches the handler.
            return new DisposableValue<TValue>(val, () => disposable.DisposeAsync().AsTask().GetAwaiter().GetResult());
        }
        else
        {
            return new DisposableValue<TValue>(val, () => obj.Dispose());
        }
    }

    public static TResult Using<TValue, TResult>(this DisposableValue<TValue> @this, Func<TValue, TResult> func)
    {
        using (@this) {
            return func(@this.Value);
        }
    }

    public static void Using<TValue>(this DisposableValue<TValue> @this, Action<TValue> action)
    {
        using (@this)
        {
            action(@this.Value);
        }
    }

    public static async Task<TResult> Using<TValue, TResult>(this DisposableValue<TValue> @this, Func<TValue, Task<TResult>> func)
    {
        using (@this) {
            // The await is inside the using block, so disposal waits until the returned task
            // completes.
            return await func(@this.Value);
        }
    }

    public static async ValueTask<TResult> Using<TValue, TResult>(this DisposableValue<TValue> @this, Func<TValue, ValueTask<TResult>> func)
    {
        using (@this) {
            return await func(@this.Value);
        }
    }
}

/// <summary>
/// The base class runs Dispose(context) only for the first Dispose call. Exceptions from the action
/// go to the optional handler, or are dropped without one.
/// </summary>
public class DisposableValue<T>(T value, Action disposeAction, Action<Exception>? exceptionHandler = null) : SingleNonblockingDisposable<Action>(disposeAction)
{
    private readonly T _value = value;
    private readonly Action<Exception>? _exceptionHandler = exceptionHandler;

    public T Value => _value;

    protected override void Dispose(Action context)
    {
        try
        {
            context?.Invoke();
        }
        catch (Exception ex)
        {
            _exceptionHandler?.Invoke(ex);
        }
    }
}
