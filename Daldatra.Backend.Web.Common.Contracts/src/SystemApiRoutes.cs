namespace Daldatra.Backend.Web.Common.Contracts.V1;

/// <summary>
/// All routes here are fixed literal paths with no placeholders.
/// </summary>
public static class SystemApiRoutes
{
    /// <summary>
    /// Get Tormetix Server releases
    /// </summary>
    public const string GetReleases = "api/v1/system/releases";

    /// <summary>
    /// Pull the latest Tormetix Server update
    /// </summary>
    public const string PullUpdate = "api/v1/system/pull-update";

    /// <summary>
    /// Get all supported timezones
    /// </summary>
    public const string GetTimezones = "api/v1/system/timezones";

    /// <summary>
    /// Restart the backend containers
    /// </summary>
    public const string RestartBackend = "api/v1/system/restart-backend";

    /// <summary>
    /// Get Tormetix support access grant details
    /// </summary>
    public const string GetTormetixSupportAccessGrantDetails = "api/v1/system/tormetix-support-access-grant-details";

    /// <summary>
    /// Check if Tormetix support access is granted
    /// </summary>
    public const string IsTormetixSupportAccessGranted = "api/v1/system/is-tormetix-support-access-granted";

    /// <summary>
    /// Request session support
    /// </summary>
    public const string RequestSessionSupport = "api/v1/system/request-session-support";

    /// <summary>
    /// Request form support
    /// </summary>
    public const string RequestFormSupport = "api/v1/system/request-form-support";

    /// <summary>
    /// Enable Tormetix support access
    /// </summary>
    public const string EnableTormetixSupportAccess = "api/v1/system/enable-tormetix-support-access";

    /// <summary>
    /// Disable Tormetix support access
    /// </summary>
    public const string DisableTormetixSupportAccess = "api/v1/system/disable-tormetix-support-access";

    /// <summary>
    /// Enqueue a Pendo track event
    /// </summary>
    public const string EnqueuePendoTrackEvent = "api/v1/system/enqueue-pendo-track-event";

    /// <summary>
    /// Update release channel
    /// </summary>
    public const string UpdateReleaseChannel = "api/v1/system/update-release-channel";

    /// <summary>
    /// Reset the system
    /// </summary>
    public const string Reset = "api/v1/system/reset";
}
