/*
 * Replaces the installed persistent agent executable with the executable this process was started
 * from, restarts the agent service and waits for the new agent to signal through a named global
 * event. Install takes a machine-wide named semaphore without waiting, runs a series of checks
 * that each abort before anything changes, then stops the service and sibling processes, backs up,
 * copies, updates the registry DisplayVersion and restarts. If the signal never arrives or a step
 * throws, RecoverBackupExe records the new file's hash as failed and, when the service is not
 * running, moves the backup back and starts it. Uninstall stops the service and processes, deletes
 * matching uninstall registry entries and removes the executable files. File copies and moves run
 * inside a resilience pipeline looked up by PersistentAgentInstallerIoPolicy.Key.
 */
using System.Security.Cryptography;
using CommunityToolkit.Mvvm.ComponentModel;
using DotNext.Threading;
using Daldatra.Agent.Persistent.Resilience;
using Daldatra.Shared.Abstractions.Device.FileSystem;
using Daldatra.Shared.Abstractions.Device.Windows;
using Daldatra.Shared.Abstractions.Device.Windows.Threading;
using Microsoft.Extensions.Logging;
using Polly;
using Polly.Registry;
using System;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.IO.Abstractions;
using System.Linq;
using System.ServiceProcess;
using System.Threading;
using System.Threading.Tasks;
using System.Security.Principal;

namespace Daldatra.Agent.Persistent.Services;

using Shared = Daldatra.Shared;

internal class PersistentAgentInstaller : IPersistentAgentInstaller
{
    private readonly IElevationChecker _elevationChecker;
    private readonly IFileSystem _fileSystem;
    private readonly IFileVersionProvider _fileVersionProvider;
    private readonly IGlobalEventWaitProvider _globalEventWaitProvider;
    private readonly IGlobalSemaphoreProvider _globalSemaphoreProvider;
    private readonly ILogger<PersistentAgentInstaller> _logger;
    private readonly Shared.Abstractions.Device.Processes.IProcessManager _processManager;
    private readonly IRegistryAccessor _registryAccessor;
    /// <summary>
    /// Only the pipeline registered under PersistentAgentInstallerIoPolicy.Key is fetched; it wraps
    /// the backup, copy and restore file operations.
    /// </summary>
    private readonly ResiliencePipelineProvider<string> _resilienceProvider;
    private readonly IServiceController _serviceController;
    private readonly Shared.Abstractions.Device.ISystemEnvironment _systemEnvironment;
    /// <summary>
    /// Receives the uppercase hex SHA-256 of the startup executable whenever recovery runs, so the
    /// same build can be recognised as a failed update.
    /// </summary>
    private readonly IFailedUpdatesManager _failedUpdatesManager;

    public PersistentAgentInstaller(
        ResiliencePipelineProvider<string> resilienceProvider,
        IFileSystem fileSystem,
        Shared.Abstractions.Device.ISystemEnvironment systemEnvironment,
        IElevationChecker elevationChecker,
        IServiceController serviceController,
        Shared.Abstractions.Device.Processes.IProcessManager processManager,
        IGlobalEventWaitProvider globalEventWaitProvider,
        IGlobalSemaphoreProvider globalSemaphoreProvider,
        IRegistryAccessor registryAccessor,
        IFileVersionProvider fileVersionProvider,
        IFailedUpdatesManager failedUpdatesManager,
        ILogger<PersistentAgentInstaller> logger)
    {
        _elevationChecker = elevationChecker;
        _fileSystem = fileSystem;
        _fileVersionProvider = fileVersionProvider;
        _globalEventWaitProvider = globalEventWaitProvider;
        _globalSemaphoreProvider = globalSemaphoreProvider;
        _logger = logger;
        _processManager = processManager;
        _registryAccessor = registryAccessor;
        _resilienceProvider = resilienceProvider;
        _serviceController = serviceController;
        _systemEnvironment = systemEnvironment;
        _failedUpdatesManager = failedUpdatesManager;
    }

