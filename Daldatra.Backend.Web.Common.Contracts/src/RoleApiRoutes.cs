namespace Daldatra.Backend.Web.Common.Contracts.V1;

/// <summary>
/// Several of the routes here share identical paths: GetRoles and CreateRole, and GetRole,
/// UpdateRole and DeleteRole.
/// </summary>
public static class RoleApiRoutes
{
    /// <summary>
    /// This base is private, so code outside the class can only reach it through the public
    /// constants.
    /// </summary>
    private const string _base = "api/v1/roles";

    /// <summary>
    /// Get all roles
    /// </summary>
    public const string GetRoles = _base;

    /// <summary>
    /// Get a role
    /// </summary>
    public const string GetRole = $"{_base}/{{roleId}}";

    /// <summary>
    /// Create a role
    /// </summary>
    public const string CreateRole = _base;

    /// <summary>
    /// Update a role
    /// </summary>
    public const string UpdateRole = $"{_base}/{{roleId}}";

    /// <summary>
    /// Delete a role
    /// </summary>
    public const string DeleteRole = $"{_base}/{{roleId}}";

    /// <summary>
    /// Clone a role
    /// </summary>
    public const string CloneRole = $"{_base}/{{roleId}}/clone";

    /// <summary>
    /// Get all permissions
    /// </summary>
    public const string GetPermissions = $"{_base}/permissions";
}
