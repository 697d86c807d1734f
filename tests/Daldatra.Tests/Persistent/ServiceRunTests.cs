using System.IO.Abstractions.TestingHelpers;
using System.Text.Json;
using Daldatra.Agent.Persistent;
using Daldatra.Shared.DataContracts.DeviceRegistration;
using Daldatra.Shared.DataContracts.Signalr.AgentDtos;
using Daldatra.Shared.Primitives.Helpers;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;

namespace Daldatra.Tests.Persistent;

[Collection(nameof(MachineState))]
public class ServiceRunTests
{
    [Fact]
    public async Task ServiceRun_starts_every_hosted_service_creates_the_agent_session_and_checks_for_updates()
    {
        await using var run = await AgentRun.StartBackendAsync();
        var deviceId = Guid.NewGuid();
        await run.StartAgentAsync(["service", "run"], new()
        {
            ["Developer:UseMockDeviceRegistrar"] = "true",
            ["Developer:AgentDeviceId"] = deviceId.ToString(),
            ["Developer:AgentSignalrHubEndpoint"] = run.BackendUrl + BackendStandIn.BackendStandIn.AgentHubRoute,
        });

        Assert.True(await WaitHelper.WaitForAsync(() => run.Backend.CurrentAgentConnectionId is not null && run.Backend.AgentHashRequests > 0, TimeSpan.FromSeconds(30)));
        var hostedServices = run.Agent.GetServices<IHostedService>().Select(s => s.GetType().Name).ToList();
        Assert.Subset(hostedServices.ToHashSet(), new HashSet<string> { "RealtimeConnectionManager", "EphemeralConnectionManager", "PersistentAgentUpdateScheduler", "PowerShellExecutionHostPool", "PowerShellExecutionService" });
        var device = run.Backend.Devices[deviceId];
        Assert.Contains("TPM:NO_TPM;", device.HardwareIdentifier);
        Assert.False(string.IsNullOrWhiteSpace(device.OperatingSystemName));
    }

    [Fact]
    public async Task RekeyRequired_rekeys_saves_the_new_registration_and_connects_again()
    {
        await using var run = await AgentRun.StartBackendAsync();
        var deviceId = Guid.NewGuid();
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

        await run.StartAgentAsync(["service", "run"], new()
        {
            ["AgentHubEndpoint"] = hubEndpoint,
            ["Developer:DisableAgentUpdates"] = "true",
        }, services => services.AddSingleton<System.IO.Abstractions.IFileSystem>(fileSystem));

        Assert.True(await WaitHelper.WaitForAsync(() => run.Backend.CurrentAgentConnectionId is not null, TimeSpan.FromSeconds(30)));
        var sessions = run.Backend.Sessions.ToArray();
        Assert.Equal([AddAgentSessionResultType.RekeyRequired, AddAgentSessionResultType.Success], sessions.Select(s => s.Result));
        Assert.NotEqual(sessions[0].ConnectionId, sessions[1].ConnectionId);
        var saved = JsonSerializer.Deserialize<RegistrationInformation>(fileSystem.File.ReadAllText(PathHelpers.ConfigFilePath))!;
        Assert.Equal(new Uri(hubEndpoint), saved.AgentHubEndpoint);
        Assert.Equal(("board-1", deviceId.ToString()), (saved.BoardSerialNumber, saved.DeviceId));
    }
}

/// <summary>
/// Tests that use the machine's agent folders, or start an agent, run one at a time.
/// </summary>
[CollectionDefinition(nameof(MachineState))]
public class MachineState;
