namespace Daldatra.Backend.Web.Common.Handlers.V1.MaintenanceTask
{
    namespace CreateGlobalMaintenanceTask { public static class CreateGlobalMaintenanceTaskHandler { public const string RouteTemplate = "create-global-maintenance-task"; } }
    namespace CreateLocalMaintenanceTask { public static class CreateLocalMaintenanceTaskHandler { public const string RouteTemplate = "create-local-maintenance-task"; } }
    namespace DeleteGlobalMaintenanceTask { public static class DeleteGlobalMaintenanceTaskHandler { public const string RouteTemplate = "delete-global-maintenance-task"; } }
    namespace DeleteLocalMaintenanceTask { public static class DeleteLocalMaintenanceTaskHandler { public const string RouteTemplate = "delete-local-maintenance-task"; } }
    namespace DuplicateMaintenanceTask { public static class DuplicateMaintenanceTaskHandler { public const string RouteTemplate = "duplicate-maintenance-task"; } }
    namespace GetAllGlobalMaintenanceTasks { public static class GetAllGlobalMaintenanceTasksHandler { public const string RouteTemplate = "get-all-global-maintenance-tasks"; } }
    namespace GetAllLocalMaintenanceTasks { public static class GetAllLocalMaintenanceTasksHandler { public const string RouteTemplate = "get-all-local-maintenance-tasks"; } }
    namespace GetGlobalMaintenanceTask { public static class GetGlobalMaintenanceTaskHandler { public const string RouteTemplate = "get-global-maintenance-task"; } }
    namespace GetGlobalMaintenanceTaskReferences { public static class GetGlobalMaintenanceTaskReferencesHandler { public const string RouteTemplate = "get-global-maintenance-task-references"; } }
    namespace GetLocalMaintenanceTask { public static class GetLocalMaintenanceTaskHandler { public const string RouteTemplate = "get-local-maintenance-task"; } }
    namespace GetParamBlockFromGlobalMaintenanceTaskParameters { public static class GetParamBlockFromGlobalMaintenanceTaskParametersHandler { public const string RouteTemplate = "get-param-block-from-global-maintenance-task-parameters"; } }
    namespace GetParamBlockFromLocalMaintenanceTaskParameters { public static class GetParamBlockFromLocalMaintenanceTaskParametersHandler { public const string RouteTemplate = "get-param-block-from-local-maintenance-task-parameters"; } }
    namespace GetReferenceCount { public static class GetGlobalMaintenanceTaskReferenceCountHandler { public const string RouteTemplate = "get-global-maintenance-task-reference-count"; } }
    namespace MigrateLocalToGlobal { public static class LocalToGlobalMigrationHandler { public const string RouteTemplate = "local-to-global-migration"; } }
    namespace MigrateLocalToGlobalWhatIf { public static class LocalToGlobalMigrationWhatIfHandler { public const string RouteTemplate = "local-to-global-migration-what-if"; } }
    namespace Search { public static class SearchMaintenanceTasksHandler { public const string RouteTemplate = "search-maintenance-tasks"; } }
    namespace UpdateGlobalMaintenanceTask { public static class UpdateGlobalMaintenanceTaskHandler { public const string RouteTemplate = "update-global-maintenance-task"; } }
    namespace UpdateLocalMaintenanceTask { public static class UpdateLocalMaintenanceTaskHandler { public const string RouteTemplate = "update-local-maintenance-task"; } }
    namespace ValidateParamBlockParameters { public static class ValidateParamBlockParametersHandler { public const string RouteTemplate = "validate-param-block-parameters"; } }
}
