namespace Daldatra.Shared.Telemetry;

/// <summary>
/// Describes where and how a distributed activity was initiated.
/// </summary>
/// <param name="Type">The <see cref="ActivityType"/> of this activity.</param>
/// <param name="Name">Activity name to associate with this activity.</param>
/// <param name="FilePath">The source file path where this activity was created.</param>
/// <param name="LineNumber">The source file line number where this activity was created.</param>
public readonly record struct ActivityInitiator(ActivityType Type, string Name, string FilePath, int LineNumber)
{
}
