namespace Daldatra.Backend.Web.Common.Contracts.V1;

/// <summary>
/// Routes used for getting information about the authenticated user, and for
/// user authentication handshaking (e.g. for OIDC providers)
/// </summary>
public static class UserAuthRoutes
{
    /// <summary>
    /// The root url for user authentication routes
    /// </summary>
    public const string Base = "auth";

    /// <summary>
    /// Get the user data for the authenticated user
    /// </summary>
    public const string Me = $"{Base}/me";

    /// <summary>
    /// Refresh the user's authentication cookie
    /// </summary>
    public const string Refresh = $"{Base}/refresh";

    /// <summary>
    /// Initiate the login process with an external OIDC provider
    /// </summary>
    public const string Login = $"{Base}/login";

    /// <summary>
    /// OIDC provider callback for the login request initiated from the Login route
    /// </summary>
    public const string LoginCallback = $"{Base}/login-callback";

    /// <summary>
    /// Initiate the logout process with an external OIDC provider
    /// </summary>
    public const string Logout = $"{Base}/logout";

    /// <summary>
    /// OIDC provider callback for the logout request initiated from the Logout route
    /// </summary>
    public const string LogoutCallback = $"{Base}/logout-callback";
}
