/*
 * Groups optional developer settings: a device id, a hub endpoint URI, and two flags that default
 * to false.
 */
namespace Daldatra.Agent.Configuration.Options;

public class DeveloperOptions
{
    public const string SectionKey = "Developer";

    public string? AgentDeviceId { get; init; }
    public Uri? AgentSignalrHubEndpoint { get; init; }
    public bool UseMockDeviceRegistrar { get; init; } = false;
    public bool DisableAgentUpdates { get; init; } = false;
}
