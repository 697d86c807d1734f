namespace Daldatra.Shared.Abstractions.Device.Timers;

/// <summary>
/// The BCL System.Threading.PeriodicTimer behind IPeriodicTimer.
/// </summary>
public sealed class PeriodicTimer(TimeSpan interval) : IPeriodicTimer
{
    private readonly System.Threading.PeriodicTimer _timer = new(interval);

    public ValueTask<bool> WaitForNextTickAsync(CancellationToken cancellationToken = default) => _timer.WaitForNextTickAsync(cancellationToken);

    public void Dispose() => _timer.Dispose();
}
