using System.IO.Abstractions;
using System.IO.Abstractions.TestingHelpers;
using System.Net;
using System.Security.Cryptography;
using System.ServiceProcess;
using System.Text;
using Daldatra.Agent.Configuration;
using Daldatra.Agent.Configuration.Options;
using Daldatra.Agent.Ephemeral;
using Daldatra.Agent.Ephemeral.Services;
using Daldatra.Agent.Http;
using Daldatra.Agent.Persistent;
using Daldatra.Agent.Persistent.Services;
using Daldatra.Agent.Startup.Shared;
using Daldatra.Shared.Abstractions.Device;
using Daldatra.Shared.Abstractions.Device.FileSystem;
using Daldatra.Shared.Abstractions.Device.Processes;
using Daldatra.Shared.Abstractions.Device.Windows;
using Daldatra.Shared.Abstractions.Device.Windows.Threading;
using Daldatra.Shared.DataContracts.Agent;
using Daldatra.Shared.DataContracts.Agent.EphemeralRpc;
using Daldatra.Shared.Primitives;
using Daldatra.WindowsHost;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;

namespace Daldatra.Tests.Persistent;

/// <summary>
/// The updater, the installer and the failed-updates list as the installer wiring joins them, on a
/// file system in memory, with doubles for the backend, the processes and the service.
/// </summary>
public class UpdateTests
{
    /// <summary>
    /// Doubles shared by the installer wiring and the tests; each test gets its own set.
    /// </summary>
    private readonly MockFileSystem _fileSystem = new();
    private readonly ManualTime _time = new();
    private readonly FakeProcesses _processes = new();
    private readonly FakeService _service = new();
    private readonly FakeBackend _backend = new();
    private readonly string _startupExe = new SystemEnvironment(new MockFileSystem()).StartupExe;
    /// <summary>
    /// Folder for the registry file and the event-wait files.
    /// </summary>
    private readonly string _stateDirectory = Directory.CreateTempSubdirectory().FullName;
    private readonly IServiceProvider _services;

    public UpdateTests()
    {
        // Shared configuration, then the doubles, then the installer services.
        var builder = Host.CreateApplicationBuilder();
        builder.AddSharedConfiguration(StartupMode.ServiceInstall);
        AddDoubles(builder);
        builder.AddInstallerServices();
        _services = builder.Build().Services;
    }

    /// <summary>
    /// Memory file system, hand-moved clock, recording process manager, service double,
    /// always-elevated checker, in-process semaphores, file text as version, and one fake for both
    /// HTTP and backend API.
    /// </summary>
    private void AddDoubles(HostApplicationBuilder builder) =>
        builder.Services.AddSingleton<IFileSystem>(_fileSystem)
            .AddSingleton<ISystemEnvironment>(new SystemEnvironment(_fileSystem))
            .AddSingleton<TimeProvider>(_time)
            .AddSingleton<IProcessManager>(_processes)
            .AddSingleton<IServiceController>(_service)
            .AddSingleton<IElevationChecker>(new Elevated())
            .AddSingleton<IRegistryAccessor>(new FileRegistry(Path.Combine(_stateDirectory, "registry.json")))
            .AddSingleton<IGlobalSemaphoreProvider>(new LocalSemaphores())
            .AddSingleton<IGlobalEventWaitProvider>(new FileGlobalEventWaitProvider(_stateDirectory))
            .AddSingleton<IFileVersionProvider>(new ContentVersions(_fileSystem))
            .AddSingleton<IHttpClientFactory>(_backend)
            .AddSingleton<IBackendApi>(_backend);

