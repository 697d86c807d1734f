/*
 * Polly retry settings for initialising a PowerShell execution host: a failed attempt is retried
 * up to 5 times after a fixed 0.5 s wait, with no jitter.
 */
using System;
using Microsoft.Extensions.Hosting;
using Polly;
using Polly.Retry;

namespace Daldatra.Agent.Ephemeral.Resilience;

public static class AgentPowershellExecutionHostInitPolicy
{
    public const string Key = nameof(AgentPowershellExecutionHostInitPolicy);

    public static TimeSpan Delay { get; } = TimeSpan.FromSeconds(.5);
    public static int MaxRetryAttempts { get; } = 5;

    public static void BuildPolicy(ResiliencePipelineBuilder builder)
    {
        // This allows at most six attempts, with 2.5 s of waiting in total before the last one.
        builder
            .AddRetry(new()
            {
                BackoffType = DelayBackoffType.Constant,
                Delay = Delay,
                MaxRetryAttempts = MaxRetryAttempts
            });
    }
}
