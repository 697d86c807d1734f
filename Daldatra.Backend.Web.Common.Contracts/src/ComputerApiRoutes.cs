/*
 * Collects the computer-related paths under "api/v1". Three shapes appear. Some are literal paths
 * such as "api/v1/computers/dx". Some append a handler's BaseRoute straight to "api/v1/", so the
 * handler owns the whole remainder. Others nest a handler's BaseRoute under
 * "computers/{computerId}/", so the handler supplies only the trailing action. The shape a
 * constant uses decides what its handler's BaseRoute must hold. Moving a handler between shapes
 * therefore means changing that BaseRoute as well.
 */
using Daldatra.Backend.Web.Common.Handlers.V1.Computer.AddTags;
using Daldatra.Backend.Web.Common.Handlers.V1.Computer.AllDetectedComputerSoftwareDx;
using Daldatra.Backend.Web.Common.Handlers.V1.Computer.ChangeTenant;
using Daldatra.Backend.Web.Common.Handlers.V1.Computer.ComputerAgentStatusReport;
using Daldatra.Backend.Web.Common.Handlers.V1.Computer.ComputerInventoryDx;
using Daldatra.Backend.Web.Common.Handlers.V1.Computer.DeleteComputers;
using Daldatra.Backend.Web.Common.Handlers.V1.Computer.DeleteEphemeralAgent;
using Daldatra.Backend.Web.Common.Handlers.V1.Computer.Export;
using Daldatra.Backend.Web.Common.Handlers.V1.Computer.ExportComputerInventory;
using Daldatra.Backend.Web.Common.Handlers.V1.Computer.ExportUserAffinities;
using Daldatra.Backend.Web.Common.Handlers.V1.Computer.ExcludeFromMaintenance;
using Daldatra.Backend.Web.Common.Handlers.V1.Computer.GetAll;
using Daldatra.Backend.Web.Common.Handlers.V1.Computer.GetAllPaged;
using Daldatra.Backend.Web.Common.Handlers.V1.Computer.GetComputerOnlineStatus;
using Daldatra.Backend.Web.Common.Handlers.V1.Computer.GetDeviceUpdateFormData;
using Daldatra.Backend.Web.Common.Handlers.V1.Computer.Dx;
using Daldatra.Backend.Web.Common.Handlers.V1.Computer.GetEphemeralAgent;
using Daldatra.Backend.Web.Common.Handlers.V1.Computer.GetEphemeralAgentCircuitBreaker;
using Daldatra.Backend.Web.Common.Handlers.V1.Computer.GetEventLog;
using Daldatra.Backend.Web.Common.Handlers.V1.Computer.Get;
using Daldatra.Backend.Web.Common.Handlers.V1.Computer.GetInventoryScriptResult;
using Daldatra.Backend.Web.Common.Handlers.V1.Computer.GetMyComputers;
using Daldatra.Backend.Web.Common.Handlers.V1.Computer.GetOnboarding;
using Daldatra.Backend.Web.Common.Handlers.V1.Computer.GetParentTenantInfo;
using Daldatra.Backend.Web.Common.Handlers.V1.Computer.GetScreenShareUrl;
using Daldatra.Backend.Web.Common.Handlers.V1.Computer.GetUserAffinitiesDx;
using Daldatra.Backend.Web.Common.Handlers.V1.Computer.InventorySoftware.GetInventorySoftwareRegexMatchCount;
using Daldatra.Backend.Web.Common.Handlers.V1.Computer.InventorySoftware.SearchAllInventorySoftwareByName;
using Daldatra.Backend.Web.Common.Handlers.V1.Computer.InventorySoftware.SearchInventorySoftwareByName;
using Daldatra.Backend.Web.Common.Handlers.V1.Computer.InventorySoftware.SearchInventorySoftwareByUpgradeCode;
using Daldatra.Backend.Web.Common.Handlers.V1.Computer.LaunchEphemeralAgent;
using Daldatra.Backend.Web.Common.Handlers.V1.Computer.LoadRegistryKeys;
using Daldatra.Backend.Web.Common.Handlers.V1.Computer.LoadRegistryKeyValues;
using Daldatra.Backend.Web.Common.Handlers.V1.Computer.ReinventoryComputer;
using Daldatra.Backend.Web.Common.Handlers.V1.Computer.RemoveTags;
using Daldatra.Backend.Web.Common.Handlers.V1.Computer.ResetEphemeralAgentCircuitBreaker;
using Daldatra.Backend.Web.Common.Handlers.V1.Computer.ResolveOnboardingOverridableTargetAssignments;
using Daldatra.Backend.Web.Common.Handlers.V1.Computer.RestoreComputers;
using Daldatra.Backend.Web.Common.Handlers.V1.Computer.SetExcludedFromUserAffinity;
using Daldatra.Backend.Web.Common.Handlers.V1.Computer.SetExcludedFromUserAffinityBatch;
using Daldatra.Backend.Web.Common.Handlers.V1.Computer.SetToNeedsOnboarding;
using Daldatra.Backend.Web.Common.Handlers.V1.Computer.Sync;
using Daldatra.Backend.Web.Common.Handlers.V1.Computer.UpdateAdditionalPersons;
using Daldatra.Backend.Web.Common.Handlers.V1.Computer.UpdateNotes;
using Daldatra.Backend.Web.Common.Handlers.V1.Computer.UpdatePrimaryPerson;
using Daldatra.Backend.Web.Common.Handlers.V1.Computer.Update;
using Daldatra.Backend.Web.Common.Handlers.V1.Computer.SkipOnboarding;

