namespace Daldatra.Shared.Abstractions.Device.Timers;

public interface ITimerFactory
{
    IPeriodicTimer CreatePeriodicTimer(TimeSpan interval);
}
