using Daldatra.Agent.Configuration;
using Daldatra.Agent.Configuration.Options;
using Daldatra.Agent.Ephemeral;
using Daldatra.Agent.Ephemeral.Services;
using Daldatra.Agent.Persistent;
using Daldatra.Agent.Persistent.Services;
using Daldatra.Agent.Startup.Shared;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;

namespace Daldatra.Agent;

/// <summary>
/// The agent executable. The first arguments name the mode: "service run" (also what the service
/// control manager starts with no arguments), "service install", "service uninstall",
/// "remote-control …" and "ephemeral"; the rest is configuration.
/// </summary>
public static class Program
{
    /// <summary>
    /// The exit code of a "remote-control" start: that client is not part of this program.
    /// </summary>
    public const int RemoteControlClientMissingExitCode = 3;

    public static Task<int> Main(string[] args) => RunAsync(Host.CreateApplicationBuilder(args), args);

    /// <summary>
    /// Does all the wiring on the given builder, so a host may register its own services on it
    /// first; the shared registrations only add what is not registered yet.
    /// </summary>
    public static async Task<int> RunAsync(HostApplicationBuilder builder, string[] args)
    {
        var startupMode = ParseStartupMode(args);
        if (startupMode == StartupMode.None)
        {
            Console.Error.WriteLine($"Unknown command line: {string.Join(' ', args)}");
            Console.Error.WriteLine("Usage: Daldatra.Agent [service run | service install | service uninstall | remote-control … | ephemeral]");
            return 2;
        }

        builder.AddSharedConfiguration(startupMode);
        switch (startupMode)
        {
            case StartupMode.ServiceInstall or StartupMode.ServiceUninstall:
            {
                builder.AddInstallerServices();
                using var host = builder.Build();
                var installer = host.Services.GetRequiredService<IPersistentAgentInstaller>();
                await (startupMode == StartupMode.ServiceInstall ? installer.Install(CancellationToken.None) : installer.Uninstall(CancellationToken.None));
                return 0;
            }
            case StartupMode.EphemeralRun:
            {
                // The session's options come from configuration: arguments such as
                // --EphemeralAgentOptions:BackendAddress=… or DALDATRA_AGENT_EphemeralAgentOptions__… variables.
                var optionsSection = builder.Configuration.GetSection(EphemeralAgentOptions.SectionKey);
                var options = optionsSection.Get<EphemeralAgentOptions>()
                    ?? throw new InvalidOperationException($"The {EphemeralAgentOptions.SectionKey} configuration section is missing.");
                builder.Services.Configure<EphemeralAgentOptions>(optionsSection);
                builder.AddEphemeralServices(options.BackendAddress);
                using var host = builder.Build();
                await host.StartAsync();
                using (var connection = host.Services.GetRequiredService<IEphemeralRpcConnection>())
                {
                    await connection.RunAsync(host.Services.GetRequiredService<IHostApplicationLifetime>().ApplicationStopping);
                }
                await host.StopAsync();
                return 0;
            }
            case StartupMode.RemoteControl:
            {
                // The remote-control client that RemoteControlLauncher starts with this verb is a
                // separate remote-desktop program; its code is not part of this agent.
                using var host = builder.Build();
                host.Services.GetRequiredService<ILoggerFactory>().CreateLogger(typeof(Program)).LogError(
                    "The remote-control client is a separate program that is not part of this build; `{CommandLine}` cannot run here.", string.Join(' ', args));
                return RemoteControlClientMissingExitCode;
            }
            default:
            {
                builder.AddPersistentServices();
                builder.AddEphemeralServices();
                using var host = builder.Build();
                await host.RunAsync();
                return 0;
            }
        }
    }

    private static StartupMode ParseStartupMode(string[] args) => args switch
    {
        [] or ["service", "run", ..] => StartupMode.ServiceRun,
        ["service", "install", ..] => StartupMode.ServiceInstall,
        ["service", "uninstall", ..] => StartupMode.ServiceUninstall,
        ["remote-control", ..] => StartupMode.RemoteControl,
        ["ephemeral", ..] => StartupMode.EphemeralRun,
        [var first, ..] when first.StartsWith('-') => StartupMode.ServiceRun,
        _ => StartupMode.None,
    };
}
