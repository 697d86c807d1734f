using Daldatra.Agent.Configuration;
using Daldatra.Agent.Ephemeral;
using Daldatra.Agent.Persistent;
using Daldatra.Agent.Persistent.Services;
using Daldatra.Agent.Startup.Shared;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;

namespace Daldatra.Agent;

/// <summary>
/// The agent executable. The first arguments name the mode: "service run" (also what the service
/// control manager starts with no arguments), "service install", "service uninstall",
/// "remote-control …" and "ephemeral"; the rest is configuration.
/// </summary>
public static class Program
{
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
            case StartupMode.ServiceInstall:
            {
                builder.AddInstallerServices();
                using var host = builder.Build();
                await host.Services.GetRequiredService<IPersistentAgentInstaller>().Install(CancellationToken.None);
                return 0;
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
