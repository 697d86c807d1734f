namespace Daldatra.Backend.Web.Common.Handlers.V1.ProviderAgent
{
    namespace BulkDeletePendingAgents { public static class BulkDeletePendingAgentsHandler { public const string BaseRoute = "bulk-delete-pending-agents"; } }
    namespace Dx { public static class GetAgentDxListHandler { public const string BaseRoute = "get-agent-dx-list"; } }
    namespace GetIdentificationLogs { public static class GetIdentificationLogsHandler { public const string BaseRoute = "get-identification-logs"; } }
    namespace GetPending { public static class GetPendingAgentListHandler { public const string BaseRoute = "get-pending-agent-list"; } }
    namespace GetPendingAgentConflictsForComputer { public static class GetPendingAgentConflictsForComputerHandler { public const string BaseRoute = "get-pending-agent-conflicts-for-computer"; } }
    namespace GetPendingCounts { public static class GetPendingCountsHandler { public const string BaseRoute = "get-pending-counts"; } }
    namespace GetPendingDx { public static class GetPendingAgentDxListHandler { public const string BaseRoute = "get-pending-agent-dx-list"; } }
    namespace IdentifyAgents { public static class IdentifyAgentsHandler { public const string BaseRoute = "identify-agents"; } }
    namespace ResolveFailure { public static class ResolveFailureHandler { public const string BaseRoute = "resolve-failure"; } }
    namespace ResolveFailuresForAgent { public static class ResolveFailuresForAgentHandler { public const string BaseRoute = "resolve-failures-for-agent"; } }
    namespace ResolveFailuresForAgents { public static class ResolveFailuresForAgentsHandler { public const string BaseRoute = "resolve-failures-for-agents"; } }
    namespace RestoreAgentComputers { public static class RestoreAgentComputersHandler { public const string BaseRoute = "restore-agent-computers"; } }
}
