namespace Daldatra.Backend.Web.Common.Handlers.V1.DevInstanceManagement
{
    namespace StartHangfireServer { public static class StartHangfireServerHandler { public const string BaseRoute = "start-hangfire-server"; } }
    namespace StopHangfireServer { public static class StopHangfireServerHandler { public const string BaseRoute = "stop-hangfire-server"; } }
}