    [Fact]
    public async Task Updater_launches_the_installer_only_for_a_new_verified_build_that_has_not_failed_lately()
    {
        // The running exe is build 1; the backend advertises the hash of each build it is told to
        // serve.
        _fileSystem.AddFile(_startupExe, new MockFileData("build 1"));
        _fileSystem.AddDirectory(Path.GetTempPath());
        var updater = ActivatorUtilities.CreateInstance<PersistentAgentUpdater>(_services);
        var failedUpdates = _services.GetRequiredService<IFailedUpdatesManager>();

        // Advertised hash equals the running exe's, so nothing is downloaded or launched.
        _backend.Serve("build 1");
        await updater.EnsureLatestVersion(default);
        Assert.Empty(_processes.Started);

        // Hash of build 2 is advertised but other bytes are downloaded: the check fails, nothing
        // launches and the temporary exe is removed.
        _backend.Serve("build 2", downloadedContent: "tampered");
        await updater.EnsureLatestVersion(default);
        Assert.Empty(_processes.Started);
        Assert.Equal(1, _backend.Downloads);
        Assert.False(_fileSystem.File.Exists(PathHelpers.AgentExeTempPath));

        _backend.Serve("build 2");
        // Marked failed just now, so the update is skipped before downloading; Downloads stays 1.
        await failedUpdates.MarkUpdateAsFailed(Hash("build 2"), default);
        await updater.EnsureLatestVersion(default);
        Assert.Equal(1, _backend.Downloads);

        // Five hours on, the mark no longer blocks: downloaded, verified and started as "service
        // install".
        _time.Now += TimeSpan.FromHours(5);
        await updater.EnsureLatestVersion(default);
        Assert.Equal((PathHelpers.AgentExeTempPath, "service install"), Assert.Single(_processes.Started));
        Assert.Equal("build 2", _fileSystem.File.ReadAllText(PathHelpers.AgentExeTempPath));
    }

    [Fact]
    public async Task FailedUpdatesManager_skips_a_hash_for_five_hours_after_it_failed()
    {
        var failedUpdates = _services.GetRequiredService<IFailedUpdatesManager>();
        await failedUpdates.MarkUpdateAsFailed("AA", default);

        // 5 h minus 1 s after marking: AA still blocked, BB unaffected; at exactly 5 h AA is
        // allowed.
        _time.Now += TimeSpan.FromHours(5) - TimeSpan.FromSeconds(1);
        Assert.False(await failedUpdates.ShouldInstallUpdate("AA", default));
        Assert.True(await failedUpdates.ShouldInstallUpdate("BB", default));
        _time.Now += TimeSpan.FromSeconds(1);
        Assert.True(await failedUpdates.ShouldInstallUpdate("AA", default));
    }

    [Fact]
    public async Task Installer_puts_the_previous_exe_back_and_marks_the_build_failed_when_the_new_one_does_not_start()
    {
        // Running exe is build 2 and the installed one build 1, so Install copies build 2 over it.
        _fileSystem.AddFile(_startupExe, new MockFileData("build 2"));
        _fileSystem.AddFile(PathHelpers.AgentExeInstallPath, new MockFileData("build 1"));
        _fileSystem.AddFile(PathHelpers.ConfigFilePath, new MockFileData("{}"));
        // The first start fails; the retry after restoring build 1 succeeds because the flag is
        // one-shot.
        _service.FailNextStart = true;

        await _services.GetRequiredService<IPersistentAgentInstaller>().Install(default);

        Assert.Equal("build 1", _fileSystem.File.ReadAllText(PathHelpers.AgentExeInstallPath));
        Assert.False(_fileSystem.File.Exists(PathHelpers.AgentExeBackupPath));
        Assert.Equal(ServiceControllerStatus.Running, _service.Status);
        // Build 2 is now on the failed list.
        Assert.False(await _services.GetRequiredService<IFailedUpdatesManager>().ShouldInstallUpdate(Hash("build 2"), default));
    }

    [Fact]
    public async Task Installer_cancelled_after_replacing_the_exe_still_restores_it_and_restarts_the_service()
    {
        _fileSystem.AddFile(_startupExe, new MockFileData("build 2"));
        _fileSystem.AddFile(PathHelpers.AgentExeInstallPath, new MockFileData("build 1"));
        _fileSystem.AddFile(PathHelpers.ConfigFilePath, new MockFileData("{}"));
        using var cancellation = new CancellationTokenSource();
        // The token is cancelled during the start, after the exe was replaced.
        _service.CancelOnNextStart = cancellation;

        await _services.GetRequiredService<IPersistentAgentInstaller>().Install(cancellation.Token);

        // The restore still runs although the token is cancelled.
        Assert.Equal("build 1", _fileSystem.File.ReadAllText(PathHelpers.AgentExeInstallPath));
        Assert.Equal(ServiceControllerStatus.Running, _service.Status);
        Assert.False(await _services.GetRequiredService<IFailedUpdatesManager>().ShouldInstallUpdate(Hash("build 2"), default));
    }

