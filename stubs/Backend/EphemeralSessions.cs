using System.Security;
using System.Xml.Linq;
using Daldatra.Agent.Ephemeral.Services;
using Daldatra.Backend.Web.Common.Contracts.V1;
using Daldatra.Shared.Abstractions.Device.Processes;
using Daldatra.Shared.DataContracts.Agent.EphemeralRpc;
using Daldatra.Shared.DataContracts.WindowsRegistry;
using Daldatra.Shared.Primitives;
using Microsoft.AspNetCore.SignalR;

namespace Daldatra.BackendStandIn;

/// <summary>
/// The ephemeral side of the backend stand-in: the session endpoint the agent connects to, and
/// HTTP endpoints under /stand-in/ephemeral that call the connected agent's ephemeral RPC.
/// </summary>
public class EphemeralSessionHub(BackendState state, ILogger<EphemeralSessionHub> logger) : Hub
{
    public override Task OnConnectedAsync()
    {
        state.CurrentEphemeralConnectionId = Context.ConnectionId;
        logger.LogInformation("Ephemeral session {SessionId} connected: agent instance {AgentInstanceId}.", Context.GetHttpContext()?.Request.RouteValues["ephemeralSessionId"], Context.GetHttpContext()?.Request.RouteValues["agentInstanceId"]);
        return Task.CompletedTask;
    }
}

public static class EphemeralSessions
{
    private const RegistryViewDto View = RegistryViewDto.Registry64;

    public static void Map(WebApplication app)
    {
        app.MapHub<EphemeralSessionHub>("/" + EphemeralAgentRoutes.SessionEndpointBase);

        var ephemeral = app.MapGroup("/stand-in/ephemeral");
        // The query's other parameters become the script's parameters.
        ephemeral.MapPost("/scripts", async (HttpRequest request, IHubContext<EphemeralSessionHub> hub, BackendState state, bool detach = false) =>
        {
            var agent = Agent(hub, state);
            var script = await new StreamReader(request.Body).ReadToEndAsync();
            var parameters = request.Query.Where(q => q.Key != "detach").ToDictionary(q => q.Key, q => q.Value.ToString());
            var started = await agent.InvokeAsync<OpResult<string>>(nameof(IEphemeralAgentRPC.StartScriptInvocation), PowershellContext.SYSTEM_CONTEXT, CliXmlHashtable(parameters), script, CancellationToken.None);
            if (!started.IsSuccess || detach)
            {
                return Answer(started);
            }
            return Results.Text(await ReadToEndAndAcknowledge(agent, started.Value));
        });
        ephemeral.MapGet("/scripts/{executionId}", async (string executionId, IHubContext<EphemeralSessionHub> hub, BackendState state) =>
            Results.Text(await ReadToEndAndAcknowledge(Agent(hub, state), executionId)));
        ephemeral.MapPost("/scripts/{executionId}/cancel", async (string executionId, IHubContext<EphemeralSessionHub> hub, BackendState state) =>
            Answer(await Agent(hub, state).InvokeAsync<OpResult>(nameof(IEphemeralAgentRPC.CancelScriptExecution), executionId, CancellationToken.None)));
        ephemeral.MapGet("/hosts", async (IHubContext<EphemeralSessionHub> hub, BackendState state) =>
            Answer(await Agent(hub, state).InvokeAsync<OpResult<IReadOnlyList<PowershellExecutionHostDto>>>(nameof(IEphemeralAgentRPC.GetPowershellExecutionHosts), CancellationToken.None)));
        ephemeral.MapGet("/installation", async (IHubContext<EphemeralSessionHub> hub, BackendState state) =>
            Answer(await Agent(hub, state).InvokeAsync<OpResult<AgentInstallationDetails>>(nameof(IEphemeralAgentRPC.GetInstallationState), CancellationToken.None)));
        ephemeral.MapPost("/install", async (IHubContext<EphemeralSessionHub> hub, BackendState state) =>
            Answer(await Agent(hub, state).InvokeAsync<OpResult>(nameof(IEphemeralAgentRPC.Install), CancellationToken.None)));
        ephemeral.MapPost("/update", async (IHubContext<EphemeralSessionHub> hub, BackendState state) =>
            Answer(await Agent(hub, state).InvokeAsync<OpResult<AgentInstallationDetails>>(nameof(IEphemeralAgentRPC.Update), CancellationToken.None)));
        ephemeral.MapPost("/uninstall", async (IHubContext<EphemeralSessionHub> hub, BackendState state) =>
            Answer(await Agent(hub, state).InvokeAsync<OpResult>(nameof(IEphemeralAgentRPC.Uninstall), CancellationToken.None)));

        ephemeral.MapGet("/registry", async (string path, IHubContext<EphemeralSessionHub> hub, BackendState state) =>
        {
            var agent = Agent(hub, state);
            var subKeys = await agent.InvokeAsync<OpResult<IReadOnlyList<RegistryKeyDto>>>(nameof(IEphemeralAgentRPC.GetSubKeys), View, path, CancellationToken.None);
            var values = await agent.InvokeAsync<OpResult<IReadOnlyList<RegistryValueDto>>>(nameof(IEphemeralAgentRPC.GetValues), View, path, CancellationToken.None);
            return Results.Json(new { subKeys = subKeys.Value, values = values.Value, reason = subKeys.Reason });
        });
        ephemeral.MapGet("/registry/base-keys", async (IHubContext<EphemeralSessionHub> hub, BackendState state) =>
            Answer(await Agent(hub, state).InvokeAsync<OpResult<IReadOnlyList<RegistryKeyDto>>>(nameof(IEphemeralAgentRPC.GetBaseKeys), View, CancellationToken.None)));
        ephemeral.MapPost("/registry/key", async (string path, string name, IHubContext<EphemeralSessionHub> hub, BackendState state) =>
            Answer(await Agent(hub, state).InvokeAsync<OpResult<RegistryKeyDto>>(nameof(IEphemeralAgentRPC.CreateSubKey), View, path, name, CancellationToken.None)));
        ephemeral.MapPost("/registry/key/rename", async (string path, string newName, IHubContext<EphemeralSessionHub> hub, BackendState state) =>
            Answer(await Agent(hub, state).InvokeAsync<OpResult>(nameof(IEphemeralAgentRPC.RenameKey), View, path, newName, CancellationToken.None)));
        ephemeral.MapDelete("/registry/key", async (string path, IHubContext<EphemeralSessionHub> hub, BackendState state, bool recursive = false) =>
            Answer(await Agent(hub, state).InvokeAsync<OpResult>(nameof(IEphemeralAgentRPC.DeleteKey), View, path, recursive, true, CancellationToken.None)));
        ephemeral.MapPut("/registry/value", async (string path, string name, string value, IHubContext<EphemeralSessionHub> hub, BackendState state, RegistryValueKindDto kind = RegistryValueKindDto.String) =>
            Answer(await Agent(hub, state).InvokeAsync<OpResult>(nameof(IEphemeralAgentRPC.SetValue), View, path, name, kind == RegistryValueKindDto.DWord ? int.Parse(value) : value, kind, CancellationToken.None)));
        ephemeral.MapPost("/registry/value/rename", async (string path, string name, string newName, IHubContext<EphemeralSessionHub> hub, BackendState state) =>
            Answer(await Agent(hub, state).InvokeAsync<OpResult>(nameof(IEphemeralAgentRPC.RenameValue), View, path, name, newName, CancellationToken.None)));
        ephemeral.MapDelete("/registry/value", async (string path, string name, IHubContext<EphemeralSessionHub> hub, BackendState state) =>
            Answer(await Agent(hub, state).InvokeAsync<OpResult>(nameof(IEphemeralAgentRPC.DeleteValue), View, path, name, true, CancellationToken.None)));
        ephemeral.MapGet("/registry/search", async (string path, string pattern, IHubContext<EphemeralSessionHub> hub, BackendState state) =>
            Answer(await Agent(hub, state).InvokeAsync<OpResult<IReadOnlyList<RegistrySearchResultDto>>>(nameof(IEphemeralAgentRPC.SearchRegistry),
                new RegistrySearchRequestDto { StartKeyPath = path, SearchPattern = pattern, Targets = RegistrySearchTargets.SearchKeys | RegistrySearchTargets.SearchValueNames | RegistrySearchTargets.SearchValueData }, CancellationToken.None)));
    }

