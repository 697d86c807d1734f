namespace Daldatra.Agent.Ephemeral.Extensions;

public static class TimeSpanExtensions
{
    public static TimeSpan WithJitter(this TimeSpan timespan, double variance = .1)
    {
        // Jitter the tick count by +/- 10% at random to prevent stampede.
        return timespan
            .Multiply(1 - variance + 2 * variance * Random.Shared.NextDouble());
    }
}
