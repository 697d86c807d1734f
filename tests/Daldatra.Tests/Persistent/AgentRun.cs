using Daldatra.BackendStandIn;
using Daldatra.Shared.Abstractions.Device.Windows;
using Daldatra.Shared.Abstractions.Device.Windows.Threading;
using Daldatra.WindowsHost;
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;

namespace Daldatra.Tests.Persistent;

/// <summary>
/// The backend stand-in on a free loopback port, and the agent started through Program.RunAsync
/// with the host stand-in's registrations, as on this machine.
/// </summary>
internal sealed class AgentRun : IAsyncDisposable
{
    private readonly WebApplication _backend;
    /// <summary>
    /// One temporary folder per run for the registry file and the semaphore and event files.
    /// </summary>
    private readonly string _stateDirectory = Directory.CreateTempSubdirectory().FullName;
    private Task<int>? _agentRun;
    private bool _backendStopped;

    private AgentRun(WebApplication backend) => _backend = backend;

    public BackendState Backend => _backend.Services.GetRequiredService<BackendState>();
    public string BackendUrl => _backend.Urls.First();
    public IServiceProvider Agent { get; private set; } = null!;
    public Task<int> AgentExit => _agentRun!;

    public static async Task<AgentRun> StartBackendAsync()
    {
        // Port 0 lets the OS pick a free port; BackendUrl reads the bound address once started.
        var backend = BackendStandIn.BackendStandIn.Build(["--urls", "http://127.0.0.1:0"]);
        await backend.StartAsync();
        return new AgentRun(backend);
    }

    /// <summary>
    /// Starts the agent with the given settings and arguments; the configure callback registers
    /// on the builder before the agent's own wiring, as the host stand-in does.
    /// </summary>
    public async Task StartAgentAsync(string[] args, Dictionary<string, string?> settings, Action<IServiceCollection>? configure = null)
    {
        var builder = Host.CreateApplicationBuilder(args);
        builder.Configuration.AddInMemoryCollection(settings);
        // File-backed registry, semaphores and events, all under this run's folder.
        builder.Services.AddSingleton<IRegistryAccessor>(new FileRegistry(Path.Combine(_stateDirectory, "registry.json")));
        builder.Services.AddSingleton<IGlobalSemaphoreProvider>(new FileGlobalSemaphoreProvider(_stateDirectory));
        builder.Services.AddSingleton<IGlobalEventWaitProvider>(new FileGlobalEventWaitProvider(_stateDirectory));
        // Runs before Program.RunAsync adds the agent's own registrations.
        configure?.Invoke(builder.Services);
        // Continuations run asynchronously, so the awaiting test does not continue on the host's
        // start path inside Probe.StartAsync.
        var started = new TaskCompletionSource<IServiceProvider>(TaskCreationOptions.RunContinuationsAsynchronously);
        // Probe hands the agent's service provider over once the host starts its hosted services.
        builder.Services.AddHostedService(services => new Probe(services, started));
        // Not awaited: the agent runs until stopped, and its exit code is AgentExit.
        _agentRun = Daldatra.Agent.Program.RunAsync(builder, args);
        // A start that takes over 60 seconds fails the test.
        Agent = await started.Task.WaitAsync(TimeSpan.FromSeconds(60));
    }

    public async ValueTask DisposeAsync()
    {
        // Only a run still going is stopped; one that already exited is left as it is.
        if (_agentRun is { IsCompleted: false })
        {
            Agent.GetRequiredService<IHostApplicationLifetime>().StopApplication();
            await _agentRun.WaitAsync(TimeSpan.FromSeconds(60));
        }
        await StopBackendAsync();
    }

    public async Task StopBackendAsync()
    {
        if (!_backendStopped)
        {
            // Set before disposing, so a later call, such as DisposeAsync after an explicit stop,
            // does nothing.
            _backendStopped = true;
            await _backend.DisposeAsync();
        }
    }

    private sealed class Probe(IServiceProvider services, TaskCompletionSource<IServiceProvider> started) : IHostedService
    {
        public Task StartAsync(CancellationToken cancellationToken)
        {
            // TrySetResult, so a second start does not throw.
            started.TrySetResult(services);
            return Task.CompletedTask;
        }

        public Task StopAsync(CancellationToken cancellationToken) => Task.CompletedTask;
    }
}
