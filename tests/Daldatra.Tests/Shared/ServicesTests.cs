using Daldatra.Shared.Primitives;
using Daldatra.Shared.Primitives.Helpers;
using Daldatra.Shared.Services;
using Daldatra.Shared.Services.Startup;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging.Abstractions;

namespace Daldatra.Tests.Shared;

public class ServicesTests
{
    /// <summary>
    /// ExecuteAsync returns at once. The test ends only because that completion stops the host, and
    /// WaitAsync bounds the wait.
    /// </summary>
    private class FinishingService() : CriticalService(NullLogger.Instance)
    {
        protected override Task ExecuteAsync(CancellationToken stoppingToken) => Task.CompletedTask;
    }

    [Fact]
    public async Task CriticalService_that_completes_stops_the_host()
    {
        var builder = Host.CreateApplicationBuilder();
        builder.Services.AddHostedService<FinishingService>();
        using var host = builder.Build();

        await host.RunAsync().WaitAsync(TimeSpan.FromSeconds(10));
    }

    private class RecordingTask(List<string> log) : IStartupTask
    {
        public Task ExecuteAsync(CancellationToken cancellationToken = default)
        {
            log.Add(GetType().Name);
            // The third recorded call throws, so whichever task is registered third fails.
            return log.Count > 2 ? throw new InvalidOperationException() : Task.CompletedTask;
        }
    }
    private class FirstTask(List<string> log) : RecordingTask(log);
    private class SecondTask(List<string> log) : RecordingTask(log);
    private class FailingTask(List<string> log) : RecordingTask(log);

    [Fact]
    public async Task Startup_tasks_run_in_order_and_a_failure_stops_the_start()
    {
        var log = new List<string>();
        var builder = Host.CreateApplicationBuilder();
        // FirstTask is registered again after the failing task, and the log shows it never runs.
        builder.Services.AddSingleton(log).AddStartupTaskRunner().AddStartupTask<FirstTask>().AddStartupTask<SecondTask>().AddStartupTask<FailingTask>().AddStartupTask<FirstTask>();
        using var host = builder.Build();

        await Assert.ThrowsAsync<InvalidOperationException>(() => host.StartAsync());
        Assert.Equal(["FirstTask", "SecondTask", "FailingTask"], log);
    }

    [Fact]
    public async Task BatchingService_groups_queued_gets_into_one_resolver_call()
    {
        var service = new BatchingService(NullLoggerFactory.Instance);
        var gate = new TaskCompletionSource();
        var calls = new List<IReadOnlyList<int>>();
        var batcher = service.RegisterBatchingResolver<int, string>(async (keys, _) =>
        {
            calls.Add(keys.ToList());
            await gate.Task;
            return keys.Where(k => k != 3).Select(k => KeyValuePair.Create(k, $"v{k}")).ToList();
        });

        // The first get starts a resolver call that blocks on the gate. Gets made meanwhile are
        // gathered into the next call.
        var first = batcher.GetAsync(0);
        Assert.True(await WaitHelper.WaitForAsync(() => calls.Count == 1, TimeSpan.FromSeconds(5)));
        // The 19 gets use keys i % 5, which repeat 0 to 4. The second call receives each key only
        // once.
        var gets = Enumerable.Range(1, 19).Select(i => batcher.GetAsync(i % 5)).ToList();
        gate.SetResult();
        var results = await Task.WhenAll(gets);

        Assert.Equal("v0", await first);
        Assert.Equal(2, calls.Count);
        Assert.Equal([0, 1, 2, 3, 4], calls[1].Order());
        // Index 3 is i = 4, key 4, giving "v4". Index 2 is key 3, which the resolver omits, so it
        // reads as null.
        Assert.Equal("v4", results[3]);
        Assert.Null(results[2]);

        var strict = service.RegisterStrictBatchingResolver<int, string>((keys, _) => Task.FromResult<ICollection<KeyValuePair<int, string>>>([]));
        // The strict variant throws for a key missing from the resolver's result instead of
        // returning null.
        await Assert.ThrowsAsync<KeyNotFoundException>(() => strict.GetAsync(1));
        await service.StopAsync(default);
    }

    private class Options : BatchItemProcessorOptions;

    /// <summary>
    /// Takes each batch after a delay that ignores the token, as a slow export would.
    /// </summary>
    private class Collector(Options options, int delayMilliseconds = 0) : BatchItemProcessor<int, Options>(NullLogger<BatchItemProcessor<int, Options>>.Instance, TimeProvider.System, new StaticOptionsMonitor<Options>(options))
    {
        public List<int[]> Batches { get; } = [];
        protected override async Task ProcessBatchAsync(IReadOnlyCollection<int> items, CancellationToken cancellationToken)
        {
            await Task.Delay(delayMilliseconds, CancellationToken.None);
            lock (Batches)
                Batches.Add(items.ToArray());
        }
    }

