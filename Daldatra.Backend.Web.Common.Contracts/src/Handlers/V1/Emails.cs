namespace Daldatra.Backend.Web.Common.Handlers.V1.Emails
{
    namespace MaintenanceEmails.Postpone { public static class PostponeHandler { public const string BaseRoute = "postpone"; } }
    namespace MaintenanceEmails.RebootNow { public static class RebootNowHandler { public const string BaseRoute = "reboot-now"; } }
    namespace MaintenanceEmails.UpdateNow { public static class UpdateNowHandler { public const string BaseRoute = "update-now"; } }
}
