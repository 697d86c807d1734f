using Daldatra.Shared.DataContracts.Agent;
using Daldatra.Backend.Web.Common.Contracts.V1;
using Refit;

namespace Daldatra.Agent.Http;

/// <summary>
/// Refit turns this interface into a generated client, so each method needs a route attribute and
/// must return a Task.
/// </summary>
public interface IBackendApi
{
    /// <summary>
    /// A leading slash is added because the shared route constants are relative, without one. For
    /// example, the path becomes "/api/v1/tormetix-agent-metadata/" followed by the handler's route.
    /// </summary>
    [Get("/" + SolraNexMetadataRoutes.AgentHash)]
    Task<GetAgentSha256HashResponse> GetAgentSha256Hash(CancellationToken cancellationToken);
}
