using MessagePack;

namespace Daldatra.Shared.Abstractions.Device.Processes;

/// <summary>
/// One item of a script's output stream; Index counts up from 0 within one script. The union keys
/// let MessagePack carry the concrete item through the interface.
/// </summary>
[Union(0, typeof(PowershellHostOutputContent))]
[Union(1, typeof(PowershellHostOutputEnd))]
public interface IPowershellHostOutput
{
    uint Index { get; }
}

[MessagePackObject(true)]
public record PowershellHostOutputContent(uint Index, string Payload) : IPowershellHostOutput;

/// <summary>
/// Closes a script's output; Index is the number of content items sent before it.
/// </summary>
[MessagePackObject(true)]
public record PowershellHostOutputEnd(uint Index) : IPowershellHostOutput;