    public async Task Install(CancellationToken cancellationToken)
    {
        _logger.LogInformation("Starting persistent agent installation.");

        // The path that exists is chosen, new location first; if neither exists there is nothing
        // to upgrade, and the method returns before any lock is taken.
        if (!TryGetEffectiveExePath(out var effectiveExePath))
        {
            return;
        }

        _logger.LogInformation("Attempting to acquire global agent installation lock.");
        // The "Global\\" prefix makes the name visible across sessions, and a count of 1 with a
        // maximum of 1 lets only one installer hold it at a time.
        using var semaphore = _globalSemaphoreProvider.GetSecuredSemaphore(
            "Global\\Daldatra.Agent.Persistent.PersistentAgentInstallation",
            initialCount: 1,
            maximumCount: 1,
            out _);

        // A zero timeout means a second installer gives up at once instead of queueing; because
        // this return sits outside the try, the finally's Release runs only after the slot is
        // held.
        if (!semaphore.WaitOne(0))
        {
            _logger.LogInformation("The installer's global lock is already taken. Aborting.");
            return;
        }

        try
        {
            // Make sure we have sufficient permissions
            if (!_elevationChecker.IsAdministrator)
            {
                _logger.LogWarning("The installer is not running with elevated permissions. Aborting.");
                return;
            }

            // The configuration file is checked before the service is touched, so a missing file
            // leaves the running agent undisturbed.
            if (!_fileSystem.File.Exists(PathHelpers.ConfigFilePath))
            {
                _logger.LogError("The agent configuration file is missing. Expected file to exist at '{ConfigFilePath}'. Aborting installation.", PathHelpers.ConfigFilePath);
                return;
            }

            // When the process already runs from the target path there is no separate file to copy
            // in.
            if (IsRunningFromInstalledPath(effectiveExePath))
            {
                return;
            }

            // Comparing hashes before stopping the service avoids a restart when the files are
            // identical; an exception while opening either file goes to the general catch below.
            if (await AreAgentHashesTheSame(effectiveExePath, cancellationToken))
            {
                return;
            }

            // False means the service is missing or did not stop in time; nothing has been
            // replaced yet, so this returns without recovery.
            if (!await StopAgentService(cancellationToken))
            {
                return;
            }

            // Kill all agent processes that aren't the current process being used as the installer
            StopAgentProcesses(cancellationToken);

            // One pipeline is fetched here and shared by the backup and copy steps.
            var pipeline = _resilienceProvider.GetPipeline(PersistentAgentInstallerIoPolicy.Key);

            // Make a backup of the exe
            await CreateBackupExe(effectiveExePath, pipeline, cancellationToken);

            // The backup must already exist at this point so recovery has a file to move back if
            // the new build fails.
            await CopyNewExeToInstallLocation(effectiveExePath, pipeline, cancellationToken);

            // The version is read from effectiveExePath, which now holds the new file, so the
            // registry shows the new build's version.
            SetDisplayVersionInRegistry(effectiveExePath);

            // StartAgentService uses First, so a service that disappeared throws here and is
            // handled by the general catch and recovery.
            await StartAgentService(cancellationToken);

            // False means no signal arrived within five minutes; cancellation surfaces as
            // OperationCanceledException instead.
            if (!await WaitForGlobalConnectionEvent(cancellationToken))
            {
                _logger.LogCritical("The new agent has not signaled successful startup.  Installation failed.");
                // The silent new agent is stopped first; recovery leaves a running service alone.
                await StopAgentService(cancellationToken);
                // With the service stopped, recovery moves the backup over the new file, marks the
                // new hash as failed and restarts the service.
                await RecoverBackupExe(effectiveExePath, cancellationToken);
                return;
            }

            _logger.LogInformation("The new agent has signaled successful startup.  Installation complete.");
        }
        catch (OperationCanceledException ex)
        {
            // Reached when the token is cancelled at any awaited step or between process kills in
            // StopAgentProcesses.
            _logger.LogCritical(ex, "Installation timed out.");
            // Recovery does not take the cancelled token, which would make each of its steps throw
            // at once and leave the service stopped.
            await RecoverBackupExe(effectiveExePath, CancellationToken.None);
            return;
        }
        catch (Exception ex)
        {
            _logger.LogCritical(ex, "Error while installing agent.");
            // The caller's token is still live here, so recovery uses it.
            await RecoverBackupExe(effectiveExePath, cancellationToken);
            return;
        }
        finally
        {
            _logger.LogInformation("Releasing global agent installation lock.");
            // Runs on every path that acquired the slot, including the early returns inside the
            // try.
            semaphore.Release();
        }
    }

