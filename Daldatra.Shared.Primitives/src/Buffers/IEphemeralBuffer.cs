/*
 * Declares a disposable buffer that exposes a backing array, a size and an enumerable of values.
 */
namespace Daldatra.Shared.Primitives.Buffers;
public interface IEphemeralBuffer<T> : IDisposable
{
    T[] BackingArray { get; }
    int Size { get; }
    IEnumerable<T> GetSizedValue();
}
