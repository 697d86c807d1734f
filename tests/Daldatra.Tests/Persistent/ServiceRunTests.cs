using System.IO.Abstractions.TestingHelpers;
using System.Text.Json;
using Daldatra.Agent.Persistent;
using Daldatra.Agent.Persistent.Services;
using Daldatra.Shared.DataContracts.DeviceRegistration;
using Daldatra.Shared.DataContracts.Signalr.AgentDtos;
using Daldatra.Shared.Primitives.Helpers;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;

namespace Daldatra.Tests.Persistent;

/// <summary>
/// Starts real agents and uses the machine's folders, so runs one at a time.
/// </summary>
[Collection(nameof(MachineState))]
public class ServiceRunTests
{
    [Fact]
    public async Task ServiceRun_starts_every_hosted_service_creates_the_agent_session_and_checks_for_updates()
    {
        await using var run = await AgentRun.StartBackendAsync();
        var deviceId = Guid.NewGuid();
        await run.StartAgentAsync(["service", "run"], DevSettings(run, deviceId, disableAgentUpdates: false));

        // Updates are enabled here, so a hash request must arrive besides the hub connection.
        Assert.True(await WaitHelper.WaitForAsync(() => run.Backend.CurrentAgentConnectionId is not null && run.Backend.AgentHashRequests > 0, TimeSpan.FromSeconds(30)));
        var hostedServices = run.Agent.GetServices<IHostedService>().Select(s => s.GetType().Name).ToList();
        // Subset: these must be among the hosted services; others may be there too.
        Assert.Subset(hostedServices.ToHashSet(), new HashSet<string> { "RealtimeConnectionManager", "EphemeralConnectionManager", "PersistentAgentUpdateScheduler", "PowerShellExecutionHostPool", "PowerShellExecutionService" });
        var device = run.Backend.Devices[deviceId];
        // The hardware identifier sent to the backend must contain the no-TPM marker.
        Assert.Contains("TPM:NO_TPM;", device.HardwareIdentifier);
        Assert.False(string.IsNullOrWhiteSpace(device.OperatingSystemName));
    }

    [Fact]
    public async Task The_backend_runs_a_script_in_the_ephemeral_session_the_hub_created()
    {
        await using var run = await AgentRun.StartBackendAsync();
        await run.StartAgentAsync(["service", "run"], DevSettings(run));

        // Name=World binds the param; each output line comes back ending in a newline.
        Assert.Equal("Hello World\nSecond line\n", await RunScriptThroughBackend(run, "param($Name)\n\"Hello $Name\"\n'Second line'", "Name=World"));
    }

    [Fact]
    public async Task BackendIgnoring_ends_the_ephemeral_session_loop()
    {
        await using var run = await AgentRun.StartBackendAsync();
        // Set before the agent starts, so its first ephemeral session is already ignored.
        run.Backend.IgnoreEphemeralSessions = true;
        await run.StartAgentAsync(["service", "run"], DevSettings(run));

        var manager = run.Agent.GetServices<IHostedService>().OfType<EphemeralConnectionManager>().Single();
        // The manager's ExecuteTask completing shows the session loop ended; 30 seconds at most.
        await manager.ExecuteTask!.WaitAsync(TimeSpan.FromSeconds(30));
        // No ephemeral connection remains on the backend.
        Assert.Null(run.Backend.CurrentEphemeralConnectionId);
    }

    [Fact]
    public async Task EphemeralRun_serves_the_backend_with_its_options_from_the_command_line_until_the_session_ends()
    {
        await using var run = await AgentRun.StartBackendAsync();
        // The backend address comes from the command line; the other options come from settings.
        await run.StartAgentAsync(["ephemeral", "--EphemeralAgentOptions:BackendAddress", run.BackendUrl], new()
        {
            ["EphemeralAgentOptions:SessionId"] = Guid.NewGuid().ToString(),
            ["EphemeralAgentOptions:AgentInstanceId"] = "test",
            ["EphemeralAgentOptions:ProviderAgentId"] = "1",
            ["EphemeralAgentOptions:TormetixScriptPath"] = Path.Combine(Path.GetTempPath(), "daldatra-ephemeral-run"),
        });

        Assert.Equal("2\n", await RunScriptThroughBackend(run, "1 + 1"));
        // Ending the backend ends the session; the agent then must exit with code 0.
        await run.StopBackendAsync();
        Assert.Equal(0, await run.AgentExit.WaitAsync(TimeSpan.FromSeconds(30)));
    }

