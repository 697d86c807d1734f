/*
 * Declares a provider that creates disposable typed buffers of a requested size and supplies
 * memory streams.
 */
using System.Buffers;

namespace Daldatra.Shared.Primitives.Buffers;
public interface IMemoryProvider
{
    IEphemeralBuffer<T> CreateEphemeralBuffer<T>(int size);

    MemoryStream GetRecyclableStream();
}
