using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using Daldatra.Agent.Ephemeral.Services.MemoryBackedCircularBuffer.Exceptions;
using MemoryPack;
using K4os.Compression.LZ4;

namespace Daldatra.Agent.Ephemeral.Services.MemoryBackedCircularBuffer;

/// <summary>
/// Byte ring holding serialized items under consecutive uint indices; the oldest items are evicted
/// once a new item would not fit.
/// </summary>
public class MemoryBackedCircularBuffer<T> : IEnumerable<T> where T : IMemoryPackable<T>
{
    private readonly uint _capacityInBytes;
    private readonly Memory<byte> _buffer;
    private readonly LZ4Level? _compressionLevel;

    /// <summary>
    /// Maps each live index to where its bytes sit; an item that wraps past the end of the array
    /// has a second area starting at offset 0.
    /// </summary>
    private readonly Dictionary<uint, ItemMemoryInfo> _partitions = new();
    private uint _currentFreeSize;
    /// <summary>
    /// Index the next pushed item will get, so live indices run from tail up to head minus one.
    /// </summary>
    private uint _headIndex;
    private uint _tailIndex;
    private uint _totalBytesEverWritten;

    public int ItemCount => _partitions.Count;
    public uint HeadIndex => _headIndex;
    public uint TailIndex => _tailIndex;
    public uint TotalBytesWritten => _totalBytesEverWritten;
    public uint UsedBytes => _capacityInBytes - _currentFreeSize;

    public MemoryBackedCircularBuffer(
        uint capacityInBytes,
        LZ4Level? compressionLevel = null
    )
    {
        _capacityInBytes = capacityInBytes;
        _currentFreeSize = capacityInBytes;
        _buffer = new byte[capacityInBytes];
        _compressionLevel = compressionLevel;
    }

    public bool ContainsIndex(uint index) => _partitions.ContainsKey(index);

    public T this[uint index]
    {
        get
        {
            if (_partitions.Count == 0)
            {
                throw new IndexOutOfRangeException($"Cannot access index {index}. Buffer contains no elements!");
            }

            // Index head itself is accepted here but was never stored, so the dictionary lookup
            // below throws for it.
            if (index > _headIndex || index < _tailIndex)
            {
                throw new IndexOutOfRangeException($"Cannot access index {index}. Buffer contains {_partitions.Count} elements, indexed from {_tailIndex} to {_headIndex}.");
            }
            
            var partitionInfo = _partitions[index];
            // A wrapped item's two areas are joined back in order before decompressing and
            // deserializing.
            var wholeBytes = _buffer.Slice(partitionInfo.FirstPage.Offset, partitionInfo.FirstPage.Length).ToArray();
            if (partitionInfo.SecondPage is not null)
            {
                var secondPart = _buffer.Slice(partitionInfo.SecondPage.Offset, partitionInfo.SecondPage.Length).ToArray();
                wholeBytes = wholeBytes.Concat(secondPart).ToArray();
            }
            return MemoryPackSerializer.Deserialize<T>(
                _compressionLevel is null 
                    ? wholeBytes 
                    : LZ4Pickler.Unpickle(wholeBytes)
            )!;
        }
    }


    public IEnumerator<BufferedItem<T>> GetEnumerator(
        uint? startingTailIndex,
        uint? endingHeadIndex = null
    )
    {
        var tail = startingTailIndex ?? _tailIndex;
        var head = endingHeadIndex ?? _headIndex;
        
        // Head is exclusive, so a range where start equals head yields nothing.
        for (var i = tail; i < head; i++)
        {
            yield return new BufferedItem<T>(i, this[i]);
        }
    }

    public IEnumerator<T> GetEnumerator()
    {
        var tail = _tailIndex;
        var head = _headIndex;
        
        for (var i = tail; i < head; i++)
        {
            yield return this[i];
        }
    }

    System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => GetEnumerator();

