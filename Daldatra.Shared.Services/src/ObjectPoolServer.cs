/*
 * Runs a keyed object pool as a background service in which one coordinator loop owns all pool
 * state and everything else talks to it through channel messages. BorrowAsync posts a request and
 * awaits a completion source. The coordinator pairs waiters with free objects and sends work to
 * separate creator, resetter and destroyer loops, each of which reports back with its own message.
 * A timer loop posts maintenance passes that log statistics, may destroy stale free objects and
 * forget idle keys. On shutdown it posts a stopping message, and the coordinator waits for
 * in-flight work before completing the worker channels. A version counter raised by Invalidate
 * makes objects borrowed under an older version be destroyed on return instead of reused.
 */
using System.Diagnostics;
using System.Threading.Channels;
using Daldatra.Shared.Extensions;
using Daldatra.Shared.Primitives;
using Daldatra.Shared.Primitives.Helpers;
using Daldatra.Shared.Services.Startup;
using Daldatra.Shared.Telemetry;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using System.Collections.Concurrent;
using System.Collections.Immutable;
using Microsoft.Extensions.Hosting;
using Nito.Disposables;
namespace Daldatra.Shared.Services;

/// <summary>
/// A borrowed object paired with the request that obtained it; disposing the rental hands the
/// object back to the pool.
/// </summary>
public interface IObjectPoolRental<out TObject, out TRequest> : IAsyncDisposable
{
    TObject Object { get; }
    TRequest Request { get; }
}

public interface IObjectPoolServer<TObject, TRequest> : IHostedService
{
    /// <summary>
    /// Completes once an object for the request's key is handed out; faults with
    /// ObjectDisposedException after the pool has begun stopping, and is cancelled through the
    /// token while still queued.
    /// </summary>
    Task<IObjectPoolRental<TObject, TRequest>> BorrowAsync(TRequest request, CancellationToken token);
}

