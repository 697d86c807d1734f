/*
 * Keeps a JSON file, keyed by the SHA-256 hash of an update binary, recording when each update
 * last failed, and uses it to hold back a failed binary for five hours. MarkUpdateAsFailed reads
 * the current map through GetFailureList, stamps the hash with the current time and rewrites the
 * whole file. ShouldInstallUpdate reads the same file and compares the stamp with the retry
 * interval. Both run inside the resilience pipeline registered under
 * PersistentAgentInstallerIoPolicy.Key, and both swallow errors: the check defaults to allowing
 * the install, and a failed mark is only logged.
 */
#nullable enable

using System.IO.Abstractions;
using System.Text.Json;
using Daldatra.Agent.Persistent.Resilience;
using Daldatra.Agent.Persistent.Updates;
using Daldatra.Shared.Abstractions.Device.Extensions;
using Microsoft.Extensions.Logging;
using Polly.Registry;

namespace Daldatra.Agent.Persistent.Services;

internal class FailedUpdatesManager : IFailedUpdatesManager {
    private readonly TimeProvider _timeProvider;
    private readonly ResiliencePipelineProvider<string> _resilienceProvider;
    private readonly IFileSystem _fileSystem;
    private readonly ILogger<FailedUpdatesManager> _logger;
    /// <summary>
    /// Fixed at five hours in the constructor; an entry blocks its hash while FailedAt plus this
    /// value is later than now.
    /// </summary>
    private readonly TimeSpan _retryInterval;

    public FailedUpdatesManager(TimeProvider timeProvider, ResiliencePipelineProvider<string> resilienceProvider, IFileSystem fileSystem, ILogger<FailedUpdatesManager> logger) {
        _timeProvider = timeProvider;
        _resilienceProvider = resilienceProvider;
        _fileSystem = fileSystem;
        _logger = logger;
        _retryInterval = TimeSpan.FromHours(5);
    }

    public async Task<bool> ShouldInstallUpdate(string sha256BinaryHash, CancellationToken cancellationToken) {
        try {
            return await _resilienceProvider.GetPipeline(PersistentAgentInstallerIoPolicy.Key).ExecuteAsync(async (ct) => {
                _logger.LogInformation("Checking if remote hash has already failed.");
                if (!_fileSystem.File.Exists(PathHelpers.FailedUpdatesFilePath)) {
                    _logger.LogInformation("No failed updates file found.  Continuing with update check.");
                    return true;
                }

                using var fs = _fileSystem.File.Open(PathHelpers.FailedUpdatesFilePath, FileMode.Open, FileAccess.Read, FileShare.Read);
                var failedUpdatesDictionary = await JsonSerializer.DeserializeAsync<Dictionary<string, FailedUpdateEntry>>(fs, cancellationToken: ct);
                if (failedUpdatesDictionary is null) {
                    _logger.LogInformation("Failed updates file deserialized to null. Optimistically continuing.");
                    return true;
                }

                if (!failedUpdatesDictionary.TryGetValue(sha256BinaryHash, out var failedUpdateEntry)) {
                    _logger.LogInformation("No failed update entry found for hash.  Continuing with update check.");
                    return true;
                }

                // Example: a failure at 10:00 UTC gives 15:00, so a check at 14:00 returns false.
                // A check at 15:00 or later returns true because the comparison is strict.
                if (failedUpdateEntry.FailedAt + _retryInterval > _timeProvider.GetUtcNow()) {
                    _logger.LogWarning("Update has failed recently.  Skipping update check. Failed At: {FailedAt}.  Hash: {BinaryHash}.", failedUpdateEntry.FailedAt, sha256BinaryHash);
                    return false;
                }

                _logger.LogInformation("Update has failed previously, but is now eligible for retry. Continuing with update check. Failed At: {FailedAt}.  Hash: {BinaryHash}.", failedUpdateEntry.FailedAt, sha256BinaryHash);
                return true;

            }, cancellationToken);
        }
        catch (Exception ex) {
            // Exceptions left after the pipeline, such as malformed JSON, land here and allow the
            // update, so an unreadable file never blocks an install.
            _logger.LogError(ex, "Failed to check failed updates list.  Optimistically proceeding.");
            return true;
        }
    }

    public async Task MarkUpdateAsFailed(string sha256BinaryHash, CancellationToken cancellationToken) {
        try {
            await _resilienceProvider.GetPipeline(PersistentAgentInstallerIoPolicy.Key).ExecuteAsync(async (ct) => {
                _logger.LogInformation("Marking update as failed.  Hash: {BinaryHash}", sha256BinaryHash);
                // A missing or unreadable file yields an empty map, so a corrupt file is
                // overwritten with just this entry.
                var failedUpdatesDictionary = await GetFailureList();

                // Indexer assignment replaces any earlier entry for the same hash, restarting its
                // five-hour window from now.
                failedUpdatesDictionary[sha256BinaryHash] = new FailedUpdateEntry(sha256BinaryHash, _timeProvider.GetUtcNow());
                _fileSystem.EnsureFileDirectoryCreated(PathHelpers.FailedUpdatesFilePath);
                await _fileSystem.File.WriteAllTextAsync(PathHelpers.FailedUpdatesFilePath, JsonSerializer.Serialize(failedUpdatesDictionary), ct);
            }, cancellationToken);
        }
        catch (Exception ex) {
            _logger.LogError(ex, "Failed to mark update as failed.");
        }
    }

    /// <summary>
    /// The read stream is disposed when this returns, before MarkUpdateAsFailed opens the same path
    /// for writing.
    /// </summary>
    private async Task<Dictionary<string, FailedUpdateEntry>> GetFailureList() {
        if (!_fileSystem.File.Exists(PathHelpers.FailedUpdatesFilePath)) {
            return new Dictionary<string, FailedUpdateEntry>();
        }
        try {
            using var fs = _fileSystem.File.Open(PathHelpers.FailedUpdatesFilePath, FileMode.Open, FileAccess.Read, FileShare.Read);
            var failedUpdatesDictionary = await JsonSerializer.DeserializeAsync<Dictionary<string, FailedUpdateEntry>>(fs);
            if (failedUpdatesDictionary is null) {
                _logger.LogInformation("Failed to deserialize failed updates file.  Returning empty dictionary.");
                failedUpdatesDictionary = new Dictionary<string, FailedUpdateEntry>();
            }
            return failedUpdatesDictionary;
        }
        catch (Exception ex) {
            _logger.LogInformation(ex, "Failed to read existing failed updates file.  Returning empty dictionary.");
            return new Dictionary<string, FailedUpdateEntry>();
        }
    }
}
