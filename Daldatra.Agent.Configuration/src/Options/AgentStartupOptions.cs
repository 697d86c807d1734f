/*
 * Carries a single startup mode value plus a constant section key.
 */
namespace Daldatra.Agent.Configuration.Options;

public class AgentStartupOptions
{
    public const string SectionKey = "AgentStartup";

    public StartupMode StartupMode { get; init; }
}
