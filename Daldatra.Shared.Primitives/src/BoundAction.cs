/*
 * Pairs a context value with a delegate so the delegate can be called later with that value. A
 * default instance has a null delegate and does nothing when invoked.
 */
namespace Daldatra.Shared.Primitives;

public readonly struct BoundAction<T>
{
    private readonly T _context;
    private readonly Action<T> _action;

    public BoundAction(T context, Action<T> action)
    {
        _context = context;
        _action = action;
    }

    public void Invoke()
    {
        _action?.Invoke(_context);
    }
}


public readonly struct BoundAsyncAction<T>
{
    private readonly T _context;
    private readonly Func<T, ValueTask> _action;

    public BoundAsyncAction(T context, Func<T, ValueTask> action)
    {
        _context = context;
        _action = action;
    }
    public ValueTask InvokeAsync()
    {
        // A null delegate yields an already completed task, so awaiting a default instance is
        // harmless.
        return _action?.Invoke(_context) ?? ValueTask.CompletedTask;
    }
}