    [Fact]
    public async Task Uninstall_stops_the_service_and_removes_the_installed_exe_and_its_uninstall_entry()
    {
        _fileSystem.AddFile(PathHelpers.AgentExeInstallPath, new MockFileData("build 1"));
        // Uninstall entry for the agent, so Uninstall has one to remove.
        AddUninstallEntry("1.0.0");

        await _services.GetRequiredService<IPersistentAgentInstaller>().Uninstall(default);

        Assert.Equal(ServiceControllerStatus.Stopped, _service.Status);
        Assert.False(_fileSystem.File.Exists(PathHelpers.AgentExeInstallPath));
        // The uninstall key has no subkeys left.
        Assert.Empty(_services.GetRequiredService<IRegistryAccessor>().LocalMachine.OpenSubKey(PathHelpers.UninstallRegistryKeyPath)!.GetSubKeyNames());
    }

    [Fact]
    public async Task Ephemeral_update_replaces_the_installed_exe_with_its_own_and_rolls_exe_and_version_back_when_the_service_does_not_start()
    {
        var builder = Host.CreateApplicationBuilder();
        // Ephemeral wiring; the new exe is looked up under /scripts.
        builder.AddSharedConfiguration(StartupMode.EphemeralRun);
        builder.Configuration["EphemeralAgentOptions:TormetixScriptPath"] = "/scripts";
        builder.Services.Configure<EphemeralAgentOptions>(builder.Configuration.GetSection(EphemeralAgentOptions.SectionKey));
        AddDoubles(builder);
        builder.AddEphemeralServices();
        var installer = builder.Build().Services.GetRequiredService<IAgentInstaller>();
        // Versions are file text here, so the installed exe is 1.0.0 and the one offered 2.0.0.
        _fileSystem.AddFile(PathHelpers.AgentExeInstallPath, new MockFileData("1.0.0"));
        _fileSystem.AddFile("/scripts/DaldaTra.Agent.Ephemeral.exe", new MockFileData("2.0.0"));
        AddUninstallEntry("1.0.0");

        var updated = await installer.Update();

        Assert.True(updated.IsSuccess, updated.Reason);
        Assert.Equal(new AgentInstallationDetails(true, true, true, "2.0.0", "2.0.0"), updated.Value);
        Assert.Equal("2.0.0", _fileSystem.File.ReadAllText(PathHelpers.AgentExeInstallPath));

        // A 3.0.0 exe whose service start fails: the start's exception propagates.
        _fileSystem.File.WriteAllText("/scripts/DaldaTra.Agent.Ephemeral.exe", "3.0.0");
        _service.FailNextStart = true;
        await Assert.ThrowsAsync<InvalidOperationException>(installer.Update);
        // Exe and detected version both stay at 2.0.0 after the failed attempt.
        Assert.Equal("2.0.0", _fileSystem.File.ReadAllText(PathHelpers.AgentExeInstallPath));
        Assert.Equal("2.0.0", installer.GetInstallationState().Value.DetectedInstalledVersion);
    }

    private void AddUninstallEntry(string version)
    {
        // The entry carries the agent's display name and the given version.
        using var entry = _services.GetRequiredService<IRegistryAccessor>().LocalMachine.CreateSubKey(PathHelpers.UninstallRegistryKeyPath + @"\DaldaTraAgent");
        entry.SetValue("DisplayName", PathHelpers.AgentRegistryDisplayName);
        entry.SetValue("DisplayVersion", version);
    }