    [Fact]
    public async Task BatchItemProcessor_flushes_by_count_and_on_shutdown()
    {
        var byCount = new Collector(new Options { MaxItemCountPerBatch = 2 });
        foreach (var i in Enumerable.Range(1, 5))
            byCount.EnqueueItem(i);
        // Items queued before start are kept. With a maximum of 2, five items flush as [1,2],
        // [3,4], [5].
        await byCount.StartingAsync(default);
        Assert.True(await WaitHelper.WaitForAsync(() => byCount.Batches.Count == 3, TimeSpan.FromSeconds(5)));
        Assert.Equal([[1, 2], [3, 4], [5]], byCount.Batches);
        await byCount.StopAsync(default);

        // With a 60 s period, a single item stays queued until StopAsync flushes it.
        var byPeriod = new Collector(new Options { FlushPeriodMilliseconds = 60_000 });
        await byPeriod.StartingAsync(default);
        byPeriod.EnqueueItem(9);
        await Task.Delay(100);
        Assert.Empty(byPeriod.Batches);
        await byPeriod.StopAsync(default);
        Assert.Equal([[9]], byPeriod.Batches);

        // The 20 ms timeout is shorter than the 300 ms processing, yet both batches are still
        // recorded. Their order is not relied on, so they are sorted.
        var timedOut = new Collector(new Options { MaxItemCountPerBatch = 2, ProcessBatchTimeoutMilliseconds = 20 }, delayMilliseconds: 300);
        foreach (var i in Enumerable.Range(1, 4))
            timedOut.EnqueueItem(i);
        await timedOut.StartingAsync(default);
        Assert.True(await WaitHelper.WaitForAsync(() => timedOut.Batches.Count == 2, TimeSpan.FromSeconds(5)));
        Assert.Equal([[1, 2], [3, 4]], timedOut.Batches.OrderBy(batch => batch[0]));
        await timedOut.StopAsync(default);
    }

    /// <summary>
    /// The counters are public fields read by the test thread and changed through Interlocked.
    /// </summary>
    private class Pool(Func<Task> creationGate) : ObjectPoolServer<object, string, string, object, ObjectPoolOptions>(NullLogger<ObjectPoolServer<object, string, string, object, ObjectPoolOptions>>.Instance, TimeProvider.System, new StaticOptionsMonitor<ObjectPoolOptions>(new()))
    {
        public int Created;
        public int Destroyed;
        public int Resets;
        protected override string DeriveKey(string request) => request;
        protected override async Task<object> CreateObjectAsync(string key, CancellationToken token)
        {
            await creationGate();
            Interlocked.Increment(ref Created);
            return new object();
        }
        protected override Task DestroyObjectAsync(object @object, CancellationToken token)
        {
            Interlocked.Increment(ref Destroyed);
            return Task.CompletedTask;
        }
        protected override Task<object> OnBorrowingAsync(string request, object @object, CancellationToken token) => Task.FromResult(@object);
        /// <summary>
        /// Each return to the pool counts one reset.
        /// </summary>
        protected override Task ResetObjectForReuseAsync(object @object, CancellationToken token) => Task.FromResult(Interlocked.Increment(ref Resets));
    }

    [Fact]
    public async Task ObjectPoolServer_reuses_returned_entries_and_destroys_them_on_stop()
    {
        var pool = new Pool(() => Task.CompletedTask);
        await pool.StartingAsync(default);

        var first = await pool.BorrowAsync("a", default);
        await first.DisposeAsync();
        // Besides the returned entry the pool keeps one more free as headroom; once both are free,
        // the next borrow takes one of them and creates nothing.
        Assert.True(await WaitHelper.WaitForAsync(() => pool.Resets == 1 && pool.Created == 2, TimeSpan.FromSeconds(10)));
        await Task.Delay(100);
        await using (var second = await pool.BorrowAsync("a", default))
            Assert.Equal(2, pool.Created);

        await pool.StopAsync(default);
        // Stopping completes the execute loop and destroys every object created.
        Assert.True(pool.ExecuteTask.IsCompleted);
        Assert.Equal(pool.Created, pool.Destroyed);
    }

    [Fact]
    public async Task ObjectPoolServer_stops_when_a_creation_finishes_after_the_stop()
    {
        var (started, gate) = (new TaskCompletionSource(), new TaskCompletionSource());
        var pool = new Pool(() => { started.TrySetResult(); return gate.Task; });
        await pool.StartingAsync(default);

        // Creation is held at the gate while StopAsync starts. The pending borrow fails with
        // ObjectDisposedException.
        var borrow = pool.BorrowAsync("a", default);
        await started.Task;
        var stop = pool.StopAsync(default);
        await Assert.ThrowsAsync<ObjectDisposedException>(() => borrow);
        gate.SetResult();

        await stop.WaitAsync(TimeSpan.FromSeconds(10));
        // The object created after the stop is still destroyed, exactly once.
        Assert.True(await WaitHelper.WaitForAsync(() => pool.ExecuteTask.IsCompleted && pool.Destroyed == 1, TimeSpan.FromSeconds(10)));
    }
}
