/*
 * Declares one cancellable call that ensures the latest agent version.
 */
namespace Daldatra.Agent.Persistent.Services;

public interface IPersistentAgentUpdater
{
    Task EnsureLatestVersion(CancellationToken cancellationToken);
}
