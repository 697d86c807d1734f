// Stand-in for the Overby.Extensions.AsyncBinaryReaderWriter package: async counterparts of
// BinaryReader and BinaryWriter over a stream, with their wire format (little-endian integers,
// strings as a 7-bit encoded byte count followed by the encoded bytes). Only the members the agent
// calls are here. Nothing is buffered: each write goes straight to the stream and each read takes
// exactly the bytes it needs, so several readers and writers can take turns on one stream.
using System.Buffers.Binary;
using System.Text;

namespace Overby.Extensions.AsyncBinaryReaderWriter;

public class AsyncBinaryReader(Stream input, Encoding encoding, bool leaveOpen) : IDisposable
{
    public async Task<byte> ReadByteAsync(CancellationToken cancellationToken = default) =>
        (await ReadExactlyAsync(1, cancellationToken))[0];

    public async Task<uint> ReadUInt32Async(CancellationToken cancellationToken = default) =>
        BinaryPrimitives.ReadUInt32LittleEndian(await ReadExactlyAsync(4, cancellationToken));

    public async Task<string> ReadStringAsync(CancellationToken cancellationToken = default)
    {
        var length = 0;
        for (var shift = 0; ; shift += 7)
        {
            if (shift > 28) throw new FormatException("Too many bytes in what should have been a 7-bit encoded string length.");
            var part = await ReadByteAsync(cancellationToken);
            length |= (part & 0x7F) << shift;
            if (part < 0x80) break;
        }
        if (length < 0) throw new FormatException($"Invalid string length {length}.");
        return encoding.GetString(await ReadExactlyAsync(length, cancellationToken));
    }

    private async Task<byte[]> ReadExactlyAsync(int count, CancellationToken cancellationToken)
    {
        var buffer = new byte[count];
        // Throws EndOfStreamException when the stream ends first, as BinaryReader does.
        await input.ReadExactlyAsync(buffer, cancellationToken);
        return buffer;
    }

    public void Dispose()
    {
        if (!leaveOpen) input.Dispose();
        GC.SuppressFinalize(this);
    }
}

public class AsyncBinaryWriter(Stream output, Encoding encoding, bool leaveOpen) : IDisposable
{
    public Task WriteAsync(byte value, CancellationToken cancellationToken = default) =>
        output.WriteAsync(new[] { value }, cancellationToken).AsTask();

    public Task WriteAsync(string value, CancellationToken cancellationToken = default)
    {
        var bytes = encoding.GetBytes(value);
        var frame = new List<byte>(bytes.Length + 5);
        var length = (uint)bytes.Length;
        for (; length >= 0x80; length >>= 7) frame.Add((byte)(length | 0x80));
        frame.Add((byte)length);
        frame.AddRange(bytes);
        return output.WriteAsync(frame.ToArray(), cancellationToken).AsTask();
    }

    public Task FlushAsync(CancellationToken cancellationToken = default) => output.FlushAsync(cancellationToken);

    public void Dispose()
    {
        if (!leaveOpen) output.Dispose();
        GC.SuppressFinalize(this);
    }
}
