using Daldatra.Shared.Primitives;
using Daldatra.Shared.Primitives.Collections;
using Daldatra.Shared.Primitives.Helpers;

namespace Daldatra.Tests.Shared;

public class PrimitivesTests
{
    [Fact]
    public void OpResult_carries_success_value_and_failure_reason()
    {
        // Converting a plain value implicitly produces a success.
        OpResult<int> ok = 5;
        Assert.True(ok.IsSuccess);
        Assert.Equal(5, ok.Value);
        Assert.True(ok.ToResult().IsSuccess);

        var failed = OpResult.Fail<int>(new InvalidOperationException("boom"), "timeout");
        Assert.False(failed.IsSuccess);
        // The reason and the exception message are joined with " | ExceptionMessage: ".
        Assert.Equal("timeout | ExceptionMessage: boom", failed.Reason);
        var dropped = failed.ToResult();
        Assert.False(dropped.IsSuccess);
        Assert.True(dropped.HadException);
        // ToResult keeps the exception. Its reason only has to start with the joined text, so more
        // may be appended.
        Assert.StartsWith("timeout | ExceptionMessage: boom", dropped.Reason);

        // With only an exception, the reason is its message. With a null exception, it is just the
        // given reason. A success has an empty reason.
        Assert.Equal("boom", OpResult.Fail(new Exception("boom")).Reason);
        Assert.Equal("only reason", OpResult.Fail(null, "only reason").Reason);
        Assert.Equal(string.Empty, OpResult.Ok().Reason);
    }

    /// <summary>
    /// DisposeAsync sets the flag only after a delay, so the checks pass only if the async disposal
    /// is awaited.
    /// </summary>
    private sealed class Tracked : IDisposable, IAsyncDisposable
    {
        public bool Disposed { get; private set; }
        public void Dispose() => Disposed = true;
        public async ValueTask DisposeAsync()
        {
            await Task.Delay(50);
            Disposed = true;
        }
    }

    [Fact]
    public async Task CreateDisposableValue_disposes_the_object_with_the_wrapper_or_when_the_work_fails()
    {
        var failing = new Tracked();
        // The object is disposed even though the work throws, before the exception reaches the
        // caller.
        await Assert.ThrowsAsync<InvalidOperationException>(() => new Func<Tracked>(() => failing).CreateDisposableValue<Tracked, int>(_ => throw new InvalidOperationException()));
        Assert.True(failing.Disposed);

        var tracked = new Tracked();
        var value = await new Func<Tracked>(() => tracked).CreateDisposableValue(_ => Task.FromResult(5));
        // Using hands out the value and then disposes the wrapped object.
        Assert.Equal(5, value.Using(v => v));
        Assert.True(tracked.Disposed);
    }

    [Fact]
    public async Task Mutex_serializes_holders_and_times_out()
    {
        var mutex = new Mutex<int>(0);
        using (var guard = mutex.Lock())
        {
            guard.Value = 7;
            // The lock is not reentrant: the holder's own second attempt times out. This holds for
            // both the sync and async paths.
            Assert.Throws<TimeoutException>(() => mutex.Lock(TimeSpan.FromMilliseconds(20)));
            await Assert.ThrowsAsync<TimeoutException>(async () => await mutex.LockAsync(TimeSpan.FromMilliseconds(20)));
        }
        using var again = await mutex.LockAsync();
        // A value written through the guard survives release.
        Assert.Equal(7, again.Value);
    }

    [Fact]
    public async Task SingleConsumerQueue_dequeues_in_batches_and_drains_after_close()
    {
        using var queue = new SingleConsumerQueue<int>();
        foreach (var i in Enumerable.Range(1, 5))
            queue.Enqueue(i);

        // A batch holds at most the requested count, oldest first.
        Assert.Equal(new[] { 1, 2, 3 }, (await queue.DequeueBatchAsync(3, default)).ToArray());
        queue.CloseForProducers();
        Assert.False(queue.TryEnqueue(6));
        // Closing stops new items but still lets the queued ones drain.
        Assert.Equal(new[] { 4, 5 }, (await queue.DequeueBatchAsync(3, default)).ToArray());
        // Once the queue is closed and empty, a dequeue throws instead of waiting.
        await Assert.ThrowsAnyAsync<Exception>(() => queue.DequeueAsync(default));
    }

