namespace Daldatra.Backend.Web.Common.Handlers.V1.MaintenanceAction
{
    namespace DxForComputer { public static class DxGetActionsForComputerHandler { public const string BaseRoute = "dx-get-actions-for-computer"; } }
    namespace DxGetAll { public static class DxGetAllHandler { public const string BaseRoute = "dx-get-all"; } }
    namespace GetActionsForMaintenanceItem { public static class GetActionsForMaintenanceItemHandler { public const string BaseRoute = "get-actions-for-maintenance-item"; } }
    namespace GetActionsForVersion { public static class GetActionsForVersionHandler { public const string BaseRoute = "get-actions-for-version"; } }
    namespace GetActionsNeedingAttentionForComputer { public static class GetActionsNeedingAttentionForComputerHandler { public const string BaseRoute = "get-actions-needing-attention-for-computer"; } }
    namespace GetLastLogForAction { public static class GetLastLogForActionHandler { public const string BaseRoute = "get-last-log-for-action"; } }
    namespace GetLatestActionForComputers { public static class GetLatestActionForComputersHandler { public const string BaseRoute = "get-latest-action-for-computers"; } }
    namespace GetLatestActionForTenants { public static class GetLatestActionForTenantsHandler { public const string BaseRoute = "get-latest-action-for-tenants"; } }
    namespace GetLatestActionsForComputer { public static class GetLatestActionsForComputerHandler { public const string BaseRoute = "get-latest-actions-for-computer"; } }
    namespace GetLatestActionsForTenant { public static class GetLatestActionsForTenantHandler { public const string BaseRoute = "get-latest-actions-for-tenant"; } }
    namespace GetLatestNonCompliantMaintenanceActionsForTenant { public static class GetLatestNonCompliantMaintenanceActionsForTenantHandler { public const string BaseRoute = "get-latest-non-compliant-maintenance-actions-for-tenant"; } }
    namespace GetLogsForAction { public static class GetLogsForActionHandler { public const string BaseRoute = "get-logs-for-action"; } }
}
