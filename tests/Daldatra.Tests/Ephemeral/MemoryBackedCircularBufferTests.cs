using Daldatra.Agent.Ephemeral.Services.MemoryBackedCircularBuffer;
using Daldatra.Agent.Ephemeral.Services.PowerShellExecutionHost;
using MemoryPack;

namespace Daldatra.Tests.Ephemeral;

public class MemoryBackedCircularBufferTests
{
    [Fact]
    public void Items_wrap_around_the_end_and_the_oldest_are_evicted()
    {
        // Room for two and a half items, so every few pushes one is split across the end.
        var itemSize = MemoryPackSerializer.Serialize(new ScriptOutputItem(0, false, "item 0")).Length;
        var buffer = new MemoryBackedCircularBuffer<ScriptOutputItem>((uint)(itemSize * 5 / 2));

        for (uint index = 0; index < 9; index++)
        {
            Assert.Equal(index, buffer.PushBack(new ScriptOutputItem(index, false, $"item {index}")));

            // Two items fit, so from the third push on the tail sits one behind the newest index.
            Assert.Equal(Math.Max(0, (int)index - 1), (int)buffer.TailIndex);
            // The held payloads, oldest first, must be exactly the run from the tail to the
            // newest.
            Assert.Equal([.. Enumerable.Range((int)buffer.TailIndex, (int)(index + 1 - buffer.TailIndex)).Select(i => $"item {i}")], buffer.Select(item => item.Payload));
        }
    }
}