    /// <summary>
    /// Unlike Install this takes no global lock and does not require the configuration file; only
    /// administrator rights are checked.
    /// </summary>
    public async Task Uninstall(CancellationToken cancellationToken)
    {
        _logger.LogInformation("Starting persistent agent uninstallation.");
        if (!_elevationChecker.IsAdministrator)
        {
            _logger.LogWarning("The uninstaller is not running with elevated permissions. Aborting.");
            return;
        }

        // FirstOrDefault lets uninstall continue when the service is not registered; the
        // controller is disposed at the end of the block.
        using (var agentService = _serviceController.GetServices().FirstOrDefault(x => x.ServiceName == PathHelpers.AgentServiceName))
        {
            if (agentService is not null && agentService.Status != ServiceControllerStatus.Stopped)
            {
                _logger.LogInformation("Stopping the agent service.");
                agentService.Stop();
                // No try surrounds this wait, so a timeout or cancellation ends Uninstall before
                // any registry entries or files are removed.
                await agentService.WaitForStatusAsync(ServiceControllerStatus.Stopped, TimeSpan.FromSeconds(30), cancellationToken);
            }
        }
        // Kills other processes sharing the startup executable's base name, leaving the current
        // process alive.
        StopAgentProcesses(cancellationToken);

        // Opened writable because matching subkeys are deleted from it; a missing key yields null
        // and an empty loop.
        using (var uninstallKey = _registryAccessor.LocalMachine.OpenSubKey(PathHelpers.UninstallRegistryKeyPath, true))
        {
            foreach (var subkeyName in uninstallKey?.GetSubKeyNames() ?? [])
            {
                // The null-forgiving operator holds because the loop only has names to iterate
                // when uninstallKey is not null; GetSubKeyNames returns an array, so deleting
                // during the loop does not disturb it.
                using var subkey = uninstallKey!.OpenSubKey(subkeyName);
                // DisplayName is matched by case-sensitive substring, so any entry containing the
                // agent display name is removed.
                if (subkey?.GetValue("DisplayName") is string displayName && displayName.Contains(PathHelpers.AgentRegistryDisplayName))
                {
                    uninstallKey.DeleteSubKeyTree(subkeyName);
                    _logger.LogInformation("Removed the uninstall entry '{Subkey}'.", subkeyName);
                }
            }
        }

        // Only existing files are visited, and each delete has its own try so one locked file does
        // not stop the others.
        foreach (var exePath in new[] { PathHelpers.AgentExeInstallPath, PathHelpers.AgentExeInstallPathOld, PathHelpers.AgentExeBackupPath }.Where(_fileSystem.File.Exists))
        {
            try
            {
                _fileSystem.File.Delete(exePath);
                _logger.LogInformation("Deleted '{ExePath}'.", exePath);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Failed to delete '{ExePath}'.", exePath);
            }
        }
        _logger.LogInformation("Persistent agent uninstallation complete.");
    }

    /// <summary>
    /// Hashes the startup executable, the build being installed, not the file at the install path;
    /// every exception is logged and swallowed so recovery carries on.
    /// </summary>
    private async Task AddCurrentExeHashToFailedList(CancellationToken cancellationToken)
    {
        try
        {
            _logger.LogInformation("Adding current EXE hash to failed updates list.");

            using var currentFileFs = _fileSystem.FileStream.New(_systemEnvironment.StartupExe, FileMode.Open, FileAccess.Read,
                FileShare.Read);
            // Convert.ToHexString yields uppercase hex, 64 characters for the 32-byte SHA-256
            // digest.
            var currentHash = Convert.ToHexString(await SHA256.HashDataAsync(currentFileFs, cancellationToken));

            await _failedUpdatesManager.MarkUpdateAsFailed(currentHash, cancellationToken);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error while adding current EXE hash to failed updates list.");
        }
    }

