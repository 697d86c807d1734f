/*
 * Holds the required settings for an ephemeral agent run and derives an instance id from the last
 * folder of the script path.
 */
namespace Daldatra.Agent.Configuration.Options;

public class EphemeralAgentOptions
{
    public const string SectionKey = "EphemeralAgentOptions";

    public required Uri BackendAddress { get; init; }
    public required Guid SessionId { get; init; }
    public required string AgentInstanceId { get; init; }
    public required int ProviderAgentId { get; init; }
    public required string TormetixScriptPath { get; init; }
    public required Version AgentAssemblyVersion { get; init; }

    /// <summary>
    /// Name of the last segment of TormetixScriptPath, e.g. "C:\run\abc\" gives "abc".
    /// </summary>
    public string InstanceId
    {
        get
        {
            // Null, empty or whitespace paths throw instead of yielding an empty id.
            if (string.IsNullOrWhiteSpace(TormetixScriptPath))
            {
                throw new InvalidOperationException($"{nameof(TormetixScriptPath)} must be set before {nameof(InstanceId)} can be retrieved.");
            }

            // Trimming first matters: GetFileName on a path ending in a separator returns an empty
            // string.
            return Path.GetFileName(Path.TrimEndingDirectorySeparator(TormetixScriptPath));
        }
    }
}
