namespace Daldatra.Backend.Web.Common.Contracts.V1;

/// <summary>
/// The literal paths such as "claims", "bulk-delete" and "stop-impersonating" sit at the depth of
/// "{userId}" and are matched before it.
/// </summary>
public static class UserApiRoutes
{
    /// <summary>
    /// Get all users
    /// </summary>
    public const string GetAll = "api/v1/users";

    /// <summary>
    /// Get a user
    /// </summary>
    public const string Get = "api/v1/users/{userId}";

    /// <summary>
    /// Update a user
    /// </summary>
    public const string Update = "api/v1/users/{userId}";

    /// <summary>
    /// Create a user
    /// </summary>
    public const string Create = "api/v1/users";

    /// <summary>
    /// Create users from persons
    /// </summary>
    public const string CreateFromPerson = "api/v1/users/create-from-person";

    /// <summary>
    /// Delete a user
    /// </summary>
    public const string Delete = "api/v1/users/{userId}";

    /// <summary>
    /// Bulk delete users
    /// </summary>
    public const string BulkDelete = "api/v1/users/bulk-delete";

    /// <summary>
    /// Submit feedback for accessing the platform
    /// </summary>
    public const string SubmitFeedback = "api/v1/users/submit-feedback";

    /// <summary>
    /// Impersonate a user - creates a new auth session that is impersonating the specified user.
    /// A cookie is set to the new session after successful completion.
    /// </summary>
    public const string ImpersonateUser = "api/v1/users/{userId}/impersonate";

    /// <summary>
    /// Stop impersonating a user - restores the auth session to the original admin user.
    /// A cookie is set to the admin's session after successful completion.
    /// </summary>
    public const string StopImpersonatingUser = "api/v1/users/stop-impersonating";

    /// <summary>
    /// Get all user claims
    /// </summary>
    public const string GetClaims = "api/v1/users/claims";

    /// <summary>
    /// Grant user access
    /// </summary>
    public const string GrantAccess = "api/v1/users/grant-access";

    /// <summary>
    /// Remove roles from users
    /// </summary>
    public const string RemoveRoles = "api/v1/users/remove-roles";

    /// <summary>
    /// Add roles to users
    /// </summary>
    public const string AddRoles = "api/v1/users/add-roles";

    /// <summary>
    /// Update user expiration
    /// </summary>
    public const string UpdateExpiration = "api/v1/users/update-expiration";

    /// <summary>
    /// Invalidate per-user cache
    /// </summary>
    public const string InvalidateCache = "api/v1/users/invalidate-cache";
}