    /// <summary>
    /// Returns true when both 32-byte SHA-256 digests match byte for byte, which makes Install
    /// abort; both files are opened read-only with FileShare.Read.
    /// </summary>
    private async Task<bool> AreAgentHashesTheSame(string effectiveExePath, CancellationToken cancellationToken)
    {
        using var installedFs = _fileSystem.FileStream.New(effectiveExePath, FileMode.Open, FileAccess.Read, FileShare.Read);
        using var newFs = _fileSystem.FileStream.New(_systemEnvironment.StartupExe, FileMode.Open, FileAccess.Read, FileShare.Read);

        var hash1 = await SHA256.HashDataAsync(installedFs, cancellationToken);
        var hash2 = await SHA256.HashDataAsync(newFs, cancellationToken);

        if (hash1.SequenceEqual(hash2))
        {
            _logger.LogError("The new agent EXE hash is identical to the installed EXE.  Aborting installation.");
            return true;
        }

        return false;
    }

    /// <summary>
    /// The copy overwrites the installed executable; the lambda ignores its own token, and
    /// cancellation reaches the pipeline through cancellationToken.
    /// </summary>
    private async Task CopyNewExeToInstallLocation(string effectiveExePath, ResiliencePipeline pipeline, CancellationToken cancellationToken)
    {
        await pipeline.ExecuteAsync(ct =>
        {
            _logger.LogInformation("Copying new (current) agent EXE to installation path.");
            _fileSystem.File.Copy(_systemEnvironment.StartupExe, effectiveExePath, overwrite: true);
            return ValueTask.CompletedTask;
        }, cancellationToken);
    }

    /// <summary>
    /// Delete and copy share one lambda, so each pipeline attempt repeats both and ends with a
    /// fresh backup of the currently installed file.
    /// </summary>
    private async Task CreateBackupExe(string effectiveExePath, ResiliencePipeline pipeline, CancellationToken cancellationToken)
    {
        await pipeline.ExecuteAsync(ct =>
        {
            if (_fileSystem.File.Exists(PathHelpers.AgentExeBackupPath))
            {
                _logger.LogInformation("Deleting previous backup EXE.");
                _fileSystem.File.Delete(PathHelpers.AgentExeBackupPath);
            }

            _logger.LogInformation("Backing up current agent EXE.");
            _fileSystem.File.Copy(effectiveExePath, PathHelpers.AgentExeBackupPath, overwrite: true);

            return ValueTask.CompletedTask;
        }, cancellationToken);
    }

    /// <summary>
    /// Ordinal case-insensitive comparison of the raw strings, so "C:\\Agent\\a.exe" and
    /// "c:\\agent\\A.EXE" match, while paths spelled differently, such as relative ones, do not.
    /// </summary>
    private bool IsRunningFromInstalledPath(string effectiveExePath)
    {
        var isSame =
            string.Equals(_systemEnvironment.StartupExe, effectiveExePath, StringComparison.OrdinalIgnoreCase);

        if (isSame)
        {
            _logger.LogInformation("The installer is running from the installation path.  Aborting installation.");
        }

        return isSame;
    }

    /// <summary>
    /// Marks the hash as failed first; if the service is missing or already running it stops there,
    /// otherwise it moves the backup, which consumes it, back over the install path and starts the
    /// service. Every exception is caught, so callers in catch blocks never see a second failure.
    /// </summary>
    private async Task RecoverBackupExe(string effectiveExePath, CancellationToken cancellationToken)
    {
        try
        {
            _logger.LogInformation("Recovering from persistent agent installation failure.");

            await AddCurrentExeHashToFailedList(cancellationToken);

            using var agentService = _serviceController.GetServices()
                .FirstOrDefault(x => x.ServiceName == PathHelpers.AgentServiceName);

            if (agentService is null)
            {
                _logger.LogCritical("The agent service could not be found.  Manual intervention may be required.");
                return;
            }

            if (agentService.Status == ServiceControllerStatus.Running)
            {
                _logger.LogInformation("Agent service is already running.  Aborting recovery.");
                return;
            }

            // If no backup exists the service is still started on whatever file is at the install
            // path.
            if (_fileSystem.File.Exists(PathHelpers.AgentExeBackupPath))
            {
                _logger.LogInformation("Restoring agent EXE from backup.");

                var pipeline = _resilienceProvider.GetPipeline(PersistentAgentInstallerIoPolicy.Key);

                await pipeline.ExecuteAsync(ct =>
                {
                    _fileSystem.File.Move(PathHelpers.AgentExeBackupPath, effectiveExePath, overwrite: true);
                    return ValueTask.CompletedTask;
                }, cancellationToken);

                SetDisplayVersionInRegistry(effectiveExePath);
            }

            _logger.LogInformation("Starting agent service.");
            agentService.Start();
            await agentService.WaitForStatusAsync(ServiceControllerStatus.Running, TimeSpan.FromSeconds(30), cancellationToken);
            _logger.LogInformation("Agent service started.");
        }
        catch (Exception ex)
        {
            _logger.LogCritical(ex, "Error while recovering from persistent agent installation failure.");
        }
    }

