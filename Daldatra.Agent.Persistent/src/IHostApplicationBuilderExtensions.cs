using Daldatra.Agent.Configuration.Options;
using Daldatra.Agent.Persistent.Resilience;
using Daldatra.Agent.Persistent.Services;
using Daldatra.Agent.Persistent.Services.Stubs;
using Daldatra.Agent.Startup.Shared;
using Daldatra.Shared.Configuration.InMemory;
using Daldatra.Shared.Primitives;
using Microsoft.AspNetCore.SignalR.Client;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Polly;

namespace Daldatra.Agent.Persistent;
public static class IHostApplicationBuilderExtensions
{
    public static IHostApplicationBuilder AddInstallerServices(this IHostApplicationBuilder appBuilder)
    {
        // Installer and persistent modes share the same shared and persistent-shared
        // registrations; only the installer singleton differs.
        appBuilder.AddSharedServices();
        var svc = appBuilder.Services;
        appBuilder.AddPersistentSharedServices();
        svc.AddSingleton<IPersistentAgentInstaller, PersistentAgentInstaller>();
        return appBuilder;
    }

    public static IHostApplicationBuilder AddPersistentServices(this IHostApplicationBuilder appBuilder)
    {
        appBuilder.AddSharedServices();
        appBuilder.AddPersistentSharedServices();

        // Binds the whole configuration root, so the JSON files and any in-memory values added by
        // AddPersistentSharedServices must already be registered; startup fails here if binding
        // yields null.
        var configOptions = appBuilder.Configuration.Get<PersistentAgentConfigOptions>()
            ?? throw new InvalidOperationException("Failed to obtain persistent agent config options.");

        // Startup is aborted when no usable server origin can be derived, since the backend client
        // and hub connection both depend on it.
        if (!configOptions.TryGetServerOrigin(out var serverOrigin))
        {
            throw new InvalidOperationException("Failed to obtain backend server origin from persistent agent config options.");
        }

        appBuilder.AddBackendApiClient(serverOrigin);
        appBuilder.AddInMemoryConfiguration<EphemeralAgentOptions>(nameof(EphemeralAgentOptions));

        appBuilder.Services.AddSingleton<IAgentHubConnection, AgentHubConnection>();
        appBuilder.Services.AddSingleton<IRemoteControlLauncher, RemoteControlLauncher>();
        appBuilder.Services.AddSingleton<IPersistentAgentUpdater, PersistentAgentUpdater>();
        appBuilder.Services.AddHostedService<RealtimeConnectionManager>();
        appBuilder.Services.AddHostedService<EphemeralConnectionManager>();
        appBuilder.Services.AddHostedService<PersistentAgentUpdateScheduler>();

        appBuilder.Services.AddTransient<IHubConnectionBuilder, HubConnectionBuilder>();
        // Registers a factory that resolves the transient builder each time, so every call yields
        // a fresh IHubConnectionBuilder rather than one shared instance.
        appBuilder.Services.AddSingleton<Func<IHubConnectionBuilder>>(sp => sp.GetRequiredService<IHubConnectionBuilder>);

        appBuilder.Services.AddHttpClient<IBackendApiClient, BackendApiClient>();
        appBuilder.Services
            .AddResiliencePipeline(EphemeralReconnectPolicy.Key, EphemeralReconnectPolicy.BuildPolicy)
            .AddResilienceEnricher();


        return appBuilder;
    }

    private static IHostApplicationBuilder AddPersistentSharedServices(this IHostApplicationBuilder appBuilder)
    {
        var svc = appBuilder.Services;
        // When the Developer section is absent, devOptions is null and the real registrar and JSON
        // files are used.
        var devOptions = appBuilder.Configuration.GetSection(DeveloperOptions.SectionKey).Get<DeveloperOptions>();
        if (devOptions?.UseMockDeviceRegistrar == true)
        {
            // Developer values are added as a later configuration source, so they take precedence
            // over earlier sources for AgentHubEndpoint and DeviceId.
            appBuilder.Configuration.AddInMemoryCollection(new Dictionary<string, string>
            {
                ["AgentHubEndpoint"] = $"{devOptions.AgentSignalrHubEndpoint ?? AppConstants.DevAgentSignalrHubEndpoint}",
                ["DeviceId"] = devOptions.AgentDeviceId
            });

            svc.AddSingleton<IDeviceRegistrar, DevDeviceRegistrar>();
            svc.AddSingleton<IRegistrationPersistence, DevRegistrationPersistence>();
        }
        else
        {
            // Both files are optional so a fresh install with no config or registration yet still
            // starts; reloadOnChange lets edits to them reach monitored options without a restart.
            // A file that does not parse, such as an empty registration.json, is left to the
            // registrar and persistence, which report it, instead of failing the start.
            appBuilder.Configuration.SetFileLoadExceptionHandler(context => context.Ignore = true);
            appBuilder.Configuration.AddJsonFile(PathHelpers.ConfigFilePath, optional: true, reloadOnChange: true);
            appBuilder.Configuration.AddJsonFile(PathHelpers.RegistrationFilePath, optional: true, reloadOnChange: true);
            svc.AddSingleton<IDeviceRegistrar, DeviceRegistrar>();
            svc.AddSingleton<IRegistrationPersistence, RegistrationPersistence>();
        }

        // Uses the builder's configuration, so options reflect whichever files or in-memory values
        // were added above.
        appBuilder.Services.Configure<PersistentAgentConfigOptions>(appBuilder.Configuration);
        svc.AddSingleton<IHardwareIdentifier, HardwareIdentifier>();
        svc.AddSingleton<ISystemDetailsProvider, SystemDetailsProvider>();
        svc.AddSingleton<IFailedUpdatesManager, FailedUpdatesManager>();
        svc.AddResiliencePipeline(PersistentAgentInstallerIoPolicy.Key, c => PersistentAgentInstallerIoPolicy.BuildPolicy(c))
            .AddResilienceEnricher();
        return appBuilder;
    }
}
