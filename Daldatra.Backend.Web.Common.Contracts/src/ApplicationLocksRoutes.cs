/*
 * Composes the application-lock paths by nesting: each constant extends EndpointBase, so
 * EventStream becomes "api/v1/application-locks/realtime-event-stream".
 */
using Daldatra.Backend.Web.Common.Handlers.V1.ApplicationLock.GetCancellationRequestedApplicationLocksStream;

namespace Daldatra.Backend.Web.Common.Contracts.V1;

public static class ApplicationLocksRoutes
{
    public const string EndpointBase = $"{ApiRoutes.Base}/application-locks";

    public const string EventStream = $"{EndpointBase}/realtime-event-stream";

    public const string RequestCancellation = $"{EndpointBase}/request-cancellation";
}
