/*
 * Builds disposables that run a callback at most once when disposed. The callback receives the
 * stored state. Any exception it throws is passed to an optional handler, or dropped when there is
 * no handler. The sync form is a struct and the async form is a class.
 */
using System.Diagnostics.CodeAnalysis;

namespace Daldatra.Shared.Primitives;

public static class CallbackDisposable
{
    /// <summary>
    /// The callback itself is stored as the state, and a static lambda invokes it.
    /// </summary>
    public static CallbackDisposable<Action> Create(Action callback, Action<Exception>? exceptionHandler = null) => new(callback, static d => d?.Invoke(), exceptionHandler);
    public static CallbackDisposable<TContext> Create<TContext>(TContext context, Action<TContext> callback, Action<Exception>? exceptionHandler = null) => new(context, callback, exceptionHandler);

    public static AsyncCallbackDisposable<Func<ValueTask>> CreateAsync(Func<ValueTask> callback, Func<Exception, ValueTask>? exceptionHandler = null) => new(callback, static d => d?.Invoke() ?? ValueTask.CompletedTask, exceptionHandler);
    public static AsyncCallbackDisposable<TContext> CreateAsync<TContext>(TContext context, Func<TContext, ValueTask> callback, Func<Exception, ValueTask>? exceptionHandler = null) => new(context, callback, exceptionHandler);
}

/// <summary>
/// Each copy of this struct has its own _dispose field, so the run-once guard applies only to the
/// same variable.
/// </summary>
public struct CallbackDisposable<TState> : IDisposable
{
    private readonly TState _state;

    public readonly TState State => _state;

    private Action<TState>? _dispose;
    private readonly Action<Exception>? _exceptionHandler;

    internal CallbackDisposable(TState state, Action<TState>? callback, Action<Exception>? exceptionHandler)
    {
        _state = state;
        _exceptionHandler = exceptionHandler;
        _dispose = callback;
    }

    public void Dispose()
    {
        // Interlocked.Exchange hands the callback to exactly one caller. Later or concurrent
        // Dispose calls read null and return.
        var dispose = Interlocked.Exchange(ref _dispose, null);
        if (dispose is { } callback)
        {
            try
            {
                callback(State);
            }
            catch (Exception e)
            {
                _exceptionHandler?.Invoke(e);
            }
        }
    }
}


/// <summary>
/// A class, as an async method on a struct would clear the callback on a copy of it, and a second
/// DisposeAsync would run the callback again.
/// </summary>
public class AsyncCallbackDisposable<TState>(TState state, Func<TState, ValueTask> callback, Func<Exception, ValueTask>? exceptionHandler) : IAsyncDisposable
{
    public TState State => state;

    private Func<TState, ValueTask>? _dispose = callback;
    private readonly Func<Exception, ValueTask>? _exceptionHandler = exceptionHandler;

    public async ValueTask DisposeAsync()
    {
        var dispose = Interlocked.Exchange(ref _dispose, null);
        if (dispose is { } callback)
        {
            try
            {
                await callback(State);
            }
            catch (Exception e)
            {
                // If the handler itself throws, that exception propagates out of DisposeAsync.
                if (_exceptionHandler is not null)
                {
                    await _exceptionHandler(e);
                }
            }
        }
    }
}