    private static ISingleClientProxy Agent(IHubContext<EphemeralSessionHub> hub, BackendState state) =>
        hub.Clients.Client(state.CurrentEphemeralConnectionId ?? throw new InvalidOperationException("No ephemeral session is connected."));

    private static IResult Answer(OpResult result) => Results.Json(new { result.IsSuccess, result.Reason });

    private static IResult Answer<T>(OpResult<T> result) => Results.Json(new { result.IsSuccess, result.Reason, result.Value });

    /// <summary>
    /// Reads the output in batches after the last index read, up to the End item, acknowledges
    /// the execution, and gives the text of each output object, one per line.
    /// </summary>
    private static async Task<string> ReadToEndAndAcknowledge(ISingleClientProxy agent, string executionId)
    {
        var lines = new List<string>();
        uint? lastIndex = null;
        for (var end = false; !end;)
        {
            var batch = await agent.InvokeAsync<OpResult<IReadOnlyList<IPowershellHostOutput>>>(nameof(IEphemeralAgentRPC.ReadScriptOutputBatch), executionId, 50, lastIndex, CancellationToken.None);
            if (!batch.IsSuccess)
            {
                return batch.Reason;
            }
            foreach (var item in batch.Value)
            {
                lastIndex = item.Index;
                end |= item is PowershellHostOutputEnd;
                if (item is PowershellHostOutputContent content)
                {
                    lines.Add(TextOf(content.Payload));
                }
            }
            if (batch.Value.Count == 0)
            {
                await Task.Delay(100);
            }
        }
        await agent.InvokeAsync<OpResult>(nameof(IEphemeralAgentRPC.AcknowledgeCompletedScriptExecution), executionId, CancellationToken.None);
        return string.Join('\n', lines) + '\n';
    }

    /// <summary>
    /// The text of one CLIXML output object: a string as is, anything else by its ToString.
    /// </summary>
    private static string TextOf(string cliXml)
    {
        try
        {
            var root = XDocument.Parse(cliXml).Root!;
            var value = root.Elements().FirstOrDefault();
            return value?.Name.LocalName == "S" ? value.Value : root.Descendants().FirstOrDefault(e => e.Name.LocalName == "ToString")?.Value ?? value?.Value ?? cliXml;
        }
        catch (System.Xml.XmlException)
        {
            return cliXml;
        }
    }

    /// <summary>
    /// A CLIXML hashtable of string values, as PowerShell serializes one.
    /// </summary>
    private static string CliXmlHashtable(IReadOnlyDictionary<string, string> parameters) =>
        "<Objs Version=\"1.1.0.1\" xmlns=\"http://schemas.microsoft.com/powershell/2004/04\"><Obj RefId=\"0\"><TN RefId=\"0\"><T>System.Collections.Hashtable</T><T>System.Object</T></TN><DCT>"
        + string.Concat(parameters.Select(p => $"<En><S N=\"Key\">{SecurityElement.Escape(p.Key)}</S><S N=\"Value\">{SecurityElement.Escape(p.Value)}</S></En>"))
        + "</DCT></Obj></Objs>";
}
