namespace Daldatra.Shared.Abstractions.Device.Timers;

public interface IDelayer
{
    Task Delay(TimeSpan duration, CancellationToken cancellationToken = default);
    Task<bool> WaitFor(Func<bool> condition, TimeSpan? pollingInterval = null, CancellationToken cancellationToken = default);
    Task<bool> WaitFor(Func<Task<bool>> condition, TimeSpan? pollingInterval = null, CancellationToken cancellationToken = default);
}