public abstract partial class ObjectPoolServer<TObject, TRequest, TKey, TRentalState, TConfiguration>(ILogger<ObjectPoolServer<TObject, TRequest, TKey, TRentalState, TConfiguration>> logger, TimeProvider timeProvider, IOptionsMonitor<TConfiguration> optionsMonitor) : EarlyStartupCriticalService(logger), IObjectPoolServer<TObject, TRequest>
    where TConfiguration : ObjectPoolOptions
{
    /// <summary>
    /// Each channel built here is read by exactly one loop, which is why SingleReader is set. Being
    /// unbounded, TryWrite succeeds as long as the writer has not been completed, so the many
    /// ignored TryWrite results are never a lost message while the pool runs.
    /// </summary>
    private static Channel<T> CreateChannel<T>() => Channel.CreateUnbounded<T>(new UnboundedChannelOptions { SingleReader = true });

    /// <summary>
    /// Written by borrowers, cancellation callbacks, the timer loop, Invalidate and all three
    /// worker loops, but read only by the coordinator, so PoolState needs no locking.
    /// </summary>
    private readonly Channel<ICoordinatorMessage> _coordinatorChannel = CreateChannel<ICoordinatorMessage>();
    private readonly Channel<EntryCreatorMessage> _creatorChannel = CreateChannel<EntryCreatorMessage>();
    private readonly Channel<EntryResetterMessage> _resetterChannel = CreateChannel<EntryResetterMessage>();
    private readonly Channel<EntryDestroyerMessage> _destroyerChannel = CreateChannel<EntryDestroyerMessage>();

    /// <summary>
    /// The worker loops end only when the coordinator completes their channels after draining, and
    /// the coordinator ends only after the timer loop has posted StoppingMessage, so this task
    /// finishes once shutdown has fully played out.
    /// </summary>
    protected override async Task ExecuteAsync(CancellationToken stoppingToken)
    {
        await Task.WhenAll(
            RunMaintenanceTimerLoopAsync(stoppingToken),
            RunCoordinatorLoopAsync(),
            RunCreatorLoopAsync(),
            RunResetterLoopAsync(),
            RunDestroyerLoopAsync()
        );
    }

    /// <summary>
    /// Objects are pooled per key: requests with equal keys share free objects, counters and
    /// creation limits.
    /// </summary>
    protected abstract TKey DeriveKey(TRequest request);
    /// <summary>
    /// Invoked from the creator loop under a 60-second limit; the key comes from DeriveKey of the
    /// request that caused the creation.
    /// </summary>
    protected abstract Task<TObject> CreateObjectAsync(TKey key, CancellationToken token);
    protected abstract Task DestroyObjectAsync(TObject @object, CancellationToken token);
    /// <summary>
    /// Runs on the borrower's side after the coordinator hands out the object; its result is passed
    /// to OnReturnedAsync later. If it throws, the object is destroyed and BorrowAsync retries with
    /// a new request.
    /// </summary>
    protected abstract Task<TRentalState> OnBorrowingAsync(TRequest request, TObject @object, CancellationToken token);
    /// <summary>
    /// The timer loop passes a token that cancels after 60 seconds or on stop and awaits this with
    /// exceptions suppressed; an override that completes earlier makes maintenance run sooner.
    /// </summary>
    protected virtual Task WaitForMaintenance(CancellationToken cancellationToken) => cancellationToken.AsAwaitable(true);

    /// <summary>
    /// Only posts a message, so it can be called from any thread; the coordinator raises the
    /// version, destroys free objects and destroys older-version objects as they come back.
    /// </summary>
    protected void Invalidate() => _coordinatorChannel.Writer.TryWrite(new InvalidateMessage());

    private async Task RunMaintenanceTimerLoopAsync(CancellationToken stoppingToken)
    {
        while (!stoppingToken.IsCancellationRequested)
        {
            // A fresh 60-second source each pass bounds the wait between maintenance runs
            // regardless of what WaitForMaintenance does.
            using var timeoutTokenSource = new CancellationTokenSource(TimeSpan.FromSeconds(60));
            using var tokenSource = CancellationTokenSource.CreateLinkedTokenSource(timeoutTokenSource.Token, stoppingToken);
            
            await WaitForMaintenance(tokenSource.Token).ConfigureAwait(ConfigureAwaitOptions.SuppressThrowing);

            // Posted even on the pass that ends because of stopping, so one last maintenance
            // message always precedes StoppingMessage in the channel.
            _coordinatorChannel.Writer.TryWrite(new MaintenanceMessage());
        }
        // CancellationToken.None is needed because stoppingToken is already cancelled here; with
        // it the write would throw and the coordinator would never learn it must stop.
        await _coordinatorChannel.Writer.WriteAsync(new StoppingMessage(), CancellationToken.None);
    }

    private async Task RunCoordinatorLoopAsync()
    {
        // Local to this loop, so only the coordinator reads or changes pool state; keys are added
        // on first use by GetPoolState and removed during maintenance.
        var stateByKey = new Dictionary<TKey, PoolState>();
        var isStopping = false;

        // Monotonically increasing version number to distinguish between entries created before and after an invalidation.
        var currentVersion = 0L;

        // After stopping, the loop keeps running until every creation, rental and reset has
        // reported back. Objects still in flight then reach the destroyer before its channel is
        // completed.
        while (!isStopping || (stateByKey.Values.Any(it => it.OutstandingCreations > 0 || it.OutstandingRentals > 0 || it.OutstandingResets > 0)))
        {
            // No token is passed: the loop only ends through its condition, never by cancellation.
            var incomingMessage = await _coordinatorChannel.Reader.ReadAsync();
            switch (incomingMessage)
            {
                case EntryRequestedMessage(var key, var taskCompletionSource):
                    if (isStopping)
                    {
                        // The rejected borrower sees ObjectDisposedException from awaiting its
                        // completion source.
                        taskCompletionSource.TrySetException(new ObjectDisposedException("Pool has shut down"));
                        break;
                    }
                    var poolState = GetPoolState(key);
                    // The enqueue time feeds WaitStats when the waiter is served; serving itself
                    // happens after the switch.
                    poolState.Waiters.Enqueue((taskCompletionSource, timeProvider.GetUtcNow()));

                    using (BeginPoolScope(poolState))
                        logger.LogInformation("Received request");
                    break;

                case RequestCancelledMessage(var key, var taskCompletionSource, var cancellationToken):
                    var state = GetPoolState(key);
                    // Queue has no removal by item, so the queue is copied, the matching waiter
                    // found, and the rest re-enqueued in their original order. If the waiter is
                    // already gone (served or failed), nothing changes.
                    var waiters = state.Waiters.ToList();
                    var waiterIndex = waiters.FindIndex(it => it.TaskCompletionSource == taskCompletionSource);
                    if (waiterIndex != -1)
                    {
                        // The borrower's await then throws OperationCanceledException carrying the
                        // borrower's token.
                        waiters[waiterIndex].TaskCompletionSource.TrySetCanceled(cancellationToken);
                        state.Waiters.Clear();
                        foreach (var item in waiters.Where((_, index) => index != waiterIndex))
                            state.Waiters.Enqueue(item);
                    }

                    using (BeginPoolScope(state))
                        logger.LogInformation("Cancelled request");
                    break;

                case EntryCreatedMessage(var key, var createdObject, var creationDuration):
                    var state1 = GetPoolState(key);
                    state1.OutstandingCreations--;
                    // The new object carries no version; it is stamped with the current version
                    // only when handed out, and the matching step after the switch gives it to a
                    // waiter if one is queued.
                    state1.FreeEntries.Push(new(createdObject, timeProvider.GetUtcNow()));
                    // One success clears the failure streak, so the five-failures-in-20-seconds
                    // rule counts only consecutive failures.
                    state1.CreationFailureEvents.Clear();
                    state1.CreationStats = AddTimeStat(state1.CreationStats, creationDuration);

                    using (BeginPoolScope(state1)) 
                        logger.LogInformation("Entry created: took {DurationMs:N0}ms", creationDuration.TotalMilliseconds);
                    break;

                case EntryCreationFailedMessage(var key, var exception, var duration):
                    var state2 = GetPoolState(key);
                    state2.OutstandingCreations--;
                    // Kept in time order, since each event is appended with the current time; the
                    // scheduling step trims from the front.
                    state2.CreationFailureEvents.AddLast((timeProvider.GetUtcNow(), exception));

                    using (BeginPoolScope(state2))
                        logger.LogError(exception, "Entry creation failed after {DurationMs:N0}ms", duration.TotalMilliseconds);
                    break;

                // Destruction outcomes only log; no counter tracks objects being destroyed, so
                // shutdown does not wait for them.
                case EntryDestroyedMessage(var key, var duration):
                    using (BeginPoolScope(GetPoolState(key))) 
                        logger.LogInformation("Entry destroyed: took {DurationMs:N0}ms", duration.TotalMilliseconds);
                    break;

                case EntryDestructionFailedMessage(var key, var exception, var duration):
                    var state3 = GetPoolState(key);
                    using (BeginPoolScope(state3)) 
                        logger.LogError(exception, "Entry destruction failed after {DurationMs:N0}ms", duration.TotalMilliseconds);
                    break;

                case EntryReturnedMessage(var key, var @object, var version, var success, var borrowDuration):
                    var state4 = GetPoolState(key);
                    // Decremented whatever the outcome, so the shutdown drain and the headroom
                    // rule see the rental as finished.
                    state4.OutstandingRentals--;

                    // The checks run in order: stopping, then refusal by OnReturnedAsync or a
                    // failed return, then an older version; only an object passing all three is
                    // reset for reuse.
                    using (BeginPoolScope(state4))
                    {
                        if (isStopping)
                        {
                            logger.LogInformation("Destroying entry upon return: pool is shutting down. Borrowed for {DurationMs:N0}ms", borrowDuration.TotalMilliseconds);
                            // Still accepted during stopping because the destroyer channel is
                            // completed only after the coordinator loop exits.
                            _destroyerChannel.Writer.TryWrite(new(key, @object));
                        }
                        else if (!success)
                        {
                            logger.LogInformation("Destroying entry upon return: not valid for reuse. Borrowed for {DurationMs:N0}ms", borrowDuration.TotalMilliseconds);
                            _destroyerChannel.Writer.TryWrite(new(key, @object));
                        }
                        else if (version != currentVersion)
                        {
                            logger.LogInformation("Destroying entry upon return: invalidated version is {EntryVersion}. Borrowed for {DurationMs:N0}ms", version, borrowDuration.TotalMilliseconds);
                            _destroyerChannel.Writer.TryWrite(new(key, @object));
                        }
                        else
                        {
                            logger.LogInformation("Rental returned after {DurationMs:N0}ms. Resetting for reuse.", borrowDuration.TotalMilliseconds);
                            // Counted so the stopping drain waits for this reset to report back
                            // before completing the resetter channel.
                            state4.OutstandingResets++;
                            _resetterChannel.Writer.TryWrite(new(key, @object, version));
                        }
                    }
                    break;

                case EntryBorrowFailedMessage(var key, var @object, var exception, var duration):
                    var state5 = GetPoolState(key);
                    // The rental had been counted when the object was handed out; the borrower has
                    // already given up this object and is retrying.
                    state5.OutstandingRentals--;

                    using (BeginPoolScope(state5))
                        logger.LogError(exception, "Destroying entry after borrow failure. Borrow attempt took {DurationMs:N0}ms", duration.TotalMilliseconds);

                    _destroyerChannel.Writer.TryWrite(new(key, @object));
                    break;

                case EntryResetForReuseMessage(var key, var @object, var version, var duration):
                    var state6 = GetPoolState(key);
                    state6.OutstandingResets--;
                    using (BeginPoolScope(state6))
                    {
                        // Checked again because Invalidate may have run while the reset was in
                        // progress.
                        if (version != currentVersion)
                        {
                            logger.LogInformation("Destroying entry after reset: invalidated version is {EntryVersion}. Reset took {DurationMs:N0}ms", version, duration.TotalMilliseconds);
                            _destroyerChannel.Writer.TryWrite(new(key, @object));
                        }
                        else
                        {
                            logger.LogInformation("Entry reset: took {DurationMs:N0}ms. Returning reset entry to pool", duration.TotalMilliseconds);
                            // Freed time is now, so a reset object counts as fresh for stale-entry
                            // pruning. If stopping began meanwhile, it stays here and is destroyed
                            // when the loop ends.
                            state6.FreeEntries.Push(new(@object, timeProvider.GetUtcNow()));
                        }
                    }

                    break;

                case EntryResetForReuseFailedMessage(var key, var @object, var exception, var duration):
                    var state7 = GetPoolState(key);
                    state7.OutstandingResets--;
                    using (BeginPoolScope(state7))
                        logger.LogError(exception, "Destroying entry after reset: reset failed after {DurationMs:N0}ms", duration.TotalMilliseconds);

                    _destroyerChannel.Writer.TryWrite(new(key, @object));
                    break;

                case StoppingMessage:
                    isStopping = true;
                    logger.LogInformation("Shutting down pool");
                    // Waiters are failed and taken off their queues, so an entry created after
                    // this point goes to the free stack and is destroyed, not handed to a dead
                    // waiter that would never return it.
                    foreach (var stoppingState in stateByKey.Values)
                    {
                        while (stoppingState.Waiters.TryDequeue(out var waiter))
                            waiter.TaskCompletionSource.TrySetException(new ObjectDisposedException("Pool has shut down"));
                    }
                    break;

                case InvalidateMessage:
                    // Raised before the sweep, so objects currently rented or resetting carry an
                    // older version and are destroyed when they report back.
                    currentVersion++;

                    logger.LogInformation("Invalidating all free entries: {CurrentVersion}", currentVersion);
                    foreach (var (key, state8) in stateByKey)
                    {
                        // Emptying the free stacks keeps the invariant that a free object is
                        // always of the current version, since free objects carry no version of
                        // their own.
                        while (state8.FreeEntries.Count > 0)
                        {
                            var freeEntry = state8.FreeEntries.Pop();

                            using (BeginPoolScope(state8))
                                logger.LogInformation("Destroying free entry: invalidated");
                            
                            _destroyerChannel.Writer.TryWrite(new(key, freeEntry.Object));
                        }
                    }
                    break;

                case MaintenanceMessage:
                    int initialPoolCount = stateByKey.Count;
                    int maintenanceInitialWaiters = stateByKey.Sum(kvp => kvp.Value.Waiters.Count);
                    var initialTotalFreeEntries = stateByKey.Sum(kvp => kvp.Value.FreeEntries.Count);
                    int totalOutstandingRentals = stateByKey.Sum(kvp => kvp.Value.OutstandingRentals);
                    int totalOutstandingCreations = stateByKey.Sum(kvp => kvp.Value.OutstandingCreations);
                    int totalCreations = stateByKey.Sum(kvp => kvp.Value.CreationStats.TotalCount);
                    int totalWaits = stateByKey.Sum(kvp => kvp.Value.WaitStats.TotalCount);
                    // Averages are guarded against zero counts; for example 3 creations totalling
                    // 900ms give 300ms.
                    TimeSpan avgCreationTime = totalCreations > 0 ? TimeSpan.FromMilliseconds(stateByKey.Sum(kvp => kvp.Value.CreationStats.TotalDuration.TotalMilliseconds) / totalCreations) : TimeSpan.Zero;
                    TimeSpan avgWaitTime = totalWaits > 0 ? TimeSpan.FromMilliseconds(stateByKey.Sum(kvp => kvp.Value.WaitStats.TotalDuration.TotalMilliseconds) / totalWaits) : TimeSpan.Zero;
                    logger.LogInformation("Running pool maintenance - Total Stats: Pools={TotalPools}, Waiters={TotalWaiters}, FreeEntries={TotalFreeEntries}, OutstandingRentals={TotalOutstandingRentals}, OutstandingCreations={TotalOutstandingCreations}, TotalCreations={TotalCreations}, TotalWaits={TotalWaits}, AvgCreationTime={AvgCreationTime:N0}ms, AvgWaitTime={AvgWaitTime:N0}ms",
                        initialPoolCount, maintenanceInitialWaiters, initialTotalFreeEntries, totalOutstandingRentals, totalOutstandingCreations, totalCreations, totalWaits, avgCreationTime.TotalMilliseconds, avgWaitTime.TotalMilliseconds);

                    foreach (var (poolKey, state9) in stateByKey)
                    {
                        int initialFreeEntries = state9.FreeEntries.Count;
                        using (BeginPoolScope(state9))
                        {
                            var creationStats = state9.CreationStats;
                            var waitStats = state9.WaitStats;
                            double avgCreationTimeMs = creationStats.TotalCount > 0 ? creationStats.TotalDuration.TotalMilliseconds / creationStats.TotalCount : 0;
                            double avgWaitTimeMs = waitStats.TotalCount > 0 ? waitStats.TotalDuration.TotalMilliseconds / waitStats.TotalCount : 0;
                            logger.LogDebug("Pool maintenance starting - FreeEntries={FreeEntries}, Waiters={Waiters}, OutstandingRentals={OutstandingRentals}, CreationStats=[Count={CreationCount}, Avg={AvgCreationMs:N0}ms, Last={LastCreationMs:N0}ms], WaitStats=[Count={WaitCount}, Avg={AvgWaitMs:N0}ms, Last={LastWaitMs:N0}ms]",
                                initialFreeEntries, state9.Waiters.Count, state9.OutstandingRentals,
                                creationStats.TotalCount, avgCreationTimeMs, creationStats.LastDuration.TotalMilliseconds,
                                waitStats.TotalCount, avgWaitTimeMs, waitStats.LastDuration.TotalMilliseconds);
                        }

                        // Free stacks pop newest first, and entries.Count counts only objects kept
                        // so far. An entry is kept if it is among the first 2 kept and was freed
                        // within 10 minutes, among the first 10 within 4 minutes, or freed within
                        // 30 seconds. For entries freed 5s, 2m, 6m and 8m ago, the first two are
                        // kept and the last two are stale.
                        var entries = new Stack<FreeEntry>();
                        while (state9.FreeEntries.TryPop(out var freeEntry))
                        {
                            if (entries.Count < 2 && freeEntry.TimeFreed > timeProvider.GetUtcNow() - TimeSpan.FromMinutes(10)
                            || entries.Count < 10 && freeEntry.TimeFreed > timeProvider.GetUtcNow() - TimeSpan.FromMinutes(4)
                            || entries.Count < int.MaxValue && freeEntry.TimeFreed > timeProvider.GetUtcNow() - TimeSpan.FromSeconds(30))
                            {
                                entries.Push(freeEntry);
                            }
                            else if (optionsMonitor?.CurrentValue.RecycleStaleEntries is true)
                            {
                                using (BeginPoolScope(state9)) 
                                    logger.LogInformation("Destroying stale entry: last used at {TimeFreed}", freeEntry.TimeFreed);
                                
                                _destroyerChannel.Writer.TryWrite(new(poolKey, freeEntry.Object));
                            }
                            else
                            {
                                entries.Push(freeEntry);
                                using (BeginPoolScope(state9))
                                    logger.LogInformation("Keeping stale entry since stale entry recycling is disabled: last used at {TimeFreed}", freeEntry.TimeFreed);
                            }
                        }
                        // Popping the temporary stack back restores the original order, with the
                        // most recently freed object on top again.
                        while (entries.TryPop(out var freeEntry))
                            state9.FreeEntries.Push(freeEntry);

                        using (BeginPoolScope(state9))
                            logger.LogDebug("Pool maintenance completed - InitialFreeEntries={InitialFreeEntries}, FinalFreeEntries={FinalFreeEntries}", initialFreeEntries, state9.FreeEntries.Count);
                    }

                    // A key is forgotten only when it holds nothing and nothing is in flight for
                    // it; its statistics are lost and a later request starts it afresh. The keys
                    // are listed first so the dictionary is not modified while the query
                    // enumerates it.
                    foreach (var key in stateByKey.Where(it => it.Value is {OutstandingRentals: 0, OutstandingCreations: 0, OutstandingResets: 0} && it.Value.Waiters.Count == 0 && it.Value.FreeEntries.Count == 0).Select(it => it.Key).ToList())
                    {
                        stateByKey.Remove(key);
                    }

                    logger.LogInformation("Pool maintenance completed - Summary: InitialFreeEntries={InitialFreeEntries}, FinalFreeEntries={FinalFreeEntries}", initialTotalFreeEntries, stateByKey.Sum(kvp => kvp.Value.FreeEntries.Count));
                    break;

                default:
                    // An unknown message type faults the coordinator loop and with it
                    // ExecuteAsync.
                    throw new InvalidOperationException();
            }
            // Runs after every message: first waiters are served from free objects, then object
            // creation is scheduled.
            if (stateByKey.Count > 0)
            {
                foreach (var (_, state9) in stateByKey)
                {
                    while(state9.Waiters.Count > 0 && state9.FreeEntries.Count > 0)
                    {
                        // Free objects leave LIFO and waiters FIFO, so the most recently freed
                        // object goes to the longest-waiting borrower, and older free objects sink
                        // toward staleness.
                        var entry = state9.FreeEntries.Pop();
                        var waiter = state9.Waiters.Dequeue();
                        var waitDuration = timeProvider.GetUtcNow() - waiter.TaskEnqueuedAt;
                        state9.WaitStats = AddTimeStat(state9.WaitStats, waitDuration);
                        state9.OutstandingRentals++;

                        using(BeginPoolScope(state9))
                            logger.LogInformation("Fulfilling request: took {DurationMs:N0}ms", waitDuration.TotalMilliseconds);
                        // Stamps the rental with the version at handout; the counts are a snapshot
                        // the borrower adds to its telemetry tags.
                        waiter.TaskCompletionSource.TrySetResult(new(entry.Object, currentVersion, state9.OutstandingRentals, state9.Waiters.Count, state9.FreeEntries.Count));
                    }
                }

                var creationRateWindow = TimeSpan.FromSeconds(1);
                var creationFailureWindow = TimeSpan.FromSeconds(20);
                var queuedState = new Queue<KeyValuePair<TKey, PoolState>>(EnumerableExtensions.Shuffle(stateByKey));
                // At most 5 creations are outstanding across all keys, recounted on every pass.
                // CreateNewEntry puts the key back in the queue, so one key can get several
                // creations: with 3 waiters and none creating, it gets three, and the fourth visit
                // stops at 3 > 3.
                while (queuedState.TryDequeue(out var pair) && stateByKey.Sum(it => it.Value.OutstandingCreations) < 5)
                {
                    var (key, state10) = pair;

                    void CreateNewEntry()
                    {
                        state10.OutstandingCreations++;
                        state10.CreationScheduledTimes.Enqueue(timeProvider.GetUtcNow());
                        _creatorChannel.Writer.TryWrite(new(key));
                        queuedState.Enqueue(pair);
                    }

                    // Failures older than 20 seconds stop counting toward the five-failure limit.
                    while(state10.CreationFailureEvents.First is { Value: var failure } && failure.Time < timeProvider.GetUtcNow() - creationFailureWindow)
                        state10.CreationFailureEvents.RemoveFirst();

                    // Scheduled times older than 1 second are dropped, so at most 10 creations per
                    // key are scheduled in any one-second window.
                    while(state10.CreationScheduledTimes.TryPeek(out var scheduledTime) && scheduledTime < timeProvider.GetUtcNow() - creationRateWindow)
                        state10.CreationScheduledTimes.Dequeue();

                    // Keys with no waiters and no rentals get no new objects; this also ends the
                    // key's turn without requeueing it.
                    if (state10.Waiters.Count == 0 && state10.OutstandingRentals == 0) continue;

                    // With 5 or more recent failures, no new creation is scheduled. Waiters fail
                    // only once nothing is still being created, and they get the latest exception.
                    // Because the failures stay until they age out, new borrowers for that key
                    // then fail almost at once for up to 20 seconds.
                    if (state10.CreationFailureEvents.Count >= 5)
                    {
                        if (state10 is { OutstandingCreations: 0, Waiters.Count: > 0, CreationFailureEvents.Last.Value.Exception: { } exception })
                        {
                            using (BeginPoolScope(state10))
                                logger.LogError(exception, "Too many successive failures ({Count}) in the last {Period:N0}ms - reporting failure to waiters", state10.CreationFailureEvents.Count, creationFailureWindow.TotalMilliseconds);

                            while (state10.Waiters.TryDequeue(out var waiter))
                                waiter.TaskCompletionSource.TrySetException(exception);
                        }
                    }
                    else if (state10.CreationScheduledTimes.Count < 10 && state10.Waiters.Count > state10.OutstandingCreations)
                    {
                        CreateNewEntry();
                        using(BeginPoolScope(state10))
                            logger.LogInformation("Creating new entry to fulfill demand");
                    }
                    else if (state10.CreationScheduledTimes.Count < 10 && state10.OutstandingRentals > 0 && state10.OutstandingCreations == 0 && state10.FreeEntries?.Count < 1)
                    {
                        CreateNewEntry();
                        using(BeginPoolScope(state10))
                            logger.LogInformation("Creating new entry to maintain headroom");
                    }
                }
            }
        }

        // Reached only after stopping, with no creation, rental or reset outstanding for any key.
        logger.LogInformation("Shutting down");
        foreach (var (key, state10) in stateByKey)
        {
            foreach (var (taskCompletionSource, _) in state10.Waiters)
            {
                taskCompletionSource.TrySetCanceled();
            }
            // This also covers objects that were created or reset after stopping began, which went
            // to the free stacks because waiters had already been failed.
            while(state10.FreeEntries.Count > 0)
            {
                var freeEntry = state10.FreeEntries.Pop();
                using (BeginPoolScope(state10))
                    logger.LogInformation("Destroying free entry: pool is shutting down");
                _destroyerChannel.Writer.TryWrite(new(key, freeEntry.Object));
            }
        }

        // Completing the writers lets each worker's ReadAllAsync finish after draining what is
        // queued, so the destroy requests written above are still carried out. No creation can be
        // queued here, because the loop only exits with none outstanding.
        _resetterChannel.Writer.Complete(null);
        _destroyerChannel.Writer.Complete(null);
        _creatorChannel.Writer.Complete(null);

        // Creates state on demand, so any message can recreate a key that maintenance had removed;
        // it is removed again at the next pass if it stays empty.
        PoolState GetPoolState(TKey key)
        {
            if (stateByKey.TryGetValue(key, out var poolState))
                return poolState;

            return stateByKey[key] = new PoolState(key);
        }

        // The scope captures the counters when it begins, so where it is opened decides whether a
        // log line shows counts before or after the change.
        IDisposable BeginPoolScope(PoolState state)
        {
            return logger.BeginScope("`{Key}` | {Waiters} Waiters | {OutstandingRentals} OutstandingRentals | {FreeEntries} FreeEntries | {CurrentVersion} CurrentVersion", state.Key, state.Waiters.Count, state.OutstandingRentals, state.FreeEntries.Count, currentVersion);
        }
    }

    private async Task RunCreatorLoopAsync()
    {
        // Creations run one after another, so OutstandingCreations also counts creations still
        // waiting in this channel.
        await foreach (var message in _creatorChannel.Reader.ReadAllAsync())
        {
            var creationStartTime = timeProvider.GetUtcNow();
            try
            {
                // Any exception, including one from the 60-second limit applied through
                // WaitHelper, is reported as a creation failure rather than ending the loop.
                var entry = await WaitHelper.RunWithStrictTimeoutAsync(token => CreateObjectAsync(message.Key, token), TimeSpan.FromSeconds(60));
                _coordinatorChannel.Writer.TryWrite(new EntryCreatedMessage(message.Key, entry, timeProvider.GetUtcNow() - creationStartTime));
            }
            catch (Exception e)
            {
                _coordinatorChannel.Writer.TryWrite(new EntryCreationFailedMessage(message.Key, e, timeProvider.GetUtcNow() - creationStartTime));
            }
        }
    }

    private async Task RunResetterLoopAsync()
    {
        await foreach (var message in _resetterChannel.Reader.ReadAllAsync())
        {
            var resetStartTime = timeProvider.GetUtcNow();
            // The version is passed through unchanged so the coordinator can compare it with the
            // current one after the reset.
            var (key, @object, version) = message;
            try
            {
                await WaitHelper.RunWithStrictTimeoutAsync(token => ResetObjectForReuseAsync(@object, token), TimeSpan.FromSeconds(60));
                _coordinatorChannel.Writer.TryWrite(new EntryResetForReuseMessage(key, @object, version, timeProvider.GetUtcNow() - resetStartTime));
            }
            catch (Exception e)
            {
                _coordinatorChannel.Writer.TryWrite(new EntryResetForReuseFailedMessage(key, @object, e, timeProvider.GetUtcNow() - resetStartTime));
            }
        }
    }

    private async Task RunDestroyerLoopAsync()
    {
        await foreach (var message in _destroyerChannel.Reader.ReadAllAsync())
        {
            var (key, @object) = message;
            var startTime = timeProvider.GetUtcNow();
            try
            {
                // Success or failure, the object has already left the pool; the outcome is only
                // reported for logging.
                await WaitHelper.RunWithStrictTimeoutAsync(token => DestroyObjectAsync(@object, token), TimeSpan.FromSeconds(60));
                _coordinatorChannel.Writer.TryWrite(new EntryDestroyedMessage(key, timeProvider.GetUtcNow() - startTime));
            }
            catch (Exception e)
            {
                _coordinatorChannel.Writer.TryWrite(new EntryDestructionFailedMessage(key, e, timeProvider.GetUtcNow() - startTime));
            }
        }
    }

    /// <summary>
    /// Keeps a running total, a count and the latest value; e.g. {1000ms, 4, 200ms} plus 300ms
    /// gives {1300ms, 5, 300ms}.
    /// </summary>
    private static TimeStats AddTimeStat(TimeStats stats, TimeSpan duration) => new(stats.TotalDuration + duration, stats.TotalCount + 1, duration);

    public virtual async Task<IObjectPoolRental<TObject, TRequest>> BorrowAsync(TRequest request, CancellationToken token)
    {
        using var activity = Activity.Current?.StartEvent("object_pool.borrow");
        var key = DeriveKey(request);
        Activity.Current?.AddTag("object_pool.key", key);
        // Repeats only when OnBorrowingAsync throws; each attempt posts a fresh request and waits
        // in the queue again.
        while (true)
        {
            token.ThrowIfCancellationRequested();
            // Asynchronous continuations keep the borrower's code from running inline on the
            // coordinator loop when it completes this source.
            var taskCompletionSource = new TaskCompletionSource<BorrowResult>(TaskCreationOptions.RunContinuationsAsynchronously);
            await _coordinatorChannel.Writer.WriteAsync(new EntryRequestedMessage(key, taskCompletionSource), token);

            // If the token is already cancelled, Register runs the callback at once. The
            // registration lasts through OnBorrowingAsync too; a cancellation after handout finds
            // no waiter and is only logged by the coordinator.
            await using var _ = token.Register(() => _coordinatorChannel.Writer.TryWrite(new RequestCancelledMessage(key, taskCompletionSource, token)));

            // Awaited without the token: cancellation arrives through the coordinator cancelling
            // this source, which keeps the waiter queue and the borrower in step.
            var result = await taskCompletionSource.Task;
            var borrowedAt = timeProvider.GetUtcNow();
            try
            {
                // If the token is cancelled here, the exception is caught, the object is reported
                // and destroyed, and the next pass of the loop throws from
                // ThrowIfCancellationRequested.
                var state = await OnBorrowingAsync(request, result.Object, token);

                Activity.Current?.AddTag("object_pool.outstanding_rentals", result.OutstandingRentals);
                Activity.Current?.AddTag("object_pool.waiters", result.Waiters);
                Activity.Current?.AddTag("object_pool.free_entries", result.FreeEntries);

                // Captures everything the coordinator needs on return, including the version
                // stamped at handout so an invalidation during the rental is detected.
                Func<ValueTask> returner = () => ReturnAsync(key, result.Object, state, result.Version, borrowedAt);
                return new Rental(request, result.Object, returner);
            }
            catch (Exception e)
            {
                logger.LogError(e, "Error borrowing entry for key {Key} (reporting bad entry and retrying)", key);
                _coordinatorChannel.Writer.TryWrite(new EntryBorrowFailedMessage(key, result.Object, e, timeProvider.GetUtcNow() - borrowedAt));
            }
        }
    }

    private async ValueTask ReturnAsync(TKey key, TObject @object, TRentalState state, long version, DateTimeOffset borrowedAt)
    {
        try
        {
            // A false result marks the object unfit for reuse so the coordinator destroys it
            // instead of resetting it.
            var success = await WaitHelper.RunWithStrictTimeoutAsync(token => OnReturnedAsync(@object, state, token), TimeSpan.FromSeconds(60));
            await _coordinatorChannel.Writer.WriteAsync(new EntryReturnedMessage(key, @object, version, success, timeProvider.GetUtcNow() - borrowedAt));
        }
        catch (Exception e)
        {
            // A throwing or timed-out OnReturnedAsync is treated as unfit, and the return is still
            // reported so the rental count is decremented.
            await _coordinatorChannel.Writer.WriteAsync(new EntryReturnedMessage(key, @object, version, false, timeProvider.GetUtcNow() - borrowedAt));
            logger.LogError(e, "Error returning entry (ignoring)");
        }
    }

    /// <summary>
    /// Default keeps every returned object eligible for reset and reuse.
    /// </summary>
    protected virtual Task<bool> OnReturnedAsync(TObject @object, TRentalState state, CancellationToken token) => Task.FromResult(true);
    /// <summary>
    /// Default does no reset work and completes at once.
    /// </summary>
    protected virtual Task ResetObjectForReuseAsync(TObject @object, CancellationToken token) => Task.FromResult(true);

    /// <summary>
    /// Marks the messages the coordinator accepts; the worker-channel messages below do not carry
    /// it and are read only by their own loops.
    /// </summary>
    private interface ICoordinatorMessage;

    private readonly record struct EntryCreatorMessage(TKey Key);
    private readonly record struct EntryDestroyerMessage(TKey Key, TObject Object);
    private readonly record struct EntryResetterMessage(TKey Key, TObject Object, long Version);
    private readonly record struct EntryRequestedMessage(TKey Key, TaskCompletionSource<BorrowResult> TaskCompletionSource) : ICoordinatorMessage;
    private readonly record struct EntryCreatedMessage(TKey Key, TObject Object, TimeSpan CreationDuration) : ICoordinatorMessage;
    private readonly record struct EntryCreationFailedMessage(TKey Key, Exception Exception, TimeSpan Duration) : ICoordinatorMessage;
    private readonly record struct EntryDestroyedMessage(TKey Key, TimeSpan DestructionDuration) : ICoordinatorMessage;
    private readonly record struct EntryDestructionFailedMessage(TKey Key, Exception Exception, TimeSpan Duration) : ICoordinatorMessage;
    private readonly record struct EntryReturnedMessage(TKey Key, TObject Object, long Version, bool IsValidForReuse, TimeSpan BorrowDuration) : ICoordinatorMessage;
    private readonly record struct EntryResetForReuseMessage(TKey Key, TObject Object, long Version, TimeSpan ResetDuration) : ICoordinatorMessage;
    private readonly record struct EntryResetForReuseFailedMessage(TKey Key, TObject Object, Exception Exception, TimeSpan Duration) : ICoordinatorMessage;
    private readonly record struct EntryBorrowFailedMessage(TKey Key, TObject Object, Exception Exception, TimeSpan Duration) : ICoordinatorMessage;
    private readonly record struct RequestCancelledMessage(TKey Key, TaskCompletionSource<BorrowResult> TaskCompletionSource, CancellationToken CancellationToken) : ICoordinatorMessage;
    private readonly record struct StoppingMessage : ICoordinatorMessage;
    private readonly record struct MaintenanceMessage : ICoordinatorMessage;
    private readonly record struct InvalidateMessage : ICoordinatorMessage;

    /// <summary>
    /// TimeFreed is when the object last entered the free stack and drives stale-entry pruning.
    /// </summary>
    private readonly record struct FreeEntry(TObject Object, DateTimeOffset TimeFreed);

    private readonly record struct TimeStats(TimeSpan TotalDuration, int TotalCount, TimeSpan LastDuration);

    /// <summary>
    /// Per-key state owned by the coordinator loop; every counter is raised and lowered only by
    /// messages read there.
    /// </summary>
    private class PoolState(TKey key)
    {
        public TKey Key { get; } = key;
        public TimeStats CreationStats { get; set; } = new(TimeSpan.Zero, 0, TimeSpan.Zero);
        public TimeStats WaitStats { get; set; } = new(TimeSpan.Zero, 0, TimeSpan.Zero);
        /// <summary>
        /// FIFO, so borrowers of a key are served in arrival order.
        /// </summary>
        public Queue<(TaskCompletionSource<BorrowResult> TaskCompletionSource, DateTimeOffset TaskEnqueuedAt)> Waiters { get; } = new();
        /// <summary>
        /// LIFO, so the most recently freed object is reused first and idle ones collect at the
        /// bottom where maintenance can prune them.
        /// </summary>
        public Stack<FreeEntry> FreeEntries { get; } = new();
        public int OutstandingRentals { get; set; } = 0;
        public int OutstandingCreations { get; set; } = 0;
        public int OutstandingResets { get; set; } = 0;
        /// <summary>
        /// Times creations were scheduled within the last second, capped at 10 for rate limiting.
        /// </summary>
        public Queue<DateTimeOffset> CreationScheduledTimes { get; } = new();
        /// <summary>
        /// Creation failures within the last 20 seconds in time order; cleared on any successful
        /// creation.
        /// </summary>
        public LinkedList<(DateTimeOffset Time, Exception Exception)> CreationFailureEvents { get; } = new();
    }

    private class Rental(TRequest request, TObject @object, Func<ValueTask> returner) : IObjectPoolRental<TObject, TRequest>
    {
        private bool _disposed;

        public TRequest Request { get; } = request;
        public TObject Object => !_disposed ? @object : throw new ObjectDisposedException(nameof(Rental));

        public async ValueTask DisposeAsync()
        {
            // The exchange lets only the first dispose return the object; later calls throw
            // ObjectDisposedException, so an object is never returned twice.
            ObjectDisposedException.ThrowIf(Interlocked.Exchange(ref _disposed, true), typeof(Rental));
            await returner();
        }
    }

    /// <summary>
    /// Besides the object and version, carries counts captured at handout for the borrower's
    /// telemetry tags.
    /// </summary>
    private readonly record struct BorrowResult(TObject Object, long Version, int OutstandingRentals, int Waiters, int FreeEntries);
}
