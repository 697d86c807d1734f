/*
 * Polly retry settings for copying agent installer files: up to 10 retries after a failure, with
 * jittered delays that grow linearly from a 0.5 s base.
 */
using System;
using Polly;

namespace Daldatra.Agent.Ephemeral.Resilience;

public static class AgentInstallerFileCopyPolicy
{
    public const string Key = nameof(AgentInstallerFileCopyPolicy);

    public static TimeSpan Delay { get; } = TimeSpan.FromSeconds(.5);
    public static int MaxRetryAttempts { get; } = 10;
    
    public static void BuildPolicy(ResiliencePipelineBuilder builder)
    {
        // Linear backoff multiplies the base delay by the attempt number, so retries wait 0.5,
        // 1.0, 1.5 … 5 s before jitter, 27.5 s in total if every attempt fails.
        builder
            .AddRetry(new()
            {
                BackoffType = DelayBackoffType.Linear,
                UseJitter = true, 
                Delay = Delay,
                MaxRetryAttempts = MaxRetryAttempts
            });
    }
}
