using Daldatra.Shared.Extensions;
using Daldatra.Shared.Primitives.Helpers;
using Daldatra.Shared.Services.Startup;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using System.Threading.Channels;

namespace Daldatra.Shared.Services;

public class BatchItemProcessorOptions
{
    /// <summary>
    /// Sets the delay interval in milliseconds between two consecutive
    /// processing of batches.
    ///
    /// The default value is 0.
    /// </summary>
    public int FlushPeriodMilliseconds { get; set; }

    /// <summary>
    /// Gets or sets the timeout, in milliseconds, after which the export is
    /// cancelled.
    ///
    /// The default value is 0, which disables the timeout.
    /// </summary>
    public int ProcessBatchTimeoutMilliseconds { get; set; }

    /// <summary>
    /// Gets or sets the maximum size of an individual item.
    ///
    /// The default value is <see cref="long.MaxValue"/>.
    /// </summary>
    public long MaxItemSize { get; set; } = long.MaxValue;

    /// <summary>
    /// Gets the maximum size (in bytes) of an exported batch.
    /// The default value is <see cref="long.MaxValue"/>.
    /// </summary>
    public long MaxTotalSizePerBatch { get; set; } = long.MaxValue;

    /// <summary>
    /// Gets the maximum number of `items` in an exported batch.
    /// The default value is <see cref="int.MaxValue"/>.
    /// </summary>
    public int MaxItemCountPerBatch { get; set; } = int.MaxValue;

    /// <summary>
    /// Gets or sets a value indicating whether to wait for outstanding
    /// `items` to be processed when the job is shutting down.
    ///
    /// The default value is <see langword="true"/>.
    /// </summary>
    public bool WaitForOutstandingItemsOnShutdown { get; set; } = true;
}

