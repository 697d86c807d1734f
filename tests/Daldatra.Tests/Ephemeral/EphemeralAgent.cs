using Daldatra.Agent.Configuration;
using Daldatra.Agent.Configuration.Options;
using Daldatra.Agent.Ephemeral;
using Daldatra.Agent.Startup.Shared;
using Daldatra.Shared.Abstractions.Device.Processes;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;

namespace Daldatra.Tests.Ephemeral;

/// <summary>
/// The ephemeral agent as the program starts it: shared configuration, AddEphemeralServices and
/// EphemeralAgentOptions from its configuration section; scripts go to one temporary directory.
/// </summary>
internal static class EphemeralAgent
{
    public static async Task<IHost> StartAsync(Uri? backendAddress = null)
    {
        var builder = Host.CreateApplicationBuilder();
        builder.AddSharedConfiguration(StartupMode.EphemeralRun);
        builder.Configuration.AddInMemoryCollection(new Dictionary<string, string?>
        {
            ["EphemeralAgentOptions:BackendAddress"] = (backendAddress ?? new Uri("http://127.0.0.1/")).ToString(),
            ["EphemeralAgentOptions:SessionId"] = Guid.NewGuid().ToString(),
            ["EphemeralAgentOptions:AgentInstanceId"] = Ulid.NewUlid().ToString(),
            ["EphemeralAgentOptions:ProviderAgentId"] = "7",
            ["EphemeralAgentOptions:TormetixScriptPath"] = Path.Combine(Path.GetTempPath(), "daldatra-ephemeral-tests"),
        });
        builder.Services.Configure<EphemeralAgentOptions>(builder.Configuration.GetSection(EphemeralAgentOptions.SectionKey));
        builder.AddEphemeralServices();
        var host = builder.Build();
        await host.StartAsync();
        return host;
    }

    /// <summary>
    /// Reads batches of at most maxBatchSize items, each after the last index read, up to the End
    /// item.
    /// </summary>
    public static async Task<List<IPowershellHostOutput>> ReadToEndAsync(Func<uint?, Task<IReadOnlyList<IPowershellHostOutput>>> readBatch, int maxBatchSize)
    {
        var output = new List<IPowershellHostOutput>();
        using var timeout = new CancellationTokenSource(TimeSpan.FromSeconds(60));
        while (output.LastOrDefault() is not PowershellHostOutputEnd)
        {
            var batch = await readBatch(output.LastOrDefault()?.Index);
            Assert.InRange(batch.Count, 0, maxBatchSize);
            output.AddRange(batch);
            if (batch.Count == 0) await Task.Delay(50, timeout.Token);
        }
        return output;
    }

    public static async Task Eventually(Func<Task<bool>> condition)
    {
        for (var deadline = DateTime.UtcNow.AddSeconds(30); !await condition(); await Task.Delay(50))
            Assert.True(DateTime.UtcNow < deadline, "The condition did not come true in time.");
    }

    public static string Payload(IPowershellHostOutput output) => Assert.IsType<PowershellHostOutputContent>(output).Payload;
}
