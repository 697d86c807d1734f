namespace Daldatra.Shared.Abstractions.Device.Processes;

/// <summary>
/// Hash is the SHA-256 of the contents as uppercase hex pairs joined by hyphens (BitConverter format).
/// </summary>
public record PowershellScript(string Name, string Contents, string Hash);
