/*
 * Guards a value with a SemaphoreSlim of count one. Lock and LockAsync wait for the semaphore and
 * return a MutexGuard. The guard gives ref access to the value until it is disposed, and disposing
 * it releases the semaphore. UnsafeValue reads the value without taking the lock.
 */
namespace Daldatra.Shared.Primitives;

public class Mutex<T>(T state)
{
    private readonly SemaphoreSlim _semaphore = new(1, 1);
    private T _value = state;

    /// <summary>
    /// Each conversion creates a new mutex with its own semaphore.
    /// </summary>
    public static implicit operator Mutex<T>(T t) => new(t);

    public MutexGuard Lock(TimeSpan? timeout = null)
    {
        // The timeout is truncated to whole milliseconds: 1.5 seconds becomes 1500. A null timeout
        // waits forever.
        var waitTime = (timeout is { } t) ? (int)t.TotalMilliseconds : Timeout.Infinite;
        if (!_semaphore.Wait(waitTime))
        {
            throw new TimeoutException();
        }
        return new MutexGuard(this);
    }

    public MutexGuard Lock(CancellationToken cancellationToken)
    {
        // Waits with no time limit. Cancellation throws OperationCanceledException instead of
        // returning a guard.
        _semaphore.Wait(cancellationToken);
        return new MutexGuard(this);
    }

    public T UnsafeValue => _value;

    public async ValueTask<MutexGuard> LockAsync(CancellationToken cancellationToken = default)
    {
        await _semaphore.WaitAsync(cancellationToken).ConfigureAwait(false);
        return new MutexGuard(this);
    }

    public async ValueTask<MutexGuard> LockAsync(TimeSpan timeout, CancellationToken cancellationToken = default)
    {
        if (!await _semaphore.WaitAsync(((int)timeout.TotalMilliseconds), cancellationToken).ConfigureAwait(false))
        {
            throw new TimeoutException();
        }
        return new MutexGuard(this);
    }

    /// <summary>
    /// Dispose exactly one guard per lock. A copy has its own _disposed flag, so disposing a second
    /// copy releases the semaphore again.
    /// </summary>
    public struct MutexGuard : IDisposable
    {
        private readonly Mutex<T> _mutex;
        private bool _disposed;

        internal MutexGuard(Mutex<T> mutex)
        {
            _disposed = false;
            _mutex = mutex;
        }

        public ref T Value
        {
            get
            {
                if (_disposed)
                {
                    throw new ObjectDisposedException(nameof(MutexGuard));
                }
                // Returns a ref to the mutex's field, so assigning through Value changes the
                // stored value.
                return ref _mutex._value;
            }
        }

        public void Dispose()
        {
            if (!_disposed)
            {
                _disposed = true;
                _mutex._semaphore.Release();
            }
        }
    }
}
