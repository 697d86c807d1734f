/*
 * Holds a required log path string together with a constant section key.
 */
namespace Daldatra.Agent.Configuration.Options;

public class LoggingOptions
{
    public const string SectionKey = "LoggingOptions";

    public required string LogPath { get; init; }
}
