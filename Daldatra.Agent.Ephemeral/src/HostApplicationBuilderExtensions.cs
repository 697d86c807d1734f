using System;
using Daldatra.Agent.Ephemeral.Services;
using Daldatra.Agent.Ephemeral.Resilience;
using Daldatra.Agent.Ephemeral.Services.PowerShellExecutionHost;
using Daldatra.Agent.Startup.Shared;
using Daldatra.Shared.Configuration.InMemory;
using Daldatra.Shared.DataContracts.Agent;
using Daldatra.Shared.DataContracts.Agent.EphemeralRpc;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Options;
using Polly;
using Polly.Registry;
using Daldatra.Agent.Configuration.Options;
using Daldatra.Shared.Services;

namespace Daldatra.Agent.Ephemeral;

/// <summary>
/// Wires up the ephemeral helper's services, options and resilience pipelines on the given builder.
/// </summary>
public static class HostApplicationBuilderExtensions
{
    public static IHostApplicationBuilder AddEphemeralServices(
        this IHostApplicationBuilder appBuilder,
        Uri? tormetixBackendBaseUrl = null)
    {
        appBuilder.AddSharedServices();
        // The backend API client is registered only when a base URL is passed, so callers that
        // never contact the backend can leave it null.
        if (tormetixBackendBaseUrl != null) appBuilder.AddBackendApiClient(tormetixBackendBaseUrl);

        // Feature options come from the "AgentFeatureOptions" in-memory section and pool options
        // from the "PowerShellExecutionHostPool" configuration section.
        appBuilder.AddInMemoryConfiguration<AgentFeatureOptions>(
            configurationSectionKey: "AgentFeatureOptions");
        appBuilder.Services.Configure<PowerShellExecutionHostPoolOptions>(
            appBuilder.Configuration.GetSection("PowerShellExecutionHostPool"));

        appBuilder.Services
            .AddSingleton<IPowerShellScriptStore, PowerShellScriptStore>()
            .AddTransient<IPowerShellExecutionHost, PowerShellExecutionHost>()
            .AddTransient<IPowerShellScriptExecutor, PowerShellScriptExecutor>()
            .AddTransient<IEphemeralRpcConnection, EphemeralRpcConnection>()
            .AddSingleton<IAgentInstaller, AgentInstaller>()
            .AddHostedService<IPowerShellExecutionHostPool, PowerShellExecutionHostPool>()
            .AddTransient<IEphemeralAgentRPC, EphemeralAgentRPCHandler>()
            .AddHostedService<IPowerShellExecutionService, PowerShellExecutionService>()
            .AddResiliencePipeline(AgentInstallerFileCopyPolicy.Key, AgentInstallerFileCopyPolicy.BuildPolicy)
            .AddResiliencePipeline(AgentPowershellExecutionHostInitPolicy.Key, AgentPowershellExecutionHostInitPolicy.BuildPolicy)
            .AddResilienceEnricher();

        return appBuilder;
    }
}