    [Fact]
    public void ConcurrentOrderedDictionary_keeps_insertion_order()
    {
        var dictionary = new ConcurrentOrderedDictionary<string, int>();
        Assert.True(dictionary.TryAdd("b", 2));
        Assert.False(dictionary.TryAdd("b", 3));
        // AddOrUpdate reports which path ran. The update function gets the old value, so 1 + 10 =
        // 11.
        Assert.Equal(AddOrUpdateResult.Added, dictionary.AddOrUpdate("a", 1, (_, v) => v + 10));
        Assert.Equal(AddOrUpdateResult.Updated, dictionary.AddOrUpdate("a", 1, (_, v) => v + 10));
        dictionary.Insert(0, "c", 3);

        Assert.Equal(["c", "b", "a"], dictionary.Keys.ToArray());
        Assert.Equal(11, dictionary["a"]);
        // The int indexer is positional: after inserting "c", index 1 is "b", which holds 2.
        Assert.Equal(2, dictionary[1]);
        // A count past the end is clamped: from index 1 of three entries, 5 removes the two that
        // remain.
        using (var removed = dictionary.RemoveRange(1, 5))
            Assert.Equal([2, 11], removed.GetSizedValue());
        // On a one-entry dictionary, start index 1 is out of range and throws. TryRemoveAt instead
        // returns false.
        Assert.Throws<ArgumentOutOfRangeException>(() => dictionary.RemoveRange(1, 1));
        Assert.False(dictionary.TryRemoveAt(4, out _));
        Assert.True(dictionary.TryRemove("c", out var c) && c == 3);
        Assert.Equal(0, dictionary.Count);
    }

    [Fact]
    public async Task Debouncer_runs_the_first_action_once_after_calls_stop()
    {
        var runs = 0;
        var key = Guid.NewGuid().ToString();
        // Five calls with the same key inside the delay collapse into one run. The unique key
        // keeps state from other tests out.
        for (var i = 0; i < 5; i++)
            Debouncer.Debounce(TimeSpan.FromMilliseconds(100), () => Interlocked.Increment(ref runs), key);

        Assert.True(await WaitHelper.WaitForAsync(() => runs == 1, TimeSpan.FromSeconds(5)));
        // Waiting past another delay shows that no trailing second run follows.
        await Task.Delay(200);
        Assert.Equal(1, runs);
    }

    [Fact]
    public async Task RateLimiter_skips_calls_inside_the_window_and_retries_after_a_failure()
    {
        var key = Guid.NewGuid().ToString();
        var runs = 0;
        // A throwing call does not open the window: the next call runs, and only the third, within
        // the minute, is skipped.
        await Assert.ThrowsAsync<InvalidOperationException>(() => RateLimiter.Throttle(() => throw new InvalidOperationException(), TimeSpan.FromMinutes(1), key: key));
        await RateLimiter.Throttle(() => { runs++; return Task.CompletedTask; }, TimeSpan.FromMinutes(1), key: key);
        await RateLimiter.Throttle(() => { runs++; return Task.CompletedTask; }, TimeSpan.FromMinutes(1), key: key);
        Assert.Equal(1, runs);
    }

    [Fact]
    public async Task WaitHelper_backs_off_exponentially_up_to_the_cap()
    {
        var waits = new List<TimeSpan>();
        // Attempt 3 with a 50 ms cap waits exactly the cap. Attempt 0 waits zero, even with jitter
        // allowed.
        await WaitHelper.WaitExponentially(3, TimeSpan.FromMilliseconds(50), preWaitCallback: t => { waits.Add(t); return Task.CompletedTask; });
        await WaitHelper.WaitExponentially(0, TimeSpan.FromSeconds(5), maxJitter: TimeSpan.FromSeconds(1), preWaitCallback: t => { waits.Add(t); return Task.CompletedTask; });
        Assert.Equal([TimeSpan.FromMilliseconds(50), TimeSpan.Zero], waits);

        using var cts = new CancellationTokenSource(20);
        // Without throwOnTaskCanceled, cancellation ends the wait quietly. With it, an already
        // cancelled token throws.
        await WaitHelper.WaitExponentially(10, TimeSpan.FromSeconds(5), cancellationToken: cts.Token);
        await Assert.ThrowsAnyAsync<OperationCanceledException>(() => WaitHelper.WaitExponentially(10, TimeSpan.FromSeconds(5), throwOnTaskCanceled: true, cancellationToken: new CancellationToken(true)));
    }

    [Fact]
    public async Task WaitHelper_strict_timeout_gives_up_on_a_task_that_ignores_cancellation()
    {
        // The delegate ignores its token. The strict timeout still throws after 50 ms instead of
        // waiting forever.
        await Assert.ThrowsAsync<TimeoutException>(() => WaitHelper.RunWithStrictTimeoutAsync(_ => Task.Delay(Timeout.Infinite), TimeSpan.FromMilliseconds(50)));
        Assert.Equal(3, await WaitHelper.RunWithStrictTimeoutAsync(_ => Task.FromResult(3), TimeSpan.FromSeconds(5)));
    }

    [Fact]
    public void TryHelper_runs_every_action_despite_failures()
    {
        var ran = new List<int>();
        var errors = new List<Exception>();
        // Every action runs even when an earlier one throws. The overload without a handler drops
        // the exception.
        TryHelper.TryAll(errors.Add, () => throw new Exception("one"), () => ran.Add(2));
        TryHelper.TryAll(() => throw new Exception(), () => ran.Add(3));
        Assert.Equal([2, 3], ran);
        Assert.Equal("one", Assert.Single(errors).Message);
    }
}
