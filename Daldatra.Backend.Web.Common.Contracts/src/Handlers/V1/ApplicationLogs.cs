namespace Daldatra.Backend.Web.Common.Handlers.V1.ApplicationLogs
{
    namespace ClearSourceContext { public static class ClearSourceContextHandler { } }
    namespace ClearSourceContexts { public static class ClearSourceContextsHandler { } }
    namespace GetSourceContexts { public static class GetSourceContextsHandler { } }
    namespace ToggleStreaming { public static class ToggleStreamingHandler { } }
}
