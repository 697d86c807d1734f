namespace Daldatra.Agent.Ephemeral.Services.MemoryBackedCircularBuffer;

/// <summary>
/// An item read from the buffer together with the index it was stored under.
/// </summary>
public record BufferedItem<T>(uint Index, T Item);
