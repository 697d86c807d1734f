/*
 * Shared constants for local development and agent settings: the backend address, the agent hub
 * endpoint built from it, the development device and installer IDs, and fixed names and limits.
 */
namespace Daldatra.Shared.Primitives;

public static class AppConstants
{
    public static Uri DevBackendUrl { get; } = new("http://localhost:5000");
    public static Uri DevAgentSignalrHubEndpoint { get; } = new(DevBackendUrl, "/hubs/v1/agent-hub");

    public static Guid DevAgentDeviceId { get; } = Guid.Parse("5ceab5cb-3bb2-4076-a841-679e18c37fdf");
    public static Guid DevAgentInstallerId { get; } = Guid.Parse("0fc07714-fd18-4377-b903-d109e5124d4d");

    public static string TestEnvironmentName { get; } = "Test";

    public const int AgentSignalrMaxMessageSize = 32768; // 32 KB, default is 32,768. 1024 bytes = 1 KB.
    public const string AgentEnvironmentOptionsPrefix = "DALDATRA_AGENT_";
    public static readonly string ManagerRoleClaim = "access_as_application";
}
