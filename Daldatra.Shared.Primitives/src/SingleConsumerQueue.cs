/*
 * Unbounded channel queue for any number of producers and a single reader, which dequeues single
 * items or batches. DequeueBatchAsync first drains whatever is ready without waiting. Only when
 * nothing is ready does it await one item and then take more that are ready, up to maxItems.
 */
using System.Threading.Channels;

namespace Daldatra.Shared.Primitives;

public class SingleConsumerQueue<T> : Disposable
{
    private readonly Channel<T> _queue = Channel.CreateUnbounded<T>(new UnboundedChannelOptions
    {
        SingleReader = true
    });
    /// <summary>
    /// The batch returned is this field itself and is cleared on the next dequeue, so a caller must
    /// finish with one batch before dequeuing again.
    /// </summary>
    private readonly List<T> _processingQueue = [];

    public void Enqueue(T item)
    {
        if (_queue.Writer.TryWrite(item) == false)
        {
            throw new ChannelClosedException("Cannot enqueue item, the service is stopping or has been disposed.");
        }
    }

    public bool TryEnqueue(T item) => _queue.Writer.TryWrite(item);

    public async Task<T> DequeueAsync(CancellationToken token)
    {
        var batch = await DequeueBatchAsync(1, token);
        // With maxItems at 1, the batch holds exactly one item.
        return batch[0];
    }

    public async Task<IList<T>> DequeueBatchAsync(int maxItems, CancellationToken token)
    {
        _processingQueue.Clear();

        token.ThrowIfCancellationRequested();

        for (; ; )
        {
            if (_processingQueue.Count >= maxItems || !_queue.Reader.TryRead(out var item))
            {
                break;
            }

            _processingQueue.Add(item);
        }

        if (_processingQueue.Count == 0)
        {
            // This await throws ChannelClosedException once producers are closed and the channel
            // is empty, or OperationCanceledException when the token is cancelled.
            var item = await _queue.Reader.ReadAsync(token);
            _processingQueue.Add(item);
            while (_processingQueue.Count < maxItems)
            {
                if (!_queue.Reader.TryRead(out item))
                {
                    break;
                }

                _processingQueue.Add(item);
            }
        }

        return _processingQueue;
    }

    /// <summary>
    /// After this, Enqueue throws and TryEnqueue returns false, while items already queued can
    /// still be read.
    /// </summary>
    public void CloseForProducers() => _queue.Writer.TryComplete();

    protected override void Dispose(bool disposing)
    {
        // Producers are closed even when called from a finalizer, where disposing is false.
        CloseForProducers();
        if (disposing)
        {
            _processingQueue.Clear();
        }
        base.Dispose(disposing);
    }
}
