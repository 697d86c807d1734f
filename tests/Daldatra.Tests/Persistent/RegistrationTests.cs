using System.IO.Abstractions.TestingHelpers;
using System.Net.Http.Json;
using System.Text.Json;
using System.Text.Json.Nodes;
using Daldatra.Agent.Configuration;
using Daldatra.Agent.Configuration.Options;
using Daldatra.Agent.Persistent;
using Daldatra.Agent.Persistent.Services;
using Daldatra.Agent.Startup.Shared;
using Daldatra.Shared.DataContracts.DeviceRegistration;
using Daldatra.Shared.Primitives;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions;

namespace Daldatra.Tests.Persistent;

/// <summary>
/// Uses the machine's agent folders, so it runs one at a time with the other MachineState tests.
/// </summary>
[Collection(nameof(MachineState))]
public class RegistrationTests : IDisposable
{
    public RegistrationTests()
    {
        // Creates the program data folder and clears any configuration left from an earlier run.
        Directory.CreateDirectory(PathHelpers.ProgramCADPath);
        File.Delete(PathHelpers.ConfigFilePath);
    }

    public void Dispose()
    {
        // Removes both files so the next test starts without them.
        File.Delete(PathHelpers.ConfigFilePath);
        File.Delete(PathHelpers.RegistrationFilePath);
    }

    [Fact]
    public async Task DeviceRegistrar_registers_by_challenge_and_keeps_the_issued_configuration()
    {
        await using var run = await AgentRun.StartBackendAsync();
        await File.WriteAllTextAsync(PathHelpers.RegistrationFilePath, await NewRegistrationJson(run));
        using var host = BuildInstallerHost(new ListLogger());

        // The 30-second token bounds the whole registration.
        var result = await ((IDeviceRegistrar)host.Services.GetRequiredService(typeof(IDeviceRegistrar))).RegisterDevice(new CancellationTokenSource(TimeSpan.FromSeconds(30)).Token);

        Assert.True(result.IsSuccess, result.Reason);
        // A successful registration consumes the registration file.
        Assert.False(File.Exists(PathHelpers.RegistrationFilePath));
        var saved = JsonSerializer.Deserialize<RegistrationInformation>(await File.ReadAllTextAsync(PathHelpers.ConfigFilePath))!;
        // The saved device id is one the backend recorded.
        Assert.True(saved.TryGetDeviceId(out var deviceId) && run.Backend.Devices.ContainsKey(deviceId));
        // The issued hub endpoint is the backend URL plus the hub route.
        Assert.Equal(new Uri(run.BackendUrl + BackendStandIn.BackendStandIn.AgentHubRoute), saved.AgentHubEndpoint);
    }

    [Theory]
    [InlineData("tampered key", "Backend Rejected registration")]
    [InlineData("no server", "Device Registration failed")]
    [InlineData("empty file", "Error while getting registration parameters")]
    public async Task DeviceRegistrar_failures_keep_the_registration_file_and_write_no_configuration(string fault, string expectedLog)
    {
        await using var run = await AgentRun.StartBackendAsync();
        var registration = JsonNode.Parse(await NewRegistrationJson(run))!;
        if (fault == "tampered key")
            registration["agentInstallerKey"] = Convert.ToBase64String(org.whispersystems.curve25519.Curve25519.getInstance("best").generateKeyPair().getPrivateKey());
        if (fault == "no server")
            registration["agentInstallerBackendAddress"] = "http://127.0.0.1:1/";
        await File.WriteAllTextAsync(PathHelpers.RegistrationFilePath, fault == "empty file" ? "" : registration.ToJsonString());
        var logger = new ListLogger();
        using var host = BuildInstallerHost(logger);
        using var cancellation = new CancellationTokenSource();

        var registering = ((IDeviceRegistrar)host.Services.GetRequiredService(typeof(IDeviceRegistrar))).RegisterDevice(cancellation.Token);
        // The test does not rely on the call returning by itself; it waits for the expected log
        // and then cancels.
        Assert.True(await Daldatra.Shared.Primitives.Helpers.WaitHelper.WaitForAsync(() => logger.Messages.Any(m => m.Contains(expectedLog)), TimeSpan.FromSeconds(30)));
        await cancellation.CancelAsync();

        Assert.False((await registering).IsSuccess);
        Assert.True(File.Exists(PathHelpers.RegistrationFilePath));
        Assert.False(File.Exists(PathHelpers.ConfigFilePath));
    }

    [Fact]
    public async Task RegistrationPersistence_derives_the_hub_endpoint_from_the_rekey_url_and_saves_it()
    {
        var fileSystem = new MockFileSystem();
        var persistence = new RegistrationPersistence(fileSystem, new StaticOptionsMonitor<DeveloperOptions>(new DeveloperOptions()), NullLogger<RegistrationPersistence>.Instance);
        // The configuration holds only a rekey endpoint; the hub endpoint must be derived from it.
        fileSystem.AddFile(PathHelpers.ConfigFilePath, """{ "DeviceId": "d", "ReKeyEndpoint": "https://portal.example:8443/plugins/api/v1/2/installer/agent-rekey/request" }""");

        var loaded = await persistence.GetConfigurationParameters();

        // Scheme, host and port are kept and the path is replaced: ...:8443/plugins/api/...
        // becomes ...:8443/hubs/v1/agent-hub.
        Assert.Equal(new Uri("https://portal.example:8443/hubs/v1/agent-hub"), loaded.Value.AgentHubEndpoint);
        // The derived endpoint is written back to the file.
        Assert.Contains("/hubs/v1/agent-hub", fileSystem.File.ReadAllText(PathHelpers.ConfigFilePath));

        fileSystem.File.WriteAllText(PathHelpers.ConfigFilePath, """{ "DeviceId": "d", "ReKeyEndpoint": "ftp://portal.example/rekey" }""");
        // A rekey URL with the ftp scheme yields a failure rather than an endpoint.
        Assert.False((await persistence.GetConfigurationParameters()).IsSuccess);
    }

    private static async Task<string> NewRegistrationJson(AgentRun run)
    {
        using var client = new HttpClient();
        // A POST with no body creates a new installer and answers its registration JSON.
        return await (await client.PostAsync(run.BackendUrl + "/stand-in/installers", null)).Content.ReadAsStringAsync();
    }

    private static IHost BuildInstallerHost(ILogger logger)
    {
        var builder = Host.CreateApplicationBuilder();
        // The same configuration and services as a service install.
        builder.AddSharedConfiguration(StartupMode.ServiceInstall);
        builder.Logging.AddProvider(new ListLoggerProvider(logger));
        builder.AddInstallerServices();
        return builder.Build();
    }
}
