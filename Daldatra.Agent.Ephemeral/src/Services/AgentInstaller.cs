using System;
using System.IO;
using System.IO.Abstractions;
using System.Linq;
using System.ServiceProcess;
using System.Threading.Tasks;
using Daldatra.Agent.Configuration.Options;
using Daldatra.Agent.Ephemeral.Resilience;
using Daldatra.Shared.Abstractions.Device.FileSystem;
using Daldatra.Shared.Abstractions.Device.Processes;
using Daldatra.Shared.Abstractions.Device.Windows;
using Daldatra.Shared.DataContracts.Agent;
using Daldatra.Shared.DataContracts.Agent.EphemeralRpc;
using Daldatra.Shared.Primitives;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Polly.Registry;

namespace Daldatra.Agent.Ephemeral.Services;

/// <summary>
/// Replaces the installed agent service's binary with this process's executable when their versions
/// differ, rolling back to a backup if any step fails.
/// </summary>
internal class AgentInstaller : IAgentInstaller
{
    #region DI
    private readonly IElevationChecker _elevationChecker;
    private readonly IOptions<EphemeralAgentOptions> _ephemeralOptions;
    private readonly IServiceController _serviceController;
    private readonly IFileSystem _fileSystem;
    private readonly IFileVersionProvider _fileVersionProvider;
    private readonly IRegistryAccessor _registryAccessor;
    private readonly IProcessManager _processManager;
    private readonly IHostApplicationLifetime _appLifetime;
    private readonly ILogger<AgentInstaller> _logger;
    private readonly ResiliencePipelineProvider<string> _resiliencePipelineProvider;

    public AgentInstaller(
        ResiliencePipelineProvider<string> resiliencePipelineProvider,
        IFileSystem fileSystem,
        IFileVersionProvider fileVersionProvider,
        IElevationChecker elevationChecker,
        IOptions<EphemeralAgentOptions> ephemeralOptions,
        IServiceController serviceController,
        IRegistryAccessor registryAccessor,
        IProcessManager processManager,
        IHostApplicationLifetime appLifetime,
        ILogger<AgentInstaller> logger
    )
    {
        _resiliencePipelineProvider = resiliencePipelineProvider;
        _fileSystem = fileSystem;
        _fileVersionProvider = fileVersionProvider;
        _elevationChecker = elevationChecker;
        _ephemeralOptions = ephemeralOptions;
        _serviceController = serviceController;
        _registryAccessor = registryAccessor;
        _processManager = processManager;
        _appLifetime = appLifetime;
        _logger = logger;
    }
    #endregion

    private sealed record UpdateState(
        string BackupPath,
        string TargetAgentPath,
        string PreviousVersion
    )
    {
        public bool UpdateCompletedSuccessfully { get; set; } = false;
    }