    /// <summary>
    /// Reads the product version of the given file and writes it as DisplayVersion on the first
    /// uninstall subkey whose DisplayName contains the agent display name. Nothing is thrown: a
    /// blank version, a missing key or an error is logged and the method returns.
    /// </summary>
    private void SetDisplayVersionInRegistry(string agentExePath)
    {
        try
        {
            _logger.LogInformation("Setting agent display version in registry.");
            var getVersionResult = _fileVersionProvider.GetFileProductVersion(agentExePath);
            if (!getVersionResult.IsSuccess || string.IsNullOrWhiteSpace(getVersionResult.Value))
            {
                _logger.LogCritical(getVersionResult.Exception, "The agent EXE version could not be determined.  Manual intervention may be required.");
                return;
            }

            var version = getVersionResult.Value;

            // The parent key is opened read-only; each subkey is opened writable on its own below.
            using var x64UninstallKey = _registryAccessor.LocalMachine.OpenSubKey(PathHelpers.UninstallRegistryKeyPath, false);
            if (x64UninstallKey is null)
            {
                _logger.LogCritical("The uninstall key could not be found in the registry.  Manual intervention may be required.");
                return;
            }

            foreach (var subkeyName in x64UninstallKey.GetSubKeyNames())
            {
                // A subkey that cannot be read is logged and skipped, so the search continues with
                // the next one.
                try
                {
                    using var subkey = x64UninstallKey.OpenSubKey(subkeyName, true);
                    if (subkey is null)
                    {
                        _logger.LogWarning("Subkey '{Subkey}' could not be opened.", subkeyName);
                        continue;
                    }

                    if (subkey.GetValue("DisplayName") is string dn && dn.Contains(PathHelpers.AgentRegistryDisplayName))
                    {
                        subkey.SetValue("DisplayVersion", version);
                        _logger.LogInformation("Agent display version set to {Version}.", version);
                        // Only the first matching entry is updated; the critical log after the
                        // loop is reached only when none matched.
                        return;
                    }
                }
                catch (Exception ex)
                {
                    _logger.LogError(ex, "Error while checking subkey '{Subkey}'.", subkeyName);
                }
            }
            _logger.LogCritical("The agent uninstall key could not be found in the registry. Unable to set current version.");
        }
        catch (Exception ex)
        {
            _logger.LogCritical(ex, "Error while setting agent display version in registry.");
        }
    }

    /// <summary>
    /// First throws InvalidOperationException when the service is absent; an already running
    /// service is left as is.
    /// </summary>
    private async Task StartAgentService(CancellationToken cancellationToken)
    {
        _logger.LogInformation("Starting the agent service.");
        using var agentService = _serviceController.GetServices().First(x => x.ServiceName == PathHelpers.AgentServiceName);
        if (agentService.Status == ServiceControllerStatus.Running)
        {
            _logger.LogInformation("The agent service is already running.");
            return;
        }

        agentService.Start();
        // Waits at most 30 seconds; a timeout or cancellation propagates to Install's handlers.
        await agentService.WaitForStatusAsync(ServiceControllerStatus.Running, TimeSpan.FromSeconds(30), cancellationToken);
        _logger.LogInformation("Agent service started.");
    }

