/*
 * Pairs an array rented from the shared pool with the length the caller requested. GetSizedValue
 * reads only the first Size items, and Dispose returns the array to the pool, cleared.
 */
using System;
using System.Buffers;
using System.Collections.Generic;
using System.Linq;

namespace Daldatra.Shared.Primitives.Buffers
{
    public class EphemeralBuffer<T> : IEphemeralBuffer<T>, IDisposable
    {
        public EphemeralBuffer(int size)
        {
            if (size < 0)
            {
                throw new ArgumentOutOfRangeException(nameof(size));
            }
            Size = size;
            // Rent can return an array longer than requested, so Size marks the valid part and
            // BackingArray.Length does not.
            BackingArray = ArrayPool<T>.Shared.Rent(size);
        }
        public T[] BackingArray { get; }
        public int Size { get; }

        #region IDisposable

        private bool _disposedValue;

        protected virtual void Dispose(bool disposing)
        {
            if (!_disposedValue)
            {
                if (disposing)
                {
                    // Dispose managed state (managed objects)
                    ArrayPool<T>.Shared.Return(BackingArray, clearArray: true);
                }

                _disposedValue = true;
            }
        }

        public void Dispose()
        {
            // Do not change this code. Put cleanup code in 'Dispose(bool disposing)' method
            Dispose(disposing: true);
            GC.SuppressFinalize(this);
        }

        #endregion

        public IEnumerable<T> GetSizedValue()
        {
            // Reads lazily from the array's current contents. For example, with Size 3 and a
            // rented array of length 16, it yields indices 0 to 2.
            return BackingArray.Take(Size);
        }
    }
}
