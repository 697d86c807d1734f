using Daldatra.Agent.Ephemeral.Services;
using Daldatra.Backend.Web.Common.Contracts.V1;
using Daldatra.Shared.Abstractions.Device.Processes;
using Daldatra.Shared.DataContracts.Agent.EphemeralRpc;
using Daldatra.Shared.Primitives;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.SignalR;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;

namespace Daldatra.Tests.Ephemeral;

public class EphemeralRpcTests
{
    /// <summary>
    /// The backend's session endpoint: it only learns which connection is the agent.
    /// </summary>
    private class SessionHub(TaskCompletionSource<string> agentConnection) : Hub
    {
        public override Task OnConnectedAsync()
        {
            agentConnection.TrySetResult(Context.ConnectionId);
            return Task.CompletedTask;
        }
    }

    [Fact]
    public async Task The_backend_runs_a_script_and_reads_results_and_failures_through_the_session_connection()
    {
        var agentConnection = new TaskCompletionSource<string>(TaskCreationOptions.RunContinuationsAsynchronously);
        var builder = WebApplication.CreateSlimBuilder();
        builder.WebHost.UseUrls("http://127.0.0.1:0");
        builder.Services.AddSingleton(agentConnection);
        builder.Services.AddSignalR().AddMessagePackProtocol();
        await using var backend = builder.Build();
        backend.MapHub<SessionHub>("/" + EphemeralAgentRoutes.SessionEndpointBase);
        await backend.StartAsync();

        using var agent = await EphemeralAgent.StartAsync(new Uri(backend.Urls.First()));
        using var session = new CancellationTokenSource();
        using var connection = agent.Services.GetRequiredService<IEphemeralRpcConnection>();
        var run = connection.RunAsync(session.Token);
        var client = backend.Services.GetRequiredService<IHubContext<SessionHub>>().Clients.Client(await agentConnection.Task.WaitAsync(TimeSpan.FromSeconds(30)));

        var started = await client.InvokeAsync<OpResult<string>>(nameof(IEphemeralAgentRPC.StartScriptInvocation), PowershellContext.SYSTEM_CONTEXT, "", "'Hello over SignalR'", CancellationToken.None);
        Assert.True(started.IsSuccess);
        var output = await EphemeralAgent.ReadToEndAsync(async last =>
            (await client.InvokeAsync<OpResult<IReadOnlyList<IPowershellHostOutput>>>(nameof(IEphemeralAgentRPC.ReadScriptOutputBatch), started.Value, 5, last, CancellationToken.None)).Value, 5);
        Assert.Contains("Hello over SignalR", EphemeralAgent.Payload(output[0]));
        var hosts = await client.InvokeAsync<OpResult<IReadOnlyList<PowershellExecutionHostDto>>>(nameof(IEphemeralAgentRPC.GetPowershellExecutionHosts), CancellationToken.None);
        Assert.Contains(hosts.Value, host => host.PipeHostPID > 0);
        var unknown = await client.InvokeAsync<OpResult>(nameof(IEphemeralAgentRPC.AcknowledgeCompletedScriptExecution), Ulid.NewUlid().ToString(), CancellationToken.None);
        Assert.False(unknown.IsSuccess);
        Assert.StartsWith("No script execution", unknown.Reason);

        session.Cancel();
        await run.WaitAsync(TimeSpan.FromSeconds(30));
        await agent.StopAsync();
    }
}
