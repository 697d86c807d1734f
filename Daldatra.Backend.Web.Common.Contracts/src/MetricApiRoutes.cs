/*
 * Builds the paths for app metrics, circuit breakers and provider link metrics, each from its
 * handler's BaseRoute.
 */
using Daldatra.Backend.Web.Common.Handlers.V1.Metrics.GetAllProviderLinkMetrics;
using Daldatra.Backend.Web.Common.Handlers.V1.Metrics.GetAppMetrics;
using Daldatra.Backend.Web.Common.Handlers.V1.Metrics.GetCircuitBreakers;
using Daldatra.Backend.Web.Common.Handlers.V1.Metrics.IsolateCircuitBreaker;
using Daldatra.Backend.Web.Common.Handlers.V1.Metrics.ResetCircuitBreaker;

namespace Daldatra.Backend.Web.Common.Contracts.V1;

public static class MetricApiRoutes
{
    public const string GetAppMetrics = $"{ApiRoutes.Base}/{GetAppMetricsHandler.BaseRoute}";

    public const string GetCircuitBreakers = $"{ApiRoutes.Base}/{GetCircuitBreakersHandler.BaseRoute}";

    /// <summary>
    /// Isolating and resetting a circuit breaker use separate handler routes, apart from the
    /// GetCircuitBreakers path above.
    /// </summary>
    public const string IsolateCircuitBreaker = $"{ApiRoutes.Base}/{IsolateCircuitBreakerHandler.BaseRoute}";

    public const string ResetCircuitBreaker = $"{ApiRoutes.Base}/{ResetCircuitBreakerHandler.BaseRoute}";

    public const string GetAllProviderLinkMetrics = $"{ApiRoutes.Base}/{GetAllProviderLinkMetricsHandler.BaseRoute}";
}
