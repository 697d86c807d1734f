namespace Daldatra.Backend.Web.Common.Handlers.V1.Metrics
{
    namespace GetAllProviderLinkMetrics { public static class GetAllProviderLinkMetricsHandler { public const string BaseRoute = "get-all-provider-link-metrics"; } }
    namespace GetAppMetrics { public static class GetAppMetricsHandler { public const string BaseRoute = "get-app-metrics"; } }
    namespace GetCircuitBreakers { public static class GetCircuitBreakersHandler { public const string BaseRoute = "get-circuit-breakers"; } }
    namespace IsolateCircuitBreaker { public static class IsolateCircuitBreakerHandler { public const string BaseRoute = "isolate-circuit-breaker"; } }
    namespace ResetCircuitBreaker { public static class ResetCircuitBreakerHandler { public const string BaseRoute = "reset-circuit-breaker"; } }
}
