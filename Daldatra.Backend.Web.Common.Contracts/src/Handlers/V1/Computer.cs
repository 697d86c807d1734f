namespace Daldatra.Backend.Web.Common.Handlers.V1.Computer
{
    namespace AddTags { public static class AddTagsHandler { public const string BaseRoute = "add-tags"; } }
    namespace AllDetectedComputerSoftwareDx { public static class AllDetectedComputerSoftwareDxHandler { public const string BaseRoute = "all-detected-computer-software-dx"; } }
    namespace ChangeTenant { public static class ChangeTenantHandler { public const string BaseRoute = "change-tenant"; } }
    namespace ComputerAgentStatusReport { public static class ComputerAgentStatusReportHandler { public const string BaseRoute = "computer-agent-status-report"; } }
    namespace ComputerInventoryDx { public static class ComputerInventoryDxHandler { public const string BaseRoute = "computer-inventory-dx"; } }
    namespace DeleteComputers { public static class DeleteComputersHandler { public const string BaseRoute = "delete-computers"; } }
    namespace DeleteEphemeralAgent { public static class DeleteEphemeralAgentHandler { } }
    namespace Dx { public static class DxHandler { } }
    namespace ExcludeFromMaintenance { public static class ExcludeFromMaintenanceHandler { } }
    namespace Export { public static class ExportHandler { public const string BaseRoute = "export"; } }
    namespace ExportComputerInventory { public static class ExportComputerInventoryHandler { public const string BaseRoute = "export-computer-inventory"; } }
    namespace ExportUserAffinities { public static class ExportUserAffinitiesHandler { public const string BaseRoute = "export-user-affinities"; } }
    namespace Get { public static class GetHandler { } }
    namespace GetAll { public static class GetAllHandler { } }
    namespace GetAllPaged { public static class GetAllPagedHandler { } }
    namespace GetComputerOnlineStatus { public static class GetComputerOnlineStatusHandler { public const string BaseRoute = "get-computer-online-status"; } }
    namespace GetDeviceUpdateFormData { public static class GetDeviceUpdateFormDataHandler { } }
    namespace GetEphemeralAgent { public static class GetEphemeralAgentHandler { } }
    namespace GetEphemeralAgentCircuitBreaker { public static class GetEphemeralAgentCircuitBreakerHandler { public const string BaseRoute = "get-ephemeral-agent-circuit-breaker"; } }
    namespace GetEventLog { public static class EventsHandler { public const string BaseRoute = "events"; } }
    namespace GetInventoryScriptResult { public static class GetInventoryScriptResultHandler { public const string BaseRoute = "get-inventory-script-result"; } }
    namespace GetMyComputers { public static class GetMyComputersHandler { public const string BaseRoute = "get-my-computers"; } }
    namespace GetOnboarding { public static class GetOnboardingHandler { public const string BaseRoute = "get-onboarding"; } }
    namespace GetParentTenantInfo { public static class GetParentTenantInfoHandler { } }
    namespace GetScreenShareUrl { public static class GetScreenShareUrlHandler { public const string BaseRoute = "get-screen-share-url"; } }
    namespace GetUserAffinitiesDx { public static class GetUserAffinitiesDxHandler { public const string BaseRoute = "get-user-affinities-dx"; } }
    namespace InventorySoftware.GetInventorySoftwareRegexMatchCount { public static class GetInventorySoftwareRegexMatchCountHandler { public const string BaseRoute = "get-inventory-software-regex-match-count"; } }
    namespace InventorySoftware.SearchAllInventorySoftwareByName { public static class SearchAllInventorySoftwareByNameHandler { public const string BaseRoute = "search-all-inventory-software-by-name"; } }
    namespace InventorySoftware.SearchInventorySoftwareByName { public static class SearchInventorySoftwareByNameHandler { public const string BaseRoute = "search-inventory-software-by-name"; } }
    namespace InventorySoftware.SearchInventorySoftwareByUpgradeCode { public static class SearchInventorySoftwareByUpgradeCodeHandler { public const string BaseRoute = "search-inventory-software-by-upgrade-code"; } }
    namespace LaunchEphemeralAgent { public static class LaunchEphemeralAgentHandler { public const string BaseRoute = "launch-ephemeral-agent"; } }
    namespace LoadRegistryKeyValues { public static class LoadRegistryKeyValuesHandler { public const string BaseRoute = "load-registry-key-values"; } }
    namespace LoadRegistryKeys { public static class LoadRegistryKeysHandler { public const string BaseRoute = "load-registry-keys"; } }
    namespace ReinventoryComputer { public static class ReinventoryComputerHandler { public const string BaseRoute = "reinventory-computer"; } }
    namespace RemoveTags { public static class RemoveTagsHandler { public const string BaseRoute = "remove-tags"; } }
    namespace ResetEphemeralAgentCircuitBreaker { public static class ResetEphemeralAgentCircuitBreakerHandler { public const string BaseRoute = "reset-ephemeral-agent-circuit-breaker"; } }
    namespace ResolveOnboardingOverridableTargetAssignments { public static class ResolveOnboardingOverridableTargetAssignmentsHandler { public const string BaseRoute = "resolve-onboarding-overridable-target-assignments"; } }
    namespace RestoreComputers { public static class RestoreComputersHandler { public const string BaseRoute = "restore-computers"; } }
    namespace SetExcludedFromUserAffinity { public static class SetExcludedFromUserAffinityHandler { } }
    namespace SetExcludedFromUserAffinityBatch { public static class SetExcludedFromUserAffinityBatchHandler { public const string BaseRoute = "set-excluded-from-user-affinity-batch"; } }
    namespace SetToNeedsOnboarding { public static class SetToNeedsOnboardingHandler { public const string BaseRoute = "set-to-needs-onboarding"; } }
    namespace SkipOnboarding { public static class SkipOnboardingHandler { public const string BaseRoute = "skip-onboarding"; } }
    namespace Sync { public static class SyncHandler { public const string BaseRoute = "sync"; } }
    namespace Update { public static class UpdateHandler { } }
    namespace UpdateAdditionalPersons { public static class UpdateAdditionalPersonsHandler { public const string BaseRoute = "update-additional-persons"; } }
    namespace UpdateNotes { public static class UpdateNotesHandler { } }
    namespace UpdatePrimaryPerson { public static class UpdatePrimaryPersonHandler { public const string BaseRoute = "update-primary-person"; } }
}