namespace Daldatra.Backend.Web.Common.Contracts.V1;

public static class ComputerApiRoutes
{
    /// <summary>
    /// Dx and GetAllPaged have the same segment count as Get. "api/v1/computers/dx" also has the
    /// shape of Get with computerId set to "dx", so whatever matches routes has to prefer the
    /// literal segment.
    /// </summary>
    public const string GetAll = $"{ApiRoutes.Base}/computers";

    public const string GetAllPaged = $"{ApiRoutes.Base}/computers/paged";

    public const string Dx = $"{ApiRoutes.Base}/computers/dx";

    /// <summary>
    /// Get and Update produce identical text. So do GetEphemeralAgent and DeleteEphemeralAgent
    /// further down. Anything that must tell these pairs apart cannot do it from the path alone.
    /// </summary>
    public const string Get = $"{ApiRoutes.Base}/computers/{{computerId}}";

    /// <summary>
    /// The {computerId} placeholder comes from doubled braces. A single pair would be read as an
    /// interpolation hole naming computerId, and this class has no such member, so it would not
    /// compile.
    /// </summary>
    public const string SetExcludedFromUserAffinity = $"{ApiRoutes.Base}/computers/{{computerId}}/exclude-from-user-affinity";

    /// <summary>
    /// The batch form takes its whole path from the handler rather than extending the
    /// single-computer path above, so the two need not share a prefix.
    /// </summary>
    public const string SetExcludedFromUserAffinityBatch = $"{ApiRoutes.Base}/{SetExcludedFromUserAffinityBatchHandler.BaseRoute}";

    public const string ExportUserAffinities = $"{ApiRoutes.Base}/{ExportUserAffinitiesHandler.BaseRoute}";

    public const string GetUserAffinitiesDx = $"{ApiRoutes.Base}/{GetUserAffinitiesDxHandler.BaseRoute}";

    public const string GetDeviceUpdateFormData = $"{ApiRoutes.Base}/computers/{{computerId}}/device-update-form-data";

    public const string GetInventoryScriptResult = $"{ApiRoutes.Base}/{GetInventoryScriptResultHandler.BaseRoute}";

