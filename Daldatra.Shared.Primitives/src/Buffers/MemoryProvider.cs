/*
 * Implements IMemoryProvider by creating ephemeral buffers of a requested size and by handing out
 * pooled memory streams from one RecyclableMemoryStreamManager owned by each provider instance.
 */
using Microsoft.IO;
using System.IO;

namespace Daldatra.Shared.Primitives.Buffers;

public class MemoryProvider : IMemoryProvider
{
    private readonly RecyclableMemoryStreamManager _memoryStreamManager = new();

    public IEphemeralBuffer<T> CreateEphemeralBuffer<T>(int size) => new EphemeralBuffer<T>(size);

    public MemoryStream GetRecyclableStream() => _memoryStreamManager.GetStream();
}
