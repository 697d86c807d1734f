/*
 * Pairs start and stop paths for the Hangfire server. Each is "api/v1/" followed by the matching
 * handler's BaseRoute.
 */
using Daldatra.Backend.Web.Common.Handlers.V1.DevInstanceManagement.StartHangfireServer;
using Daldatra.Backend.Web.Common.Handlers.V1.DevInstanceManagement.StopHangfireServer;

namespace Daldatra.Backend.Web.Common.Contracts.V1;


public static class DevInstanceManagementApiRoutes
{
    public const string StartHangfireServer = $"{ApiRoutes.Base}/{StartHangfireServerHandler.BaseRoute}";
    public const string StopHangfireServer = $"{ApiRoutes.Base}/{StopHangfireServerHandler.BaseRoute}";
}
