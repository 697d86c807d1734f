/*
 * Defines the agent hash path that IBackendApi requests as a Refit GET.
 */
using Daldatra.Backend.Web.Common.Handlers.V1.SolraNexMetadata.GetAgentSha256Hash;

namespace Daldatra.Backend.Web.Common.Contracts.V1;

public static class SolraNexMetadataRoutes
{
    public const string Base = $"{ApiRoutes.Base}/tormetix-agent-metadata";
    public const string AgentHash = $"{Base}/{GetAgentSha256HashHandler.BaseRoute}";
}
