/*
 * Nests ephemeral-session paths under a private Base of "api/v1/ephemeral-session".
 * SessionEndpointBase adds three placeholders in a fixed order: session id, agent instance id,
 * then provider agent id.
 */
using Daldatra.Backend.Web.Common.Handlers.V1.Etc.EphemeralSession.GetDevelopmentEphemeralBinary;

namespace Daldatra.Backend.Web.Common.Contracts.V1;

public static class EphemeralAgentRoutes
{
    private const string Base = $"{ApiRoutes.Base}/ephemeral-session";

    public const string SessionEndpointBase = $"{Base}/{{ephemeralSessionId}}/{{agentInstanceId}}/{{providerAgentId}}";

    public const string GetDevelopmentEphemeralBinary = $"{Base}/{GetDevelopmentEphemeralBinaryHandler.BaseRoute}";
}
