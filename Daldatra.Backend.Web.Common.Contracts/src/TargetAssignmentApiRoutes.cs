/*
 * Holds route template strings for target assignments. Local assignments sit directly under
 * api/v1/target-assignments and global ones sit under an extra global segment. These are followed
 * by routes for previews, approvals, item ordering, duplication, migration and change requests.
 * Many fixed segments, such as duplicates, visibility, global and change-requests, stand where
 * GetLocal takes {id}. For example, GetLocal with id "visibility" yields the same text as
 * ResolveVisibilityTargetAssignments.
 */
namespace Daldatra.Backend.Web.Common.Contracts.V1;

public static class TargetAssignmentApiRoutes
{
    /// <summary>
    /// The three preview routes differ only in their last segment: target-preview,
    /// tenant-target-preview and persons-target-preview.
    /// </summary>
    public const string CalculateTargetedComputers = "api/v1/target-assignments/target-preview";
    public const string CalculateTargetedTenants = "api/v1/target-assignments/tenant-target-preview";
    public const string CalculateTargetedPersons = "api/v1/target-assignments/persons-target-preview";
    /// <summary>
    /// Adds a type segment after {id}; with id 42 it expands to api/v1/target-assignments/42/type.
    /// </summary>
    public const string GetLocalTargetAssignmentType = "api/v1/target-assignments/{id}/type";
    public const string GetAllLocal = "api/v1/target-assignments";
    public const string GetDuplicatesLocal = "api/v1/target-assignments/duplicates";
    /// <summary>
    /// Same string as GetAllLocal, so listing and creating share one path.
    /// </summary>
    public const string CreateLocal = "api/v1/target-assignments";
    /// <summary>
    /// UpdateLocal, DeleteLocal and GetLocal are the same string, so something other than the path
    /// must separate them.
    /// </summary>
    public const string UpdateLocal = "api/v1/target-assignments/{id}";
    public const string DeleteLocal = "api/v1/target-assignments/{id}";
    public const string GetLocal = "api/v1/target-assignments/{id}";
    /// <summary>
    /// override and notes each add one segment after {id}, a pattern the global routes repeat under
    /// global/{id}.
    /// </summary>
    public const string OverrideLocal = "api/v1/target-assignments/{id}/override";
    public const string UpdateNotesLocal = "api/v1/target-assignments/{id}/notes";
    public const string ResolveVisibilityTargetAssignments = "api/v1/target-assignments/visibility";
    public const string BatchUpdateLocal = "api/v1/target-assignments/batch-update";

    public const string GetGlobalTargetAssignmentType = "api/v1/target-assignments/global/{id}/type";
    /// <summary>
    /// The literal global stands where GetLocal takes {id}, so the two templates have the same
    /// segment count.
    /// </summary>
    public const string GetAllGlobal = "api/v1/target-assignments/global";
    /// <summary>
    /// Unlike CreateLocal, which reuses the list path, this route appends create.
    /// </summary>
    public const string CreateGlobal = "api/v1/target-assignments/global/create";
    public const string UpdateGlobal = "api/v1/target-assignments/global/{id}";
    public const string DeleteGlobal = "api/v1/target-assignments/global/{id}";
    public const string GetGlobal = "api/v1/target-assignments/global/{id}";
    public const string OverrideGlobal = "api/v1/target-assignments/global/{id}/override";
    public const string UpdateNotesGlobal = "api/v1/target-assignments/global/{id}/notes";

    public const string GetRecommendedApprovals = "api/v1/target-assignments/recommended-approvals";
    public const string UpdateRecommendedApprovals = "api/v1/target-assignments/recommended-approvals/update";
    /// <summary>
    /// The computer literal makes this route one segment longer than
    /// UpdateOptionalTargetAssignmentApproval, so the two never share a shape.
    /// </summary>
    public const string GetAllOptionalTargetAssignmentApprovalsForComputer = "api/v1/target-assignments/optional-target-assignment-approvals/computer/{computerId}";
    public const string UpdateOptionalTargetAssignmentApproval = "api/v1/target-assignments/optional-target-assignment-approvals/{id}";

    /// <summary>
    /// Reading and updating the order use separate literal paths, maintenance-item-orders and
    /// update-maintenance-item-order.
    /// </summary>
    public const string GetMaintenanceItemOrder = "api/v1/target-assignments/maintenance-item-orders";
    public const string UpdateMaintenanceItemOrder = "api/v1/target-assignments/update-maintenance-item-order";

    public const string Duplicate = "api/v1/target-assignments/duplicate";

    /// <summary>
    /// The what-if variant below differs only by its -what-if suffix.
    /// </summary>
    public const string MigrateToSupersedingAssignment = "api/v1/target-assignments/migrate-to-superseding-assignment";
    public const string MigrateToSupersedingAssignmentWhatIf = "api/v1/target-assignments/migrate-to-superseding-assignment-what-if";

    /// <summary>
    /// Same string as UpdateChangeRequestForNewDeployment.
    /// </summary>
    public const string GetChangeRequest = "api/v1/target-assignments/change-request/{changeRequestId}";
    public const string GetAllChangeRequests = "api/v1/target-assignments/change-requests";
    /// <summary>
    /// {deploymentId} sits where other routes put {id}. With deploymentId 7, this expands to
    /// api/v1/target-assignments/7/change-requests.
    /// </summary>
    public const string GetAllChangeRequestsForDeployment = "api/v1/target-assignments/{deploymentId}/change-requests";
    /// <summary>
    /// Change requests for an existing deployment nest under {deploymentId}. The new-deployment
    /// pair below omits that segment and starts directly from change-request.
    /// </summary>
    public const string CreateChangeRequestForExistingDeployment = "api/v1/target-assignments/{deploymentId}/change-request";
    public const string UpdateChangeRequestForExistingDeployment = "api/v1/target-assignments/{deploymentId}/change-request/{changeRequestId}";
    public const string CreateChangeRequestForNewDeployment = "api/v1/target-assignments/change-request";
    public const string UpdateChangeRequestForNewDeployment = "api/v1/target-assignments/change-request/{changeRequestId}";
    /// <summary>
    /// Appends diff to the GetChangeRequest path.
    /// </summary>
    public const string GetChangeRequestDiff = "api/v1/target-assignments/change-request/{changeRequestId}/diff";

    public const string MigrateDeploymentsToProviderLinks = "api/v1/target-assignments/migrate-deployments-to-provider-links";
}