/// <summary>
/// This class batches items and exports them periodically using a separated
/// thread.
/// </summary>
/// <typeparam name="TItem">
/// The type of item that will be processed
/// </typeparam>
/// <typeparam name="TConfiguration">
/// The type of configuration options that will be used
/// </typeparam>
public abstract class BatchItemProcessor<TItem, TConfiguration> : EarlyStartupCriticalService
    where TConfiguration : BatchItemProcessorOptions, new()
{
    private readonly ILogger<BatchItemProcessor<TItem, TConfiguration>> _logger;
    private readonly TimeProvider _timeProvider;
    private readonly IOptionsMonitor<TConfiguration>? _processorOptions;
    private readonly Channel<TItem> _itemChannel;

    /// <summary>
    /// Without an options monitor, the defaults of a new <typeparamref name="TConfiguration"/>
    /// apply.
    /// </summary>
    protected BatchItemProcessor(ILogger<BatchItemProcessor<TItem, TConfiguration>> logger, TimeProvider timeProvider, IOptionsMonitor<TConfiguration>? processorOptions = null) : base(logger)
    {
        _logger = logger;
        _timeProvider = timeProvider;
        _processorOptions = processorOptions;
        _itemChannel = Channel.CreateUnbounded<TItem>(new UnboundedChannelOptions { SingleReader = true });
    }

    /// <summary>
    /// Exports a batch of data.
    /// </summary>
    /// <param name="items">
    /// The list of items to be exported
    /// </param>
    /// <param name="cancellationToken">
    /// Optional token to cancel the operation
    /// </param>
    /// <returns>
    /// Task that will be completed when the export is finished
    /// </returns>
    protected abstract Task ProcessBatchAsync(IReadOnlyCollection<TItem> items, CancellationToken cancellationToken);

    /// <summary>
    /// Attempts to enqueue an item to be exported.
    /// </summary>
    /// <param name="item">
    /// Item to be exported
    /// </param>
    public void EnqueueItem(TItem item)
    {
        _itemChannel.Writer.TryWrite(item);
    }

    /// <summary>
    /// Returns the size (bytes) of the item. Override to take control over
    /// batch total size control.
    /// </summary>
    protected virtual long GetItemSize(TItem item)
    {
        return 0;
    }

    /// <inheritdoc/>
    protected override async Task ExecuteAsync(CancellationToken stoppingToken)
    {
        // Host shutdown completes the channel, which ends the read loop once the remaining items
        // are drained.
        await using var _ = stoppingToken.Register(() =>
        {
            _itemChannel.Writer.TryComplete();
        });
        // Used when no options monitor is supplied.
        var defaultOptions = new TConfiguration();

        var batch = new List<TItem>();
        long batchTotalSize = 0;
        DateTimeOffset? batchStartTime = null;

        async Task FlushAsync(TConfiguration opts)
        {
            if (batch.Count > 0)
            {
                // With WaitForOutstandingItemsOnShutdown the final flush is not cut short by the
                // stopping token.
                var shutdownToken = opts.WaitForOutstandingItemsOnShutdown
                    ? CancellationToken.None
                    : stoppingToken;

                // A copy, as an export cut off by the timeout may go on reading it while the batch
                // is cleared and refilled.
                var items = batch.ToArray();
                await FunctionalExtensions.TryAsync(() => opts.ProcessBatchTimeoutMilliseconds > 0
            ? WaitHelper.RunWithStrictTimeoutAsync(
                           (token) => ProcessBatchAsync(items, token),
                           TimeSpan.FromMilliseconds(opts.ProcessBatchTimeoutMilliseconds),
                           _timeProvider,
                           shutdownToken
                       )
            : ProcessBatchAsync(batch, shutdownToken), _logger);
            }

            // State is reset even when the batch was empty or processing failed, so a failed batch
            // is dropped rather than retried.
            batchTotalSize = 0;
            batchStartTime = null;
            batch.Clear();
        }

        while (true)
        {
            // Options are re-read every iteration, so limit changes apply to the next item.
            var opts = _processorOptions?.CurrentValue ?? defaultOptions;

            // 1. Wait for first item or channel close
            if (batchStartTime is null)
            {
                // With no batch open there is no deadline, so this waits indefinitely for the
                // first item.
                var canRead = await _itemChannel.Reader.WaitToReadAsync();
                if (!canRead)
                {
                    if (opts.WaitForOutstandingItemsOnShutdown)
                        await FlushAsync(opts);
                    break;
                }
            }
            else if (opts.FlushPeriodMilliseconds > 0)
            {
                // 2. Wait for either new item or flush period
                var elapsedTime = _timeProvider.GetUtcNow() - batchStartTime.Value;
                var remainingTime = TimeSpan.FromMilliseconds(opts.FlushPeriodMilliseconds) - elapsedTime;

                if (remainingTime > TimeSpan.Zero)
                {
                    // The read wait ignores the stopping token; shutdown is noticed through
                    // channel completion instead.
                    var waitTask = _itemChannel.Reader.WaitToReadAsync(CancellationToken.None).AsTask();
                    var timeoutTask = Task.Delay(remainingTime, stoppingToken);

                    var completedTask = await Task.WhenAny(waitTask, timeoutTask);

                    // Return if channel closed
                    if (completedTask == waitTask && !await waitTask)
                    {
                        if (opts.WaitForOutstandingItemsOnShutdown)
                            await FlushAsync(opts);
                        break;
                    }
                }
            }

            // 3. Process available items
            while (_itemChannel.Reader.TryRead(out var item))
            {
                var itemSize = GetItemSize(item);

                if (itemSize > opts.MaxItemSize)
                {
                    _logger.LogWarning("Dropping item of size {ItemSize} which exceeds max item size {MaxItemSize}", itemSize, opts.MaxItemSize);
                    continue;
                }

                // Flushing before adding keeps a batch within the total size, e.g. limit 100 with
                // 80 queued and a 30-byte item flushes the 80 first. A single item larger than the
                // total limit still forms its own batch.
                if (itemSize + batchTotalSize > opts.MaxTotalSizePerBatch)
                    await FlushAsync(opts);

                if (batch.Count >= opts.MaxItemCountPerBatch)
                    await FlushAsync(opts);

                batch.Add(item);
                batchTotalSize += itemSize;

                // The flush period counts from the first item of a batch, not from the last one.
                if (batch.Count == 1 && opts.FlushPeriodMilliseconds > 0)
                    batchStartTime = _timeProvider.GetUtcNow();
            }

            // 4. Check if we should flush
            var shouldFlush = batch.Count >= opts.MaxItemCountPerBatch ||
                              batchTotalSize >= opts.MaxTotalSizePerBatch ||
                              (opts.FlushPeriodMilliseconds == 0 && batch.Count > 0) ||
                              (batchStartTime.HasValue &&
                               batchStartTime.Value.AddMilliseconds(opts.FlushPeriodMilliseconds) <= _timeProvider.GetUtcNow());

            if (shouldFlush)
                await FlushAsync(opts);
        }
    }
}
