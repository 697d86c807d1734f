/*
 * Sets up a Polly retry strategy, found by Key, that retries only IOException failures. Delay and
 * MaxRetryAttempts are public so other code can read the timing.
 */
using Polly;
using Polly.Retry;
using System;

namespace Daldatra.Agent.Persistent.Resilience;

public static class PersistentAgentInstallerIoPolicy
{
    public const string Key = nameof(PersistentAgentInstallerIoPolicy);

    public static TimeSpan Delay { get; } = TimeSpan.FromSeconds(2);
    public static int MaxRetryAttempts { get; } = 5;

    public static void BuildPolicy(ResiliencePipelineBuilder builder)
    {
        // No BackoffType is set, so every wait is the same 2 seconds. Five retries give up to six
        // attempts and about 10 seconds of waiting. Any other exception, or a successful result,
        // is passed through at once.
        builder.AddRetry(new RetryStrategyOptions
        {
            UseJitter = false,
            Delay = Delay,
            MaxRetryAttempts = MaxRetryAttempts,
            ShouldHandle = args => ValueTask.FromResult(args.Outcome.Exception is IOException),
        });
    }
}
