/*
 * Sets up a Polly retry strategy for reconnect attempts. Waits grow exponentially from 2 seconds,
 * are randomized by jitter and capped at 30 seconds. Callers find the strategy by Key.
 */
using Polly;
using Polly.Retry;

namespace Daldatra.Agent.Persistent.Resilience;

public static class EphemeralReconnectPolicy
{
    public const string Key = nameof(EphemeralReconnectPolicy);

    private static readonly TimeSpan _delay = TimeSpan.FromSeconds(2);
    private static readonly TimeSpan _maxDelay = TimeSpan.FromSeconds(30);
    /// <summary>
    /// After the first attempt there are at most 20 retries, so a failing call runs 21 times in
    /// all. Without jitter the waits would be 2, 4, 8 and 16 seconds, then 30 for each later retry.
    /// </summary>
    private static readonly int _maxRetryAttempts = 20;

    public static void BuildPolicy(ResiliencePipelineBuilder builder)
    {
        builder.AddRetry(new RetryStrategyOptions
        {
            BackoffType = DelayBackoffType.Exponential,
            UseJitter = true,
            Delay = _delay,
            MaxDelay = _maxDelay,
            MaxRetryAttempts = _maxRetryAttempts,
        });
    }
}
