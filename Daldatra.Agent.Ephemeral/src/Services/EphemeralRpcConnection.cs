using System.Net;
using System.Reflection;
using Daldatra.Agent.Configuration.Options;
using Daldatra.Backend.Web.Common.Contracts.V1;
using Daldatra.Shared.Extensions;
using Microsoft.AspNetCore.SignalR.Client;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;

namespace Daldatra.Agent.Ephemeral.Services;

/// <summary>
/// One ephemeral session: a SignalR connection (MessagePack) to the backend's session endpoint, on
/// which every IEphemeralAgentRPC method is answered as a client result by the handler.
/// </summary>
public class EphemeralRpcConnection(
    IOptionsMonitor<EphemeralAgentOptions> ephemeralOptions,
    IWebProxy webProxy,
    IEphemeralAgentRPC rpcHandler,
    ILogger<EphemeralRpcConnection> logger) : IEphemeralRpcConnection
{
    private HubConnection? _connection;

    /// <summary>
    /// Throws when the connection cannot be made; returns when the backend closes it or the token
    /// is cancelled.
    /// </summary>
    public async Task RunAsync(CancellationToken cancellationToken)
    {
        var options = ephemeralOptions.CurrentValue;
        var sessionPath = EphemeralAgentRoutes.SessionEndpointBase
            .Replace("{ephemeralSessionId}", options.SessionId.ToString())
            .Replace("{agentInstanceId}", Uri.EscapeDataString(options.AgentInstanceId))
            .Replace("{providerAgentId}", options.ProviderAgentId.ToString());
        var endpoint = new Uri(options.BackendAddress.ToHttpUri().ToString().TrimEnd('/') + "/" + sessionPath);

        _connection = new HubConnectionBuilder()
            .WithUrl(endpoint, http => http.Proxy = webProxy)
            .AddMessagePackProtocol()
            .Build();
        foreach (var method in typeof(IEphemeralAgentRPC).GetMethods())
        {
            _connection.On(method.Name, method.GetParameters().Select(p => p.ParameterType).ToArray(), InvokeHandlerAsync, method);
        }

        var closed = new TaskCompletionSource(TaskCreationOptions.RunContinuationsAsynchronously);
        _connection.Closed += error =>
        {
            logger.LogInformation(error, "Ephemeral session {SessionId} connection closed.", options.SessionId);
            closed.TrySetResult();
            return Task.CompletedTask;
        };

        try
        {
            await _connection.StartAsync(cancellationToken);
            logger.LogInformation("Ephemeral session {SessionId} connected to {Endpoint}.", options.SessionId, endpoint);
            await closed.Task.WaitAsync(cancellationToken).ConfigureAwait(ConfigureAwaitOptions.SuppressThrowing);
        }
        finally
        {
            await _connection.DisposeAsync();
            _connection = null;
        }
    }

    private async Task<object?> InvokeHandlerAsync(object?[] arguments, object state)
    {
        var method = (MethodInfo)state;
        var call = (Task)method.Invoke(rpcHandler, arguments)!;
        await call;
        return call.GetType().GetProperty(nameof(Task<object>.Result))!.GetValue(call);
    }

    public void Dispose()
    {
        _connection?.DisposeAsync().AsTask().GetAwaiter().GetResult();
        GC.SuppressFinalize(this);
    }
}