    /// <summary>
    /// Uppercase hex SHA-256 of the UTF-8 text, the form the backend double advertises.
    /// </summary>
    private static string Hash(string content) => Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(content)));

    private sealed class ManualTime : TimeProvider
    {
        /// <summary>
        /// Starts at the real time; tests move it forward by hand.
        /// </summary>
        public DateTimeOffset Now { get; set; } = DateTimeOffset.UtcNow;
        public override DateTimeOffset GetUtcNow() => Now;
    }

    private sealed class LocalSemaphores : IGlobalSemaphoreProvider
    {
        /// <summary>
        /// Unnamed, process-local semaphore; the name is ignored and createdNew is always true.
        /// </summary>
        public Semaphore GetSecuredSemaphore(string name, int initialCount, int maximumCount, out bool createdNew)
        {
            createdNew = true;
            return new Semaphore(initialCount, maximumCount);
        }
    }

    /// <summary>
    /// A file's product version is its text.
    /// </summary>
    private sealed class ContentVersions(IFileSystem fileSystem) : IFileVersionProvider
    {
        /// <summary>
        /// Throws, so any call for full version info fails the test.
        /// </summary>
        public System.Diagnostics.FileVersionInfo GetFileVersionInfo(string filePath) => throw new NotSupportedException();
        /// <summary>
        /// The whole file text is the product version, e.g. "2.0.0".
        /// </summary>
        public OpResult<string?> GetFileProductVersion(string filePath) => OpResult.Ok<string?>(fileSystem.File.ReadAllText(filePath));
    }

    private sealed class Elevated : IElevationChecker
    {
        public bool IsAdministrator => true;
    }

    /// <summary>
    /// Answers the agent-hash call with the hash of one build, and its download with that build or
    /// other bytes.
    /// </summary>
    private sealed class FakeBackend : HttpMessageHandler, IBackendApi, IHttpClientFactory
    {
        /// <summary>
        /// Both empty until Serve is called.
        /// </summary>
        private string _build = "", _downloaded = "";
        public int Downloads { get; private set; }

        /// <summary>
        /// With no download content given, the download matches the build and passes the hash
        /// check.
        /// </summary>
        public void Serve(string build, string? downloadedContent = null) => (_build, _downloaded) = (build, downloadedContent ?? build);

        public Task<GetAgentSha256HashResponse> GetAgentSha256Hash(CancellationToken cancellationToken) =>
            Task.FromResult(new GetAgentSha256HashResponse { AgentSha256Hash = Hash(_build), DownloadUrl = "http://backend.test/agent" });

        /// <summary>
        /// Every client sends through this handler, so each request is counted.
        /// </summary>
        public HttpClient CreateClient(string name) => new(this);

        protected override Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
        {
            // Counted for every request, whatever its URL.
            Downloads++;
            return Task.FromResult(new HttpResponseMessage(HttpStatusCode.OK) { Content = new StringContent(_downloaded) });
        }
    }

    private sealed class FakeProcesses : IProcessManager
    {
        public List<(string, string)> Started { get; } = [];

        public IProcess Start(string filename, string arguments)
        {
            Started.Add((filename, arguments));
            // Records the start and hands back the test process itself; nothing is launched.
            return new ProcessWrapper(System.Diagnostics.Process.GetCurrentProcess());
        }

        public IProcess GetCurrentProcess() => new ProcessWrapper(System.Diagnostics.Process.GetCurrentProcess());
        public IProcess[] GetProcessesByName(string processName) => [];
        public Task<ProcessRunner> EnsureScriptExistsAndValidatedThenExecute(PowershellContext desiredContext, PowershellScript script, string scriptDir, string? additionalArgs = null) => throw new NotSupportedException();
        public Task<string> RunScript(string script, CancellationToken token = default, string scriptLanguage = "PowerShell", string? tmpScriptDirOverride = null, params string[] additionalArgs) => throw new NotSupportedException();
    }

    /// <summary>
    /// The agent service; when told to, its next start fails as a broken build's would, or is
    /// cancelled before the service runs.
    /// </summary>
    private sealed class FakeService : IServiceController, IService
    {
        public bool FailNextStart { get; set; }
        public CancellationTokenSource? CancelOnNextStart { get; set; }
        public string ServiceName => PathHelpers.AgentServiceName;
        public ServiceControllerStatus Status { get; private set; } = ServiceControllerStatus.Running;
        public IService[] GetServices() => [this];
        public void Stop() => Status = ServiceControllerStatus.Stopped;

        public void Start()
        {
            // One-shot: cleared before throwing, so the next start succeeds.
            if (FailNextStart)
            {
                FailNextStart = false;
                throw new InvalidOperationException("The service did not start.");
            }
            // Cancels and returns without setting Running, so the status stays as Stop left it.
            if (CancelOnNextStart is { } cancellation)
            {
                CancelOnNextStart = null;
                cancellation.Cancel();
                return;
            }
            Status = ServiceControllerStatus.Running;
        }

        /// <summary>
        /// Never waits: done if already at the status, cancelled if the token is, otherwise an
        /// immediate timeout.
        /// </summary>
        public Task WaitForStatusAsync(ServiceControllerStatus desiredStatus, TimeSpan timeout, CancellationToken cancellationToken = default) =>
            Status == desiredStatus ? Task.CompletedTask
            : cancellationToken.IsCancellationRequested ? Task.FromCanceled(cancellationToken)
            : throw new System.ServiceProcess.TimeoutException();

        public void Dispose()
        {
        }
    }
}
