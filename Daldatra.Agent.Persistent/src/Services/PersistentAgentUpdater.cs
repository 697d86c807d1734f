/*
 * Checks whether the executable this process started from matches the build the backend
 * advertises, and if not, downloads, verifies and launches the new build as an installer.
 * EnsureLatestVersion runs the steps in order and stops at the first one that declines: the
 * developer switch, a non-blocking named lock, a free-space estimate, the failed-updates manager's
 * verdict on the remote hash, a local-versus-remote hash comparison, the download with hash
 * verification, and the installer launch. The same remote hash threads through every step, and a
 * failed launch records it with the failed-updates manager. Backend and download exceptions
 * propagate to the caller.
 */
using System.Security.Cryptography;
using Daldatra.Agent.Configuration.Options;
using Daldatra.Agent.Http;
using Daldatra.Shared.Abstractions.Device;
using Daldatra.Shared.Abstractions.Device.Processes;
using Daldatra.Shared.Abstractions.Device.Windows.Threading;
using Microsoft.Extensions.Options;

namespace Daldatra.Agent.Persistent.Services;

using Shared = Daldatra.Shared;

internal class PersistentAgentUpdater : IPersistentAgentUpdater
{
    private readonly IBackendApi _backendApi;
    private readonly IOptionsMonitor<DeveloperOptions> _devOptions;
    private readonly IFileSystem _fileSystem;
    private readonly IHttpClientFactory _httpClientFactory;
    private readonly ILogger<PersistentAgentUpdater> _logger;
    private readonly IProcessManager _processManager;
    private readonly ISystemEnvironment _systemEnvironment;
    private readonly IGlobalSemaphoreProvider _globalSemaphoreProvider;
    private readonly IFailedUpdatesManager _failedUpdatesManager;

    public PersistentAgentUpdater(
        IHttpClientFactory httpClientFactory,
        IBackendApi backendApi,
        ISystemEnvironment systemEnvironment,
        IFileSystem fileSystem,
        IProcessManager processManager,
        IGlobalSemaphoreProvider globalSemaphoreProvider,
        IFailedUpdatesManager failedUpdatesManager,
        IOptionsMonitor<DeveloperOptions> devOptions,
        ILogger<PersistentAgentUpdater> logger)
    {
        _backendApi = backendApi;
        _devOptions = devOptions;
        _fileSystem = fileSystem;
        _httpClientFactory = httpClientFactory;
        _logger = logger;
        _processManager = processManager;
        _systemEnvironment = systemEnvironment;
        _globalSemaphoreProvider = globalSemaphoreProvider;
        _failedUpdatesManager = failedUpdatesManager;
    }

    public async Task EnsureLatestVersion(CancellationToken cancellationToken)
    {
        _logger.LogInformation("Checking for agent updates.");

        // Read from the options monitor on each call, so changing the setting takes effect without
        // a restart.
        if (_devOptions.CurrentValue.DisableAgentUpdates)
        {
            _logger.LogInformation("Skipping update check because agent updates are disabled.");
            return;
        }

        // We can't use a mutex because we need to retain ownership of the initial hold, however restore it, and leave the agent running.
        using var updateLock =
            _globalSemaphoreProvider.GetSecuredSemaphore("Global\\Daldatra.Agent.Persistent.PersistentAgentUpdate", 1, 1, out _);

        // A zero timeout makes this a try-acquire: while another holder of the named semaphore is
        // checking, this call returns at once instead of queueing. The release in the finally is
        // reached only after this succeeds, since the early return sits outside the try.
        if (!updateLock.WaitOne(0))
        {
            _logger.LogInformation("Another update check is already in progress.  Aborting check.");
            return;
        }

        try
        {
            // Ordered first so a full drive stops the check before any network call.
            if (!CheckIfDriveSpaceAvailable()) return;

            var remoteHashResponse = await _backendApi.GetAgentSha256Hash(cancellationToken);

            // Consulted before the local hash is computed, so a build already marked failed is
            // skipped without reading the executable.
            if (!await _failedUpdatesManager.ShouldInstallUpdate(remoteHashResponse.AgentSha256Hash,
                    cancellationToken)) return;

            if (!await CheckIfRemoteHashIsDifferent(remoteHashResponse, cancellationToken)) return;

            if (!await DownloadLatestVersion(remoteHashResponse, cancellationToken)) return;

            await LaunchInstaller(remoteHashResponse.AgentSha256Hash, cancellationToken);
        }
        finally
        {
            updateLock.Release();
        }
    }

