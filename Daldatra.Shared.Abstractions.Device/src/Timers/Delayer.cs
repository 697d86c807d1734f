namespace Daldatra.Shared.Abstractions.Device.Timers;

public class Delayer : IDelayer
{
    private readonly TimeProvider _timeProvider;

    public Delayer(TimeProvider timeProvider)
    {
        _timeProvider = timeProvider;
    }

    public async Task Delay(TimeSpan duration, CancellationToken cancellationToken = default)
    {
        await Task.Delay(duration, _timeProvider, cancellationToken);
    }

    /// <summary>
    /// Has no timeout of its own; it returns only once the condition holds or cancellation throws.
    /// </summary>
    public async Task<bool> WaitFor(Func<bool> condition, TimeSpan? pollingInterval = null, CancellationToken cancellationToken = default)
    {
        // Defaults to polling every 100 ms.
        pollingInterval ??= TimeSpan.FromMilliseconds(100);

        while (!condition())
        {
            await Task.Delay(pollingInterval.Value, _timeProvider, cancellationToken);
        }

        // Re-evaluates the condition, so a state that changed back after the loop ended can yield
        // false.
        return condition();
    }

    public async Task<bool> WaitFor(Func<Task<bool>> condition, TimeSpan? pollingInterval = null, CancellationToken cancellationToken = default)
    {
        pollingInterval ??= TimeSpan.FromMilliseconds(100);

        while (await condition() == false)
        {
            await Task.Delay(pollingInterval.Value, _timeProvider, cancellationToken);
        }

        // Invokes the async condition once more after the loop, with the same re-check as the
        // synchronous overload.
        return await condition();
    }
}