    /// <summary>
    /// Two binary names are checked because either may exist on disk; the first name found wins.
    /// </summary>
    private static readonly string _installPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86), "DaldaTra", "Daldatra.Agent.exe");
    private static readonly string _oldInstallPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86), "DaldaTra", "DaldaTra.Agent.Service.exe");
    private const string _registrySoftwareKey = @"Software\Wow6432Node\Microsoft\Windows\CurrentVersion\Uninstall";
    private const string _installationName = @"DaldaTra Agent";
    private const string _ephemeralExeName = @"DaldaTra.Agent.Ephemeral.exe";

    /// <summary>
    /// Requires administrator rights; the service and the registry entry may each be absent without
    /// failing, but an unreadable running binary version fails the call.
    /// </summary>
    public OpResult<AgentInstallationDetails> GetInstallationState()
    {
        if (!_elevationChecker.IsAdministrator)
            return OpResult.Fail<AgentInstallationDetails>("GetInstallationState must be run as an administrator.");

        using var agentService = _serviceController.GetServices().FirstOrDefault(x => x.ServiceName == _installationName);
        var agentServiceRunning = agentService?.Status == ServiceControllerStatus.Running;

        var registryInfo = DoAgentInstallationRegistryOperation(registryKey =>
        {
            // A missing key or a missing DisplayVersion both give an empty version string.
            var installedVersion = registryKey?.GetValue("DisplayVersion")?.ToString() ?? string.Empty;
            return (IsPresent: registryKey is not null, Version: installedVersion);
        });

        var runningAgentBinaryFilePath = Path.Combine(_ephemeralOptions.Value.TormetixScriptPath, _ephemeralExeName);
        var getVersionResult = _fileVersionProvider.GetFileProductVersion(filePath: runningAgentBinaryFilePath);
        if (!getVersionResult.IsSuccess)
            return OpResult.Fail<AgentInstallationDetails>(getVersionResult.Exception, "Failed to get running binary version.");

        return OpResult.Ok(new AgentInstallationDetails(
            IsServicePresent: agentService is not null,
            IsRegistryEntryPresent: registryInfo.Value.IsPresent,
            IsAgentRunning: agentServiceRunning,
            RunningBinaryVersion: getVersionResult.Value ?? "",
            DetectedInstalledVersion: registryInfo.Value.Version));
    }

    public async Task<OpResult<AgentInstallationDetails>> Update()
    {
        var currentState = GetInstallationState();
        if (!currentState.IsSuccess)
            return OpResult.Fail<AgentInstallationDetails>("Unable to get current installation state.");
        if (!currentState.Value.IsServicePresent)
            return OpResult.Fail<AgentInstallationDetails>("Agent Service 'DaldaTra Agent' was not found.");
        // Versions are compared as exact strings, so any difference, including an older running
        // binary, triggers the update.
        if (currentState.Value.DetectedInstalledVersion == currentState.Value.RunningBinaryVersion)
            return OpResult.Ok(currentState.Value);

        using var logScope = _logger.BeginScope("In-Place Agent Update");

        _logger.LogInformation("starting agent in-place update.");

        string? targetAgentPath = null;
        if (_fileSystem.File.Exists(_installPath))
            targetAgentPath = _installPath;
        else if (_fileSystem.File.Exists(_oldInstallPath))
            targetAgentPath = _oldInstallPath;
        if (string.IsNullOrEmpty(targetAgentPath))
            return OpResult.Fail<AgentInstallationDetails>("No Agent binary was found in expected installation directory.");

        // Create backup to restore in event of unexpected failure
        var backupPath = targetAgentPath + ".backup";
        // The backup is taken before the service is stopped and overwrites any earlier backup at
        // the same path.
        _fileSystem.File.Copy(sourceFileName: targetAgentPath, destFileName: backupPath, overwrite: true);
        _logger.LogInformation("Backup of currently installed binary created at {backupPath}.", backupPath);

        // The service is looked up again because the instance from GetInstallationState was
        // disposed when that call returned.
        using var agentService = _serviceController.GetServices().FirstOrDefault(x => x.ServiceName == _installationName);
        if (agentService == null)
            return OpResult.Fail<AgentInstallationDetails>("Agent Service 'DaldaTra Agent' was not found.");

        // Rollback runs when this disposable is disposed on every exit path below, and does
        // nothing once UpdateCompletedSuccessfully is set, so any early return or exception after
        // this point restores the backup.
        var revertibleFileUpdateTransaction = CallbackDisposable.CreateAsync(new UpdateState(backupPath, targetAgentPath, currentState.Value.DetectedInstalledVersion), PerformUpdateTransactionRollback,
            ex =>
            {
                _logger.LogError(ex, "Error occurred while rolling back changes after in-place update failure.");
                return ValueTask.CompletedTask;
            });
        await using var _ = revertibleFileUpdateTransaction;
        _logger.LogInformation("Stopping service for in-place update.");
        if (!await StopAgentService(agentService, targetAgentPath))
            return OpResult.Fail<AgentInstallationDetails>("Failed to stop the service within the timeout period.");
        // Leftover processes from the agent binary are killed after the service stops, otherwise
        // the copy below could fail on a locked file.
        StopAgentProcesses(targetAgentPath);
        _logger.LogInformation("Service stopped successfully.");

        var binPath = Path.Combine(_ephemeralOptions.Value.TormetixScriptPath, _ephemeralExeName);
        var copyPipeline = _resiliencePipelineProvider.GetPipeline(AgentInstallerFileCopyPolicy.Key);
        // The copy runs through the "AgentInstallerFileCopyPolicy" pipeline and is cancelled if
        // the host begins stopping.
        await copyPipeline.ExecuteAsync(_ =>
        {
            _fileSystem.File.Copy(binPath, targetAgentPath, overwrite: true);
            return ValueTask.CompletedTask;
        }, _appLifetime.ApplicationStopping);

        _logger.LogInformation("Installed agent binary replaced with currently executing binary located at {binPath}.", binPath);

        // The key is opened writable so DisplayVersion can be set to the version just copied in.
        var registryResult = DoAgentInstallationRegistryOperation(registry =>
        {
            if (registry is null) return OpResult.Fail("Registry entry not found.");
            registry.SetValue("DisplayVersion", currentState.Value.RunningBinaryVersion);
            return OpResult.Ok();
        }, writable: true);

        if (!registryResult.IsSuccess)
            return OpResult.Fail<AgentInstallationDetails>(registryResult.Exception, "Failed to update registry entry.");
        _logger.LogInformation("Updated registry entry for installed agent to version {version}.", currentState.Value.RunningBinaryVersion);

        agentService.Start();
        try
        {
            await agentService.WaitForStatusAsync(ServiceControllerStatus.Running, TimeSpan.FromSeconds(10));
        }
        catch (System.ServiceProcess.TimeoutException)
        {
            return OpResult.Fail<AgentInstallationDetails>("Service failed to start within expected timeout window.");
        }

        _logger.LogInformation("Service started successfully with updated binary. Update completed.");
        // Set only after the service reports Running, so every earlier failure leaves the flag
        // false and triggers rollback.
        revertibleFileUpdateTransaction.State.UpdateCompletedSuccessfully = true;
        return GetInstallationState();
    }

    /// <summary>
    /// Starts the running binary with "service install", which installs it as the agent service.
    /// </summary>
    public OpResult Install() => LaunchAgentBinary(Path.Combine(_ephemeralOptions.Value.TormetixScriptPath, _ephemeralExeName), "service install");

    /// <summary>
    /// Starts the installed binary with "service uninstall".
    /// </summary>
    public OpResult Uninstall()
    {
        var installedAgentPath = _fileSystem.File.Exists(_installPath) ? _installPath
            : _fileSystem.File.Exists(_oldInstallPath) ? _oldInstallPath
            : null;
        if (installedAgentPath is null)
            return OpResult.Fail("No Agent binary was found in expected installation directory.");
        return LaunchAgentBinary(installedAgentPath, "service uninstall");
    }

    /// <summary>
    /// Judged as the persistent agent's updater judges its installer: a process that has already
    /// exited right after Start failed to launch.
    /// </summary>
    private OpResult LaunchAgentBinary(string binaryPath, string arguments)
    {
        try
        {
            _logger.LogInformation("Launching {BinaryPath} {Arguments}.", binaryPath, arguments);
            var process = _processManager.Start(binaryPath, arguments);
            return process.HasExited
                ? OpResult.Fail($"'{binaryPath} {arguments}' exited right after it started.")
                : OpResult.Ok();
        }
        catch (Exception ex)
        {
            return OpResult.Fail(ex, $"Failed to start '{binaryPath} {arguments}'.");
        }
    }

    /// <summary>
    /// Finds the uninstall subkey whose DisplayName matches the agent and runs the operation on it;
    /// any exception becomes a failed result.
    /// </summary>
    private OpResult<T> DoAgentInstallationRegistryOperation<T>(Func<IRegistryKey?, T> registryOperationFunc, bool writable = false)
    {
        try
        {
            // The parent key is opened read-only; only the matched child key is opened with the
            // requested access.
            using var agentInfoReg = _registryAccessor.LocalMachine.OpenSubKey(_registrySoftwareKey, writable: false);
            if (agentInfoReg is null)
                return OpResult.Fail<T>($"Failed to open software registry key {_registrySoftwareKey}");

            foreach (var child in agentInfoReg.GetSubKeyNames())
            {
                using var key = agentInfoReg.OpenSubKey(child, writable);
                if (key?.GetValue("DisplayName") as string != _installationName) continue;

                var regOpResult = registryOperationFunc(key);
                // When the operation itself returns a failed OpResult, that failure is passed on
                // rather than wrapped in a success.
                if (regOpResult is OpResult { IsSuccess: false } failedOperation)
                    return OpResult.Fail<T>(failedOperation.Exception, failedOperation.Reason);
                return OpResult.Ok(regOpResult);
            }
            return OpResult.Fail<T>($"Registry entry for {_installationName} not found in {_registrySoftwareKey}.");
        }
        catch (Exception ex)
        {
            return OpResult.Fail<T>(ex, "Failed to perform registry operation.");
        }
    }

    /// <summary>
    /// Moves the backup over the target, which consumes the backup file, restores the uninstall
    /// entry's version, then tries to restart the service; failures are logged, not thrown.
    /// </summary>
    private async ValueTask PerformUpdateTransactionRollback(UpdateState state)
    {
        if (state.UpdateCompletedSuccessfully) return;

        using var logScope = _logger.BeginScope("Agent update transaction rollback");

        _logger.LogWarning("Agent Update failsafe triggered. Reverting to backup.");

        // Replace agent binary with backup
        var copyPipeline = _resiliencePipelineProvider.GetPipeline(AgentInstallerFileCopyPolicy.Key);
        await copyPipeline.ExecuteAsync(_ =>
        {
            _fileSystem.File.Move(sourceFileName: state.BackupPath, destFileName: state.TargetAgentPath, overwrite: true);
            return ValueTask.CompletedTask;
        }, _appLifetime.ApplicationStopping);
        // The uninstall entry goes back to the restored binary's version too, else a later
        // update would find the versions equal and skip.
        var registryResult = DoAgentInstallationRegistryOperation(registry =>
        {
            registry!.SetValue("DisplayVersion", state.PreviousVersion);
            return OpResult.Ok();
        }, writable: true);
        if (!registryResult.IsSuccess)
            _logger.LogError(registryResult.Exception, "Failed to restore registry entry version: {Reason}", registryResult.Reason);
        _logger.LogWarning("Binary was rolled back. Starting service.");

        // Attempt service restart against backup binary.
        using var agentService = _serviceController.GetServices().FirstOrDefault(x => x.ServiceName == _installationName);
        if (agentService == null)
        {
            _logger.LogError("Agent Service '{ServiceName}' was not found.", _installationName);
            return;
        }

        agentService.Start();
        try
        {
            await agentService.WaitForStatusAsync(ServiceControllerStatus.Running, TimeSpan.FromSeconds(10));
        }
        catch (System.ServiceProcess.TimeoutException)
        {
            _logger.LogCritical("Service failed to start within expected timeout window.");
            return;
        }

        _logger.LogInformation("Service started successfully from restored backup binary.");
    }

    /// <summary>
    /// Focibly stops all agent processes, excluding the current process.
    /// </summary>
    private void StopAgentProcesses(string agentBinaryPath)
    {
        var agentProcessName = _fileSystem.Path.GetFileNameWithoutExtension(agentBinaryPath);
        var currentProcessId = _processManager.GetCurrentProcess().Id;
        // The current process is excluded because it may share the agent binary's process name.
        var agentProcesses = _processManager.GetProcessesByName(agentProcessName).Where(x => x.Id != currentProcessId).ToArray();
        if (agentProcesses.Length == 0)
        {
            _logger.LogInformation("No agent processes are running.");
            return;
        }
        _logger.LogInformation("Stopping {ProcessCount} other agent processes.", agentProcesses.Length);
        foreach (var process in agentProcesses)
        {
            // Stops killing remaining processes once the host is shutting down.
            _appLifetime.ApplicationStopping.ThrowIfCancellationRequested();
            try
            {
                // False kills only the process itself, not its child processes.
                process.Kill(false);
            }
            catch (Exception ex)
            {
                _logger.LogWarning(ex, "Failed to kill process ID {ProcessId}.  Optimistically continuing with update.", process.Id);
            }
        }
    }

    /// <summary>
    /// Gives the service one normal stop attempt, then kills agent processes and tries once more
    /// before reporting failure.
    /// </summary>
    private async Task<bool> StopAgentService(IService agentService, string agentBinaryPath)
    {
        if (await StopAgentServiceImpl(agentService, agentBinaryPath)) return true;

        _logger.LogWarning("Timed out while attempting to stop the service.  Forcefully stopping agent processes.");
        StopAgentProcesses(agentBinaryPath);
        return await StopAgentServiceImpl(agentService, agentBinaryPath);
    }
    private async Task<bool> StopAgentServiceImpl(IService agentService, string agentBinaryPath)
    {
        // An already stopped service counts as success without calling Stop.
        if (agentService.Status == ServiceControllerStatus.Stopped) return true;
        try
        {
            agentService.Stop();
            // Waits up to 30 seconds; a timeout returns false, while host shutdown cancels the
            // wait instead.
            await agentService.WaitForStatusAsync(ServiceControllerStatus.Stopped, TimeSpan.FromSeconds(30), _appLifetime.ApplicationStopping);
            return true;
        }
        catch (System.ServiceProcess.TimeoutException)
        {
            return false;
        }
    }
}