    public uint PushBack(T item)
    {
        var itemSerialized = MemoryPackSerializer.Serialize(ref item).AsSpan();
        var data = _compressionLevel is null ? itemSerialized : LZ4Pickler.Pickle(itemSerialized, _compressionLevel.Value).AsSpan();
        var dataLength = data.Length;

        // The check uses the compressed size, so an item larger than capacity once serialized can
        // still fit after compression.
        if (dataLength > _capacityInBytes)
        {
            throw new ItemTooLargeException($"Item is too large to fit in the buffer. Buffer size: {_capacityInBytes}, Item size: {itemSerialized.Length}{(_compressionLevel is null ? "" : $", Compressed size: {dataLength}")}");
        }
        
        // Evicts from the tail until enough bytes are free; this always ends because the item is
        // no bigger than the whole capacity.
        while (dataLength > _currentFreeSize)
        {
            DropOldestItem();
        }

        // With nothing stored, writing restarts at offset 0.
        if (_headIndex == 0 || _partitions.Count == 0)
        {
            data.CopyTo(_buffer.Span);
            var indexToReturn = IncrementHeadAndAdjustMetrics(dataLength);
            _partitions.Add(indexToReturn, new ItemMemoryInfo(new MemoryArea(0, dataLength)));
            return indexToReturn;
        }

        // New bytes go straight after the previous item, which keeps the ring contiguous; free
        // space is only ever counted, never located.
        var previousItem = _partitions[_headIndex - 1];
        var previousItemUnwrapped = previousItem.SecondPage is null;
        var firstArea = previousItem.FirstPage;
        var secondArea = previousItem.SecondPage;
        // Room left before the physical end of the array, measured from the end of the previous
        // item's first area.
        var availableSpace = _capacityInBytes - firstArea.EndOffset;

        if (previousItemUnwrapped && dataLength <= availableSpace)
        {
            var slice = _buffer.Slice(firstArea.EndOffset, data.Length);
            var destination = slice.Span;
            data.CopyTo(destination);
            var indexToReturn = IncrementHeadAndAdjustMetrics(dataLength);
            _partitions.Add(indexToReturn, new ItemMemoryInfo(new MemoryArea(firstArea.EndOffset, dataLength)));
            return indexToReturn;
        }
        
        // The previous item ended exactly at the array end, or it wrapped and its second area ends
        // lower down; either way the new item starts there without splitting.
        if (availableSpace == 0)
        {
            var slice = previousItemUnwrapped ? _buffer : _buffer.Slice(secondArea!.EndOffset, dataLength);
            var destination = slice.Span;
            data.CopyTo(destination);
            var indexToReturn = IncrementHeadAndAdjustMetrics(dataLength);
            _partitions.Add(indexToReturn, new ItemMemoryInfo(new MemoryArea(previousItemUnwrapped ? 0 : secondArea!.EndOffset, dataLength)));
            return indexToReturn;
        }

        // Split write: for example, 3 bytes left at the end and a 10-byte item puts 3 bytes at the
        // end and 7 bytes at offset 0.
        var toCopyToFirst = data.Slice(0, (int)availableSpace);
        var toCopyToSecond = data.Slice((int)availableSpace, dataLength - (int)availableSpace);
        
        toCopyToFirst.CopyTo(_buffer.Slice(firstArea.EndOffset, toCopyToFirst.Length).Span);
        toCopyToSecond.CopyTo(_buffer.Span);
        
        var headIndex = IncrementHeadAndAdjustMetrics(dataLength);

        _partitions.Add(
            headIndex,
            new ItemMemoryInfo(new MemoryArea(firstArea.EndOffset, toCopyToFirst.Length), new MemoryArea(0, toCopyToSecond.Length))
        );
        return headIndex;
    }

    private uint IncrementHeadAndAdjustMetrics(int itemSize)
    {
        var uItemSize = (uint)itemSize;
        _currentFreeSize -= uItemSize;
        _totalBytesEverWritten += uItemSize;
        // Post-increment returns the index assigned to the item just written.
        return _headIndex++;
    }

    private void DropOldestItem()
    {
        if (!_partitions.Remove(_tailIndex, out var itemMemoryInfo))
        {
            throw new InvalidOperationException("Failed to remove the oldest item from the buffer.");
        }
        // Returns both areas of a wrapped item to the free count.
        _currentFreeSize += (uint)itemMemoryInfo.TotalSize;
        _tailIndex++;
    }
}
