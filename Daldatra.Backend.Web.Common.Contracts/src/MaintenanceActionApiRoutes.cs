/*
 * Nests maintenance-action paths under a private BaseRoute of "api/v1/maintenance-actions", so
 * each handler's BaseRoute holds only what follows that segment. Inside this class, the bare name
 * BaseRoute means the private constant. Handler values are always qualified with their handler
 * type, which keeps the two apart.
 */
using Daldatra.Backend.Web.Common.Handlers.V1.MaintenanceAction.DxForComputer;
using Daldatra.Backend.Web.Common.Handlers.V1.MaintenanceAction.DxGetAll;
using Daldatra.Backend.Web.Common.Handlers.V1.MaintenanceAction.GetActionsForMaintenanceItem;
using Daldatra.Backend.Web.Common.Handlers.V1.MaintenanceAction.GetActionsForVersion;
using Daldatra.Backend.Web.Common.Handlers.V1.MaintenanceAction.GetActionsNeedingAttentionForComputer;
using Daldatra.Backend.Web.Common.Handlers.V1.MaintenanceAction.GetLastLogForAction;
using Daldatra.Backend.Web.Common.Handlers.V1.MaintenanceAction.GetLatestActionForComputers;
using Daldatra.Backend.Web.Common.Handlers.V1.MaintenanceAction.GetLatestActionForTenants;
using Daldatra.Backend.Web.Common.Handlers.V1.MaintenanceAction.GetLatestActionsForComputer;
using Daldatra.Backend.Web.Common.Handlers.V1.MaintenanceAction.GetLatestActionsForTenant;
using Daldatra.Backend.Web.Common.Handlers.V1.MaintenanceAction.GetLatestNonCompliantMaintenanceActionsForTenant;
using Daldatra.Backend.Web.Common.Handlers.V1.MaintenanceAction.GetLogsForAction;

namespace Daldatra.Backend.Web.Common.Contracts.V1;

public static class MaintenanceActionApiRoutes
{
    /// <summary>
    /// Private, so callers see only the finished paths. A handler value of "x" would yield
    /// "api/v1/maintenance-actions/x".
    /// </summary>
    private const string BaseRoute = $"{ApiRoutes.Base}/maintenance-actions";

    public const string DxGetAll = $"{BaseRoute}/{DxGetAllHandler.BaseRoute}";

    public const string DxGetActionsForComputer = $"{BaseRoute}/{DxGetActionsForComputerHandler.BaseRoute}";
    
    public const string GetLastLogForAction = $"{BaseRoute}/{GetLastLogForActionHandler.BaseRoute}";

    public const string GetActionsForMaintenanceItem = $"{BaseRoute}/{GetActionsForMaintenanceItemHandler.BaseRoute}";
    
    public const string GetActionsForVersion = $"{BaseRoute}/{GetActionsForVersionHandler.BaseRoute}";

    public const string GetLogsForAction = $"{BaseRoute}/{GetLogsForActionHandler.BaseRoute}";

    public const string GetActionsNeedingAttentionForComputer = $"{BaseRoute}/{GetActionsNeedingAttentionForComputerHandler.BaseRoute}";
    
    public const string GetLatestActionsForComputer = $"{BaseRoute}/{GetLatestActionsForComputerHandler.BaseRoute}";

    /// <summary>
    /// The singular/plural pairs here, such as GetLatestActionsForComputer and
    /// GetLatestActionForComputers, read different handlers and must not be swapped when calls are
    /// wired.
    /// </summary>
    public const string GetLatestActionForComputers =
        $"{BaseRoute}/{GetLatestActionForComputersHandler.BaseRoute}";

    public const string GetLatestActionsForTenant = $"{BaseRoute}/{GetLatestActionsForTenantHandler.BaseRoute}";

    public const string GetLatestActionForTenants =
        $"{BaseRoute}/{GetLatestActionForTenantsHandler.BaseRoute}";

    /// <summary>
    /// Line-wrapped declarations such as this one are still a single constant; the break carries no
    /// meaning.
    /// </summary>
    public const string GetLatestNonCompliantMaintenanceActionsForTenant =
        $"{BaseRoute}/{GetLatestNonCompliantMaintenanceActionsForTenantHandler.BaseRoute}";
}
