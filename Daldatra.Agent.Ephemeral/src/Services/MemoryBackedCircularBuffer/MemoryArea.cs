using System.Buffers;

namespace Daldatra.Agent.Ephemeral.Services.MemoryBackedCircularBuffer;

internal record MemoryArea(int Offset, int Length)
{
    public int EndOffset => Offset + Length;
}

internal record ItemMemoryInfo(MemoryArea FirstPage, MemoryArea? SecondPage = null)
{
    /// <summary>
    /// A wrapped item's size is both pages summed: 6 + 4 gives 10; unwrapped items count only
    /// FirstPage.
    /// </summary>
    public int TotalSize => FirstPage.Length + (SecondPage?.Length ?? 0);
}
