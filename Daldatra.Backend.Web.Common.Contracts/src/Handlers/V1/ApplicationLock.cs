namespace Daldatra.Backend.Web.Common.Handlers.V1.ApplicationLock
{
    namespace GetCancellationRequestedApplicationLocksStream { public static class GetCancellationRequestedApplicationLocksStreamHandler { } }
}
