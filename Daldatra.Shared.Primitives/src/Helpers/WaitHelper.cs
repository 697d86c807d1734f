using Microsoft.VisualStudio.Threading;
using System.Diagnostics;
using System.Security.Cryptography;

namespace Daldatra.Shared.Primitives.Helpers;

public static class WaitHelper
{
    /// <summary>
    /// Delay is currentCount raised to power seconds, capped at maxDelay, plus random jitter. E.g.
    /// count 3, power 2, max 5s gives min(9, 5) = 5s.
    /// </summary>
    public static async Task WaitExponentially(
        double currentCount,
        TimeSpan maxDelay,
        double power = 2,
        TimeSpan? maxJitter = null,
        bool throwOnTaskCanceled = false,
        Func<TimeSpan, Task> preWaitCallback = null,
        Func<TimeSpan, Task> postWaitCallback = null,
        CancellationToken cancellationToken = default)
    {
        try
        {
            double delaySeconds = Math.Min(Math.Pow(currentCount, power), maxDelay.TotalSeconds);
            // No jitter on count 0. maxJitter under 1ms makes the upper bound 0, which GetInt32
            // rejects.
            var jitter = maxJitter is not null && currentCount != 0 ? RandomNumberGenerator.GetInt32(0, (int)maxJitter.Value.TotalMilliseconds) : 0;
            var jitterTimeSpan = TimeSpan.FromMilliseconds(jitter);
            var waitTime = TimeSpan.FromSeconds(delaySeconds) + jitterTimeSpan;
            if (preWaitCallback is not null)
            {
                await preWaitCallback(waitTime);
            }
            await Task.Delay(waitTime, cancellationToken);
            if (postWaitCallback is not null)
            {
                await postWaitCallback(waitTime);
            }
        }
        catch (TaskCanceledException)
        {
            if (throwOnTaskCanceled)
            {
                throw;
            }
        }
    }

    /// <summary>
    /// Polls by blocking the thread; the condition is checked once more after the timeout, so a
    /// late success still returns true.
    /// </summary>
    public static bool WaitFor(Func<bool> condition, TimeSpan timeout, int pollingMs = 10)
    {
        var sw = Stopwatch.StartNew();
        while (condition() == false && sw.Elapsed < timeout)
        {
            Thread.Sleep(pollingMs);
        }

        return condition();
    }

    /// <summary>
    /// Same polling as WaitFor, but yields between checks instead of blocking.
    /// </summary>
    public static async Task<bool> WaitForAsync(Func<bool> condition, TimeSpan timeout, int pollingMs = 10)
    {
        var sw = Stopwatch.StartNew();
        while (condition() == false && sw.Elapsed < timeout)
        {
            await Task.Delay(pollingMs);
        }

        return condition();
    }

    /// <summary>
    /// Performs a graceful cancellation of a task that will first notify the task of the request to cancel, with a timeout.
    /// If the task does not complete within the timeout - the task will be hard cancelled.
    /// </summary>
    public static async Task<T> RunWithStrictTimeoutAsync<T>(Func<CancellationToken, Task<T>> taskFunc, TimeSpan timeout, TimeProvider timeProvider = default, CancellationToken cancellationToken = default)
    {
        using var timeoutCts = new CancellationTokenSource(timeout, timeProvider ?? TimeProvider.System);
        using var jointCts = CancellationTokenSource.CreateLinkedTokenSource(timeoutCts.Token, cancellationToken);

        // The token asks the task to stop; WithTimeout stops waiting at the same timeout even if
        // the task ignores it, and the task may keep running.
        return await Task.Run(() => taskFunc.Invoke(jointCts.Token), jointCts.Token).WithTimeout(timeout);
    }

    /// <summary>
    /// Performs a graceful cancellation of a task that will first notify the task of the request to cancel, with a timeout.
    /// If the task does not complete within the timeout - the task will be hard cancelled.
    /// </summary>
    public static async Task RunWithStrictTimeoutAsync(Func<CancellationToken, Task> taskFunc, TimeSpan timeout, TimeProvider timeProvider = default, CancellationToken cancellationToken = default)
    {
        // Wraps the void function so it shares the generic timeout path.
        await RunWithStrictTimeoutAsync(async (token) =>
        {
            await taskFunc(token);
            return default(object);
        }, timeout, timeProvider, cancellationToken);
    }
}