    /// <summary>
    /// Returns true when the drive can't be inspected, so only a measured shortage blocks an
    /// update.
    /// </summary>
    private bool CheckIfDriveSpaceAvailable()
    {
        _logger.LogInformation("Checking for available space on primary drive.");
        if (!_systemEnvironment.TryGetPrimaryDrive(out var primaryDrive))
        {
            _logger.LogWarning("Failed to get primary drive info. Optimistically continuing with update.");
            return true;
        }

        // Assume the new binary has roughly the same size as the current one, in the worst-case we would have two new binaries existing at the same time, so we need enough space for that plus a little more
        long estimatedNewBinarySize = _fileSystem.FileInfo.New(_systemEnvironment.StartupExe).Length * 4;

        if (primaryDrive.AvailableFreeSpace < estimatedNewBinarySize)
        {
            _logger.LogWarning("Skipping update check because there is insufficient free space on the drive. Remaining Space: {AvailableSpace:N0}",
                primaryDrive.AvailableFreeSpace);
            return false;
        }

        return true;
    }

    private async Task<bool> CheckIfRemoteHashIsDifferent(
        Shared.DataContracts.Agent.GetAgentSha256HashResponse remoteHashResponse,
        CancellationToken cancellationToken)
    {
        _logger.LogInformation("Comparing hash of local binary to remote.");

        await using FileSystemStream exeFs = _fileSystem.File.OpenRead(_systemEnvironment.StartupExe);

        var localSha256Hash = await SHA256.HashDataAsync(exeFs, cancellationToken);
        // Convert.ToHexString produces uppercase hex, so the comparison below ignores case to
        // match a remote hash sent in lowercase.
        var hexHashBytes = Convert.ToHexString(localSha256Hash);

        if (hexHashBytes.Equals(remoteHashResponse.AgentSha256Hash, StringComparison.OrdinalIgnoreCase))
        {
            _logger.LogInformation("Remote hash matches local hash.  Agent is up-to-date.");
            return false;
        }

        _logger.LogInformation("Remote hash differs from local hash.  Downloading new agent version.");

        return true;
    }

    private async Task<bool> DownloadLatestVersion(
        Shared.DataContracts.Agent.GetAgentSha256HashResponse remoteHashResponse,
        CancellationToken cancellationToken)
    {
        _logger.LogInformation("Downloading new agent version.");

        // Removes a leftover file from an earlier attempt; FileMode.Create below would also
        // truncate it.
        if (_fileSystem.File.Exists(PathHelpers.AgentExeTempPath)) _fileSystem.File.Delete(PathHelpers.AgentExeTempPath);

        using var httpClient = _httpClientFactory.CreateClient();
        await using var responseStream = await httpClient.GetStreamAsync(remoteHashResponse.DownloadUrl, cancellationToken);
        // Opened ReadWrite because the same stream is rewound and read back for hashing after the
        // copy.
        await using var fs = _fileSystem.FileStream.New(PathHelpers.AgentExeTempPath, FileMode.Create, FileAccess.ReadWrite);

        await responseStream.CopyToAsync(fs, cancellationToken);

        // Without rewinding, hashing would start at the end of the file and cover no bytes.
        fs.Position = 0;
        var downloadedSha256Hash = Convert.ToHexString(await SHA256.HashDataAsync(fs, cancellationToken));

        if (!downloadedSha256Hash.Equals(remoteHashResponse.AgentSha256Hash, StringComparison.OrdinalIgnoreCase))
        {
            _logger.LogError(
                "Downloaded agent hash ({DownloadedHash}) does not match expected hash ({ExpectedHash}).  Aborting update.",
                downloadedSha256Hash,
                remoteHashResponse.AgentSha256Hash);
            // The stream is closed before the delete because an open handle can block deleting the
            // file.
            await fs.DisposeAsync();
            _fileSystem.File.Delete(PathHelpers.AgentExeTempPath);
            return false;
        }

        return true;
    }

    /// <summary>
    /// Errors here are not thrown: any failure to start the installer is logged and the hash is
    /// recorded as failed.
    /// </summary>
    private async Task LaunchInstaller(string sha256BinaryHash, CancellationToken cancellationToken)
    {
        try
        {
            _logger.LogInformation("Launching agent installer.");

            var installerProcess =
                _processManager.Start(PathHelpers.AgentExeTempPath, "service install");

            // A process that has already exited right after Start is treated as failing to start,
            // whatever its exit code.
            if (installerProcess.HasExited)
            {
                _logger.LogError("Installer process failed to start.");
                await _failedUpdatesManager.MarkUpdateAsFailed(sha256BinaryHash, cancellationToken);
            }
        }
        catch (Exception e)
        {
            _logger.LogError(e, "Failed to launch agent installer.");
            await _failedUpdatesManager.MarkUpdateAsFailed(sha256BinaryHash, cancellationToken);
        }
    }
}
