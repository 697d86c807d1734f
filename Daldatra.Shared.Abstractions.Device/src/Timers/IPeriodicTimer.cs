namespace Daldatra.Shared.Abstractions.Device.Timers;

public interface IPeriodicTimer : IDisposable
{
    /// <summary>
    /// True at the next tick; false once the timer is disposed.
    /// </summary>
    ValueTask<bool> WaitForNextTickAsync(CancellationToken cancellationToken = default);
}
