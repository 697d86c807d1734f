namespace Daldatra.Shared.Abstractions.Device.Timers
{
    public class TimerFactory : ITimerFactory
    {
        /// <summary>
        /// Each call returns a new timer that the caller owns and must dispose.
        /// </summary>
        public IPeriodicTimer CreatePeriodicTimer(TimeSpan interval)
        {
            return new PeriodicTimer(interval);
        }
    }
}