    /// <summary>
    /// Here the handler's BaseRoute is only the final segment. For example, a BaseRoute of
    /// "software" with computerId 42 would give "api/v1/computers/42/software" once the placeholder
    /// is filled.
    /// </summary>
    public const string AllDetectedComputerSoftwareDx = $"{ApiRoutes.Base}/computers/{{computerId}}/{AllDetectedComputerSoftwareDxHandler.BaseRoute}";

    public const string GetOnboarding = $"{ApiRoutes.Base}/{GetOnboardingHandler.BaseRoute}";

    /// <summary>
    /// The constant is named TriggerSyncJob, while its handler is SyncHandler. The path nests the
    /// handler route under "computers/" with no computerId.
    /// </summary>
    public const string TriggerSyncJob = $"{ApiRoutes.Base}/computers/{SyncHandler.BaseRoute}";

    public const string GetComputerOnlineStatus = $"{ApiRoutes.Base}/computers/{{computerId}}/{GetComputerOnlineStatusHandler.BaseRoute}";

    public const string UpdatePrimaryPerson = $"{ApiRoutes.Base}/computers/{{computerId}}/{UpdatePrimaryPersonHandler.BaseRoute}";

    public const string UpdateAdditionalPersons = $"{ApiRoutes.Base}/computers/{{computerId}}/{UpdateAdditionalPersonsHandler.BaseRoute}";

    public const string Update = $"{ApiRoutes.Base}/computers/{{computerId}}";

    public const string SetToNeedsOnboarding = $"{ApiRoutes.Base}/computers/{{computerId}}/{SetToNeedsOnboardingHandler.BaseRoute}";

    /// <summary>
    /// SkipOnboarding sits under "computers/" without a computerId, unlike SetToNeedsOnboarding
    /// above, so no computer id travels in its path.
    /// </summary>
    public const string SkipOnboarding = $"{ApiRoutes.Base}/computers/{SkipOnboardingHandler.BaseRoute}";

    /// <summary>
    /// Two placeholders, {computerId} and then {providerLinkId}, come before the handler segment;
    /// both must be filled before the path is usable.
    /// </summary>
    public const string GetScreenShareUrl = $"{ApiRoutes.Base}/computers/{{computerId}}/provider-links/{{providerLinkId}}/{GetScreenShareUrlHandler.BaseRoute}";

    public const string ReinventoryComputer = $"{ApiRoutes.Base}/computers/{{computerId}}/{ReinventoryComputerHandler.BaseRoute}";

    public const string GetMyComputers = $"{ApiRoutes.Base}/{GetMyComputersHandler.BaseRoute}";

    public const string SearchAllInventorySoftwareByName = $"{ApiRoutes.Base}/{SearchAllInventorySoftwareByNameHandler.BaseRoute}";

    public const string SearchInventorySoftwareByName = $"{ApiRoutes.Base}/{SearchInventorySoftwareByNameHandler.BaseRoute}";

    public const string SearchInventorySoftwareByUpgradeCode = $"{ApiRoutes.Base}/{SearchInventorySoftwareByUpgradeCodeHandler.BaseRoute}";

    public const string GetInventorySoftwareRegexMatchCount = $"{ApiRoutes.Base}/{GetInventorySoftwareRegexMatchCountHandler.BaseRoute}";

    public const string DeleteComputers = $"{ApiRoutes.Base}/computers/{DeleteComputersHandler.BaseRoute}";

    /// <summary>
    /// This is DeleteComputers with "/permanent" appended, so a change to
    /// DeleteComputersHandler.BaseRoute moves both paths together.
    /// </summary>
    public const string PermanentlyDeleteComputers = $"{ApiRoutes.Base}/computers/{DeleteComputersHandler.BaseRoute}/permanent";

    public const string GetEphemeralAgentCircuitBreaker = $"{ApiRoutes.Base}/computers/{{computerId}}/{GetEphemeralAgentCircuitBreakerHandler.BaseRoute}";

