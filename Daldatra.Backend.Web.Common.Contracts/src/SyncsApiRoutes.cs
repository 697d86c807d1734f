namespace Daldatra.Backend.Web.Common.Contracts.V1;

/// <summary>
/// The two sync routes have different path styles: one has a "trigger-" prefix and the other does
/// not.
/// </summary>
public static class SyncsApiRoutes
{
    /// <summary>
    /// Trigger user affinity sync
    /// </summary>
    public const string TriggerUserAffinitySync = "api/v1/syncs/trigger-user-affinity-sync";

    /// <summary>
    /// Trigger Azure user sync
    /// </summary>
    public const string TriggerAzureUserSync = "api/v1/syncs/azure-user-sync";
}
