namespace Daldatra.Shared.Abstractions.Device.Processes;

/// <summary>
/// One item of a script's output stream; Index counts up from 0 within one script.
/// </summary>
public interface IPowershellHostOutput
{
    uint Index { get; }
}

public record PowershellHostOutputContent(uint Index, string Payload) : IPowershellHostOutput;

/// <summary>
/// Closes a script's output; Index is the number of content items sent before it.
/// </summary>
public record PowershellHostOutputEnd(uint Index) : IPowershellHostOutput;
