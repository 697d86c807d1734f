/*
 * Works from a SHA-256 binary hash to ask whether an update should be installed, or to record it
 * as failed.
 */
namespace Daldatra.Agent.Persistent.Services;

public interface IFailedUpdatesManager
{
    Task<bool> ShouldInstallUpdate(string sha256BinaryHash, CancellationToken cancellationToken);
    Task MarkUpdateAsFailed(string sha256BinaryHash, CancellationToken cancellationToken);
}