    public const string ResetEphemeralAgentCircuitBreaker = $"{ApiRoutes.Base}/computers/{{computerId}}/{ResetEphemeralAgentCircuitBreakerHandler.BaseRoute}";

    /// <summary>
    /// The constant name GetComputerEvents, the handler EventsHandler and its GetEventLog namespace
    /// all differ. Search by the handler name to find this path.
    /// </summary>
    public const string GetComputerEvents = $"{ApiRoutes.Base}/computers/{{computerId}}/{EventsHandler.BaseRoute}";

    public const string ResolveOnboardingOverridableTargetAssignments = $"{ApiRoutes.Base}/computers/{{computerId}}/{ResolveOnboardingOverridableTargetAssignmentsHandler.BaseRoute}";

    public const string GetParentTenantInfo = $"{ApiRoutes.Base}/computers/{{computerId}}/parent-tenant-info";

    /// <summary>
    /// AddTags, RemoveTags and ChangeTenant resolve to handlers in the Computer namespaces imported
    /// above. PersonApiRoutes uses same-named AddTagsHandler and RemoveTagsHandler types from
    /// Person namespaces. Importing both sets into one file would make those names ambiguous.
    /// </summary>
    public const string AddTags = $"{ApiRoutes.Base}/{AddTagsHandler.BaseRoute}";

    public const string RemoveTags = $"{ApiRoutes.Base}/{RemoveTagsHandler.BaseRoute}";

    public const string ChangeTenant = $"{ApiRoutes.Base}/{ChangeTenantHandler.BaseRoute}";

    public const string ExcludeFromMaintenance = $"{ApiRoutes.Base}/computers/{{computerId}}/exclude-from-maintenance";

    public const string UpdateNotes = $"{ApiRoutes.Base}/computers/{{computerId}}/notes";

    public const string GetEphemeralAgent = $"{ApiRoutes.Base}/computers/{{computerId}}/ephemeral-agent";

    public const string DeleteEphemeralAgent = $"{ApiRoutes.Base}/computers/{{computerId}}/ephemeral-agent";

    /// <summary>
    /// ExportComputers, ComputerInventoryDx, ExportComputerInventory and ComputerAgentStatusReport
    /// take their whole remainder from the handler, so none is forced under "computers/".
    /// </summary>
    public const string ExportComputers = $"{ApiRoutes.Base}/{ExportHandler.BaseRoute}";
    
    public const string ComputerInventoryDx = $"{ApiRoutes.Base}/{ComputerInventoryDxHandler.BaseRoute}";

    public const string ExportComputerInventory = $"{ApiRoutes.Base}/{ExportComputerInventoryHandler.BaseRoute}";

    public const string ComputerAgentStatusReport = $"{ApiRoutes.Base}/{ComputerAgentStatusReportHandler.BaseRoute}";

    /// <summary>
    /// LaunchEphemeralAgent nests its handler segment under the computer path, while the get and
    /// delete ephemeral-agent paths use a literal segment. Only this one moves when its handler's
    /// BaseRoute changes.
    /// </summary>
    public const string LaunchEphemeralAgent = $"{ApiRoutes.Base}/computers/{{computerId}}/{LaunchEphemeralAgentHandler.BaseRoute}";

    public const string LoadRegistryKeys = $"{ApiRoutes.Base}/computers/{{computerId}}/{LoadRegistryKeysHandler.BaseRoute}";

    public const string LoadRegistryKeyValues = $"{ApiRoutes.Base}/computers/{{computerId}}/{LoadRegistryKeyValuesHandler.BaseRoute}";

    /// <summary>
    /// RestoreComputers mirrors DeleteComputers: the handler segment sits under "computers/" with
    /// no id in the path.
    /// </summary>
    public const string RestoreComputers = $"{ApiRoutes.Base}/computers/{RestoreComputersHandler.BaseRoute}";
}
