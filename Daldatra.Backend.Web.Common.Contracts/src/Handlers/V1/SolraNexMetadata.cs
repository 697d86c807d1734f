namespace Daldatra.Backend.Web.Common.Handlers.V1.SolraNexMetadata
{
    namespace GetAgentSha256Hash { public static class GetAgentSha256HashHandler { public const string BaseRoute = "get-agent-sha256-hash"; } }
}
