namespace Daldatra.Backend.Web.Common.Contracts.V1;

/// <summary>
/// The webhook is addressed by "{id}" in the path.
/// </summary>
public static class WebHookRoutes
{
    /// <summary>
    /// The endpoint at which a webhook can be invoked. Use an HTTP POST to trigger the webhook
    /// and to execute its scripts.
    /// </summary>
    public const string EndpointBase = "api/v1/webhooks/{id}";
}
