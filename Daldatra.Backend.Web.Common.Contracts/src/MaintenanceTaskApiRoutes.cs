/*
 * Lists maintenance task paths, each built as "api/v1/" plus a handler's RouteTemplate. Most
 * operations exist twice, once for local and once for global tasks, and each pair reads two
 * different handlers, so the two paths can diverge. Reference lookups appear only in a global
 * form. The migration pair is named for local-to-global moves and includes a what-if variant.
 * These are compile-time constants, so other assemblies see a changed template only after they are
 * rebuilt.
 */
using Daldatra.Backend.Web.Common.Handlers.V1.MaintenanceTask.CreateGlobalMaintenanceTask;
using Daldatra.Backend.Web.Common.Handlers.V1.MaintenanceTask.CreateLocalMaintenanceTask;
using Daldatra.Backend.Web.Common.Handlers.V1.MaintenanceTask.DeleteGlobalMaintenanceTask;
using Daldatra.Backend.Web.Common.Handlers.V1.MaintenanceTask.DeleteLocalMaintenanceTask;
using Daldatra.Backend.Web.Common.Handlers.V1.MaintenanceTask.DuplicateMaintenanceTask;
using Daldatra.Backend.Web.Common.Handlers.V1.MaintenanceTask.GetAllGlobalMaintenanceTasks;
using Daldatra.Backend.Web.Common.Handlers.V1.MaintenanceTask.GetAllLocalMaintenanceTasks;
using Daldatra.Backend.Web.Common.Handlers.V1.MaintenanceTask.GetGlobalMaintenanceTask;
using Daldatra.Backend.Web.Common.Handlers.V1.MaintenanceTask.GetGlobalMaintenanceTaskReferences;
using Daldatra.Backend.Web.Common.Handlers.V1.MaintenanceTask.GetLocalMaintenanceTask;
using Daldatra.Backend.Web.Common.Handlers.V1.MaintenanceTask.GetParamBlockFromGlobalMaintenanceTaskParameters;
using Daldatra.Backend.Web.Common.Handlers.V1.MaintenanceTask.GetParamBlockFromLocalMaintenanceTaskParameters;
using Daldatra.Backend.Web.Common.Handlers.V1.MaintenanceTask.GetReferenceCount;
using Daldatra.Backend.Web.Common.Handlers.V1.MaintenanceTask.MigrateLocalToGlobal;
using Daldatra.Backend.Web.Common.Handlers.V1.MaintenanceTask.MigrateLocalToGlobalWhatIf;
using Daldatra.Backend.Web.Common.Handlers.V1.MaintenanceTask.Search;
using Daldatra.Backend.Web.Common.Handlers.V1.MaintenanceTask.UpdateGlobalMaintenanceTask;
using Daldatra.Backend.Web.Common.Handlers.V1.MaintenanceTask.UpdateLocalMaintenanceTask;
using Daldatra.Backend.Web.Common.Handlers.V1.MaintenanceTask.ValidateParamBlockParameters;

namespace Daldatra.Backend.Web.Common.Contracts.V1;

public static class MaintenanceTaskApiRoutes
{
    /// <summary>
    /// Search has no local or global variant. Neither do the duplicate and validation routes
    /// further down.
    /// </summary>
    public const string Search = $"{ApiRoutes.Base}/{SearchMaintenanceTasksHandler.RouteTemplate}";
    
    public const string GetAllLocalMaintenanceTasks = $"{ApiRoutes.Base}/{GetAllLocalMaintenanceTasksHandler.RouteTemplate}";

    public const string GetAllGlobalMaintenanceTasks = $"{ApiRoutes.Base}/{GetAllGlobalMaintenanceTasksHandler.RouteTemplate}";

    public const string GetLocalMaintenanceTask = $"{ApiRoutes.Base}/{GetLocalMaintenanceTaskHandler.RouteTemplate}";

    public const string GetGlobalMaintenanceTask = $"{ApiRoutes.Base}/{GetGlobalMaintenanceTaskHandler.RouteTemplate}";

    public const string CreateGlobalMaintenanceTask = $"{ApiRoutes.Base}/{CreateGlobalMaintenanceTaskHandler.RouteTemplate}";

    public const string CreateLocalMaintenanceTask = $"{ApiRoutes.Base}/{CreateLocalMaintenanceTaskHandler.RouteTemplate}";

    public const string UpdateGlobalMaintenanceTask = $"{ApiRoutes.Base}/{UpdateGlobalMaintenanceTaskHandler.RouteTemplate}";

    public const string UpdateLocalMaintenanceTask = $"{ApiRoutes.Base}/{UpdateLocalMaintenanceTaskHandler.RouteTemplate}";

    public const string DeleteGlobalMaintenanceTask = $"{ApiRoutes.Base}/{DeleteGlobalMaintenanceTaskHandler.RouteTemplate}";

    public const string DeleteLocalMaintenanceTask = $"{ApiRoutes.Base}/{DeleteLocalMaintenanceTaskHandler.RouteTemplate}";
    
    /// <summary>
    /// The constant is named GetReferenceCount, but its handler name carries "Global". Search by
    /// the handler name when tracing this path.
    /// </summary>
    public const string GetReferenceCount = $"{ApiRoutes.Base}/{GetGlobalMaintenanceTaskReferenceCountHandler.RouteTemplate}";
    
    public const string GetGlobalMaintenanceTaskReferences = $"{ApiRoutes.Base}/{GetGlobalMaintenanceTaskReferencesHandler.RouteTemplate}";

    public const string DuplicateMaintenanceTask = $"{ApiRoutes.Base}/{DuplicateMaintenanceTaskHandler.RouteTemplate}";
    
    public const string ValidateParamBlockParameters = $"{ApiRoutes.Base}/{ValidateParamBlockParametersHandler.RouteTemplate}";

    /// <summary>
    /// The two param-block routes follow the local/global split used above, each reading its own
    /// handler's template.
    /// </summary>
    public const string GetParamBlockFromLocalMaintenanceTaskParameters = $"{ApiRoutes.Base}/{GetParamBlockFromLocalMaintenanceTaskParametersHandler.RouteTemplate}";

    public const string GetParamBlockFromGlobalMaintenanceTaskParameters = $"{ApiRoutes.Base}/{GetParamBlockFromGlobalMaintenanceTaskParametersHandler.RouteTemplate}";
    
    /// <summary>
    /// The constant names follow the MigrateLocalToGlobal namespaces, while the handlers are
    /// LocalToGlobalMigrationWhatIfHandler and LocalToGlobalMigrationHandler. Searching by either
    /// name alone finds only half of the link.
    /// </summary>
    public const string MigrateLocalToGlobalWhatIf = $"{ApiRoutes.Base}/{LocalToGlobalMigrationWhatIfHandler.RouteTemplate}";

    public const string MigrateLocalToGlobal = $"{ApiRoutes.Base}/{LocalToGlobalMigrationHandler.RouteTemplate}";
}
