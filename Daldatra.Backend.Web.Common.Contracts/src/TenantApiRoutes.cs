namespace Daldatra.Backend.Web.Common.Contracts.V1;

/// <summary>
/// The literal segments "bulk-create", "activate", "software-from-inventory" and the others are
/// matched before "{id}". A new literal sibling must not look like a tenant id.
/// </summary>
public static class TenantApiRoutes
{
    /// <summary>
    /// Base route for generating URLs to tenant pages. These links can be used to base off more specific URLs.
    /// </summary>
    public const string Base = "api/v1/tenants";

    /// <summary>
    /// Get all tenants
    /// </summary>
    public const string GetAll = Base;

    /// <summary>
    /// Create a tenant
    /// </summary>
    public const string Create = Base;

    /// <summary>
    /// Get a tenant
    /// </summary>
    public const string Get = $"{Base}/{{id}}";

    /// <summary>
    /// Update a tenant
    /// </summary>
    public const string Update = $"{Base}/{{id}}";

    /// <summary>
    /// Update the azure tenant link for a tenant
    /// </summary>
    public const string UpdateAzureTenantLink = $"{Base}/update-azure-tenant-link";

    /// <summary>
    /// Bulk create tenants by name
    /// </summary>
    public const string BulkCreate = $"{Base}/bulk-create";

    /// <summary>
    /// Bulk delete tenants by id
    /// </summary>
    public const string BulkDelete = $"{Base}/bulk-delete";

    /// <summary>
    /// Merge tenants by primary id and tenant ids
    /// </summary>
    public const string BulkMerge = $"{Base}/bulk-merge";

    /// <summary>
    /// Activate a tenant if it is not already active
    /// </summary>
    public const string ActivateTenant = $"{Base}/activate/{{id}}";

    /// <summary>
    /// Deactivate a tenant if it is not already inactive
    /// </summary>
    public const string DeactivateTenant = $"{Base}/deactivate/{{id}}";

    /// <summary>
    /// Get software seen on a computer at a tenant
    /// </summary>
    public const string SoftwareFromInventory = $"{Base}/software-from-inventory/{{id}}";

    /// <summary>
    /// Get all software seen on computers at tenants
    /// </summary>
    public const string AllSoftwareFromInventoryDx = $"{Base}/software-from-inventory/dx";

    /// <summary>
    /// Export software seen on computers at tenants
    /// </summary>
    public const string ExportSoftware = $"{Base}/software-from-inventory/export";

    /// <summary>
    /// Get azure groups at a tenant
    /// </summary>
    public const string GetAzureGroupsAtTenant = $"{Base}/{{id}}/azure-groups";

    /// <summary>
    /// Get azure group at a tenant
    /// </summary>
    public const string GetAzureGroupAtTenant = $"{Base}/{{id}}/azure-groups/{{groupId}}";

    /// <summary>
    /// Get computers excluded from maintenance at a tenant
    /// </summary>
    public const string GetComputersExcludedFromMaintenance = $"{Base}/{{id}}/computers/excluded-from-maintenance";

    /// <summary>
    /// Merge new tags with existing tags for tenants
    /// </summary>
    public const string AddTags = $"{Base}/add-tags";

    /// <summary>
    /// Remove tags from tenants
    /// </summary>
    public const string RemoveTags = $"{Base}/remove-tags";

    /// <summary>
    /// Set parent tenant for tenants
    /// </summary>
    public const string SetParentTenant = $"{Base}/set-parent-tenant";

    /// <summary>
    /// Remove parent tenant for tenants
    /// </summary>
    public const string RemoveParentTenant = $"{Base}/remove-parent-tenant";

    /// <summary>
    /// Resolve assignments at tenants and their effective parents for a maintenance item
    /// </summary>
    public const string ResolveAssignmentsForMaintenanceItem = $"{Base}/resolve-assignments-for-maintenance-item";

    /// <summary>
    /// Get computer counts at tenants
    /// </summary>
    public const string GetComputerCounts = $"{Base}/computer-counts";

    /// <summary>
    /// Get tenants excluded from cross-tenant deployments
    /// </summary>
    public const string GetTenantsExcludedFromCrossTenantDeployments = $"{Base}/excluded-from-cross-tenant-deployments";
}
