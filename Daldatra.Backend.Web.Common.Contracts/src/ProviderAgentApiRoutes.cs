/*
 * Nests provider agent paths under a public Base of "api/v1/provider-agents", so each handler's
 * BaseRoute holds only what follows that segment. Base being public lets other code build further
 * paths under the same prefix.
 */
using Daldatra.Backend.Web.Common.Handlers.V1.ProviderAgent.BulkDeletePendingAgents;
using Daldatra.Backend.Web.Common.Handlers.V1.ProviderAgent.Dx;
using Daldatra.Backend.Web.Common.Handlers.V1.ProviderAgent.GetIdentificationLogs;
using Daldatra.Backend.Web.Common.Handlers.V1.ProviderAgent.GetPending;
using Daldatra.Backend.Web.Common.Handlers.V1.ProviderAgent.GetPendingAgentConflictsForComputer;
using Daldatra.Backend.Web.Common.Handlers.V1.ProviderAgent.GetPendingCounts;
using Daldatra.Backend.Web.Common.Handlers.V1.ProviderAgent.GetPendingDx;
using Daldatra.Backend.Web.Common.Handlers.V1.ProviderAgent.IdentifyAgents;
using Daldatra.Backend.Web.Common.Handlers.V1.ProviderAgent.ResolveFailure;
using Daldatra.Backend.Web.Common.Handlers.V1.ProviderAgent.ResolveFailuresForAgent;
using Daldatra.Backend.Web.Common.Handlers.V1.ProviderAgent.ResolveFailuresForAgents;
using Daldatra.Backend.Web.Common.Handlers.V1.ProviderAgent.RestoreAgentComputers;

namespace Daldatra.Backend.Web.Common.Contracts.V1;

public static class ProviderAgentApiRoutes
{
    /// <summary>
    /// Within this class, Base means this constant; ApiRoutes.Base must stay qualified to reach the
    /// version prefix.
    /// </summary>
    public const string Base = $"{ApiRoutes.Base}/provider-agents";
    
    public const string GetDx = $"{Base}/{GetAgentDxListHandler.BaseRoute}";

    /// <summary>
    /// Pending agents have four routes, each from its own handler: a Dx list, a plain list, counts
    /// and bulk delete.
    /// </summary>
    public const string GetPendingDx = $"{Base}/{GetPendingAgentDxListHandler.BaseRoute}";
    
    public const string GetPending = $"{Base}/{GetPendingAgentListHandler.BaseRoute}";

    public const string BulkDeletePendingAgents = $"{Base}/{BulkDeletePendingAgentsHandler.BaseRoute}";

    public const string GetPendingCounts = $"{Base}/{GetPendingCountsHandler.BaseRoute}";

    /// <summary>
    /// Failure resolution comes in three scopes: several agents, one agent and one failure.
    /// </summary>
    public const string ResolveFailuresForAgents = $"{Base}/{ResolveFailuresForAgentsHandler.BaseRoute}";

    public const string ResolveFailuresForAgent = $"{Base}/{ResolveFailuresForAgentHandler.BaseRoute}";

    public const string ResolveFailure = $"{Base}/{ResolveFailureHandler.BaseRoute}";

    public const string GetPendingAgentConflictsForComputer = $"{Base}/{GetPendingAgentConflictsForComputerHandler.BaseRoute}";

    public const string GetIdentificationLogs = $"{Base}/{GetIdentificationLogsHandler.BaseRoute}";

    /// <summary>
    /// For example, a handler BaseRoute of "identify" would give "api/v1/provider-agents/identify".
    /// </summary>
    public const string IdentifyAgents = $"{Base}/{IdentifyAgentsHandler.BaseRoute}";

    public const string RestoreAgentComputers = $"{Base}/{RestoreAgentComputersHandler.BaseRoute}";
}