    [Fact]
    public async Task The_hub_runs_scripts_remote_control_and_chat_on_the_agent_and_the_agent_starts_a_pending_session()
    {
        await using var run = await AgentRun.StartBackendAsync();
        using var client = new HttpClient { BaseAddress = new Uri(run.BackendUrl) };
        // A pending remote control is queued before the agent starts; the wait below sees it
        // cleared once the agent has started it.
        await client.PostAsync("/stand-in/pending-remote-control", null);
        await run.StartAgentAsync(["service", "run"], DevSettings(run));
        Assert.True(await WaitHelper.WaitForAsync(() => run.Backend.CurrentAgentConnectionId is not null && run.Backend.PendingRemoteControl is null, TimeSpan.FromSeconds(30)));

        async Task<string> Post(string path, string body = "") => await (await client.PostAsync(path, new StringContent(body))).Content.ReadAsStringAsync();
        // The script is evaluated, so 1 + 1 comes back as 2.
        Assert.Equal("PowerShell 2", await Post("/stand-in/agent/run-script?language=PowerShell", "\"PowerShell $(1 + 1)\""));
        // Shell arithmetic expansion, so 2 + 3 comes back as 5.
        Assert.Equal("shell 5", await Post("/stand-in/agent/run-script?language=Shell", "echo shell $((2 + 3))"));
        var started = DateTime.UtcNow;
        // With a 2-second timeout only output from before it comes back; "finished" never does.
        Assert.Equal("started", await Post("/stand-in/agent/run-script?language=Shell&timeoutSeconds=2", "echo started; sleep 30; echo finished"));
        // At least the 2-second timeout elapsed, but far less than the 30-second sleep.
        Assert.InRange(DateTime.UtcNow - started, TimeSpan.FromSeconds(2), TimeSpan.FromSeconds(20));
        // The launcher needs Windows to start the client; here it answers its failure result.
        Assert.Contains("Windows Principal functionality is not supported", await Post("/stand-in/agent/remote-control"));
        // Both viewer names are passed; the same failure result is expected.
        Assert.Contains("Windows Principal functionality is not supported", await Post("/stand-in/agent/restart-remote-control?viewers=a,b"));
        Assert.Contains("Windows Principal functionality is not supported", await Post("/stand-in/agent/chat"));
    }

    [Fact]
    public async Task RekeyRequired_rekeys_saves_the_new_registration_and_connects_again()
    {
        await using var run = await AgentRun.StartBackendAsync();
        var deviceId = Guid.NewGuid();
        // The backend answers this device's first session with RekeyRequired.
        run.Backend.RekeyRequired[deviceId] = true;
        var hubEndpoint = run.BackendUrl + BackendStandIn.BackendStandIn.AgentHubRoute;
        var fileSystem = new MockFileSystem();
        fileSystem.AddFile(PathHelpers.ConfigFilePath, JsonSerializer.Serialize(new RegistrationInformation
        {
            DeviceId = deviceId.ToString(),
            AgentHubEndpoint = new Uri(hubEndpoint + "?stale=1"),
            ReKeyEndpoint = $"{run.BackendUrl}/plugins/api/v1/3/installer/agent-rekey/request",
            BoardSerialNumber = "board-1",
        }));

        // The mock file system replaces the real one, so the registration is read from and saved
        // to memory.
        await run.StartAgentAsync(["service", "run"], new()
        {
            ["AgentHubEndpoint"] = hubEndpoint,
            ["Developer:DisableAgentUpdates"] = "true",
        }, services => services.AddSingleton<System.IO.Abstractions.IFileSystem>(fileSystem));

        Assert.True(await WaitHelper.WaitForAsync(() => run.Backend.CurrentAgentConnectionId is not null, TimeSpan.FromSeconds(30)));
        var sessions = run.Backend.Sessions.ToArray();
        // First session asks for a rekey, the second succeeds, on a new connection.
        Assert.Equal([AddAgentSessionResultType.RekeyRequired, AddAgentSessionResultType.Success], sessions.Select(s => s.Result));
        Assert.NotEqual(sessions[0].ConnectionId, sessions[1].ConnectionId);
        var saved = JsonSerializer.Deserialize<RegistrationInformation>(fileSystem.File.ReadAllText(PathHelpers.ConfigFilePath))!;
        // The saved endpoint is the clean one, without ?stale=1.
        Assert.Equal(new Uri(hubEndpoint), saved.AgentHubEndpoint);
        // Board serial and device id survive the rekey.
        Assert.Equal(("board-1", deviceId.ToString()), (saved.BoardSerialNumber, saved.DeviceId));
    }

    /// <summary>
    /// Developer mode: the agent's own development registrar, with the stand-in's hub.
    /// </summary>
    private static Dictionary<string, string?> DevSettings(AgentRun run, Guid? deviceId = null, bool disableAgentUpdates = true) => new()
    {
        ["Developer:UseMockDeviceRegistrar"] = "true",
        ["Developer:AgentDeviceId"] = (deviceId ?? Guid.NewGuid()).ToString(),
        ["Developer:AgentSignalrHubEndpoint"] = run.BackendUrl + BackendStandIn.BackendStandIn.AgentHubRoute,
        ["Developer:DisableAgentUpdates"] = disableAgentUpdates.ToString(),
    };

    /// <summary>
    /// Waits for the agent's ephemeral session, then runs the script through the stand-in's
    /// endpoint, which starts it, reads its output to the end and acknowledges it.
    /// </summary>
    private static async Task<string> RunScriptThroughBackend(AgentRun run, string script, string query = "")
    {
        Assert.True(await WaitHelper.WaitForAsync(() => run.Backend.CurrentEphemeralConnectionId is not null, TimeSpan.FromSeconds(30)));
        using var client = new HttpClient();
        using var response = await client.PostAsync($"{run.BackendUrl}/stand-in/ephemeral/scripts?{query}", new StringContent(script));
        return await response.Content.ReadAsStringAsync();
    }
}

/// <summary>
/// Tests that use the machine's agent folders, or start an agent, run one at a time.
/// </summary>
[CollectionDefinition(nameof(MachineState))]
public class MachineState;
