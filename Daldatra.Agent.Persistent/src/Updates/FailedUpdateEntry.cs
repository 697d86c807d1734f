namespace Daldatra.Agent.Persistent.Updates;

/// <summary>
/// An update binary, by its SHA-256 hash, and when installing it last failed.
/// </summary>
public record FailedUpdateEntry(string Sha256BinaryHash, DateTimeOffset FailedAt);
