namespace Daldatra.Backend.Web.Common.Contracts.V1;

/// <summary>
/// GetAll and Create share one path, as do Get, Update and Delete under "{tagId}".
/// </summary>
public static class TagApiRoutes
{
    /// <summary>
    /// Get all tags
    /// </summary>
    public const string GetAll = "api/v1/tags";

    /// <summary>
    /// Get a tag
    /// </summary>
    public const string Get = "api/v1/tags/{tagId}";

    /// <summary>
    /// Update a tag
    /// </summary>
    public const string Update = "api/v1/tags/{tagId}";

    /// <summary>
    /// Create a tag
    /// </summary>
    public const string Create = "api/v1/tags";

    /// <summary>
    /// Delete a tag
    /// </summary>
    public const string Delete = "api/v1/tags/{tagId}";
}