    /// <summary>
    /// Matches processes by the startup executable's file name without extension, for example
    /// "Agent" for "C:\\x\\Agent.exe", and excludes this process by ID.
    /// </summary>
    private void StopAgentProcesses(CancellationToken cancellationToken)
    {
        var baseExeName = _fileSystem.Path.GetFileNameWithoutExtension(_systemEnvironment.StartupExe);
        var currentProcessId = _processManager.GetCurrentProcess().Id;
        var agentProcesses = _processManager
            .GetProcessesByName(baseExeName)
            .Where(x => x.Id != currentProcessId)
            .ToArray();

        if (agentProcesses.Length == 0)
        {
            _logger.LogInformation("No other agent processes are running.");
            return;
        }
        _logger.LogInformation("Stopping {ProcessCount} other agent processes.", agentProcesses.Length);
        foreach (var agentProcess in agentProcesses)
        {
            // Cancellation is checked before each kill and throws, so a cancelled install stops
            // partway through the list.
            cancellationToken.ThrowIfCancellationRequested();

            try
            {
                // Kill entire process tree if possible.
                // This could mean "worker" processes that might spawn internally.
                agentProcess.Kill(true);
            }
            catch (Exception ex)
            {
                // A failed kill is only logged; the install continues and relies on the later copy
                // succeeding.
                _logger.LogWarning(ex, "Failed to kill process ID {ProcessId}.  Optimistically continuing with installation.", agentProcess.Id);
            }
        }
    }

    /// <summary>
    /// Returns true when the service ends up stopped or was already stopped, and false when it is
    /// missing or the 30-second wait times out; other exceptions propagate to the caller.
    /// </summary>
    private async Task<bool> StopAgentService(CancellationToken cancellationToken)
    {
        using var agentService = _serviceController.GetServices().FirstOrDefault(x => x.ServiceName == PathHelpers.AgentServiceName);
        if (agentService is null)
        {
            _logger.LogError("The agent service could not be found.  Aborting installation.");
            return false;
        }

        if (agentService.Status == ServiceControllerStatus.Stopped)
        {
            _logger.LogInformation("The agent service is already stopped.");
        }
        else
        {
            try
            {
                _logger.LogInformation("Stopping the agent service.");
                agentService.Stop();
                await agentService.WaitForStatusAsync(ServiceControllerStatus.Stopped, TimeSpan.FromSeconds(30), cancellationToken);
                _logger.LogInformation("Service stopped.");
            }
            catch(System.ServiceProcess.TimeoutException)
            {
                _logger.LogError("The agent service failed to stop within the timeout period.  Aborting installation.");

                // When the stop did complete after the timeout, the service is started again so
                // the machine is not left without a running agent.
                if (agentService?.Status == ServiceControllerStatus.Stopped)
                {
                    agentService?.Start();
                }

                return false;
            }
        }

        return true;
    }

    /// <summary>
    /// Prefers the current install path over the old one; the out value is non-null exactly when
    /// true is returned.
    /// </summary>
    private bool TryGetEffectiveExePath([NotNullWhen(true)] out string? targetExePath)
    {
        targetExePath = _fileSystem.File.Exists(PathHelpers.AgentExeInstallPath)
            ? PathHelpers.AgentExeInstallPath
            : _fileSystem.File.Exists(PathHelpers.AgentExeInstallPathOld)
                ? PathHelpers.AgentExeInstallPathOld
                : null;

        return targetExePath is not null;
    }

    /// <summary>
    /// Opens the named manual-reset event from Constants and waits up to five minutes; the result
    /// is true once the event is set, false on timeout, and cancellation throws.
    /// </summary>
    private async Task<bool> WaitForGlobalConnectionEvent(CancellationToken cancellationToken)
    {
        using var waitHandle = _globalEventWaitProvider.GetSecuredWaitHandle(
            initialState: false,
            EventResetMode.ManualReset,
            Constants.GlobalObjectNames.PersistentAgentConnected,
            out _);

        return await waitHandle.WaitAsync(TimeSpan.FromMinutes(5), cancellationToken);
    }
}
