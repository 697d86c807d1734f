namespace Daldatra.Backend.Web.Common.Handlers.V1.Notifications
{
    namespace Acknowledge { public static class AcknowledgeNotificationsHandler { public const string BaseRoute = "acknowledge-notifications"; } }
    namespace GetDx { public static class GetNotificationDxHandler { public const string BaseRoute = "get-notification-dx"; } }
    namespace GetNotifications { public static class GetSilencedNotificationsHandler { public const string BaseRoute = "get-silenced-notifications"; } }
    namespace GetUnacknowledgedNotification { public static class GetUnacknowledgedNotificationHandler { } }
    namespace GetUnacknowledgedNotifications { public static class GetUnacknowledgedNotificationsHandler { public const string BaseRoute = "get-unacknowledged-notifications"; } }
    namespace NotificationsCenter.RemoveSilencedNotification { public static class RemoveSilencedNotificationHandler { public const string BaseRoute = "remove-silenced-notification"; } }
    namespace SilenceNotification { public static class SilenceNotificationHandler { public const string BaseRoute = "silence-notification"; } }
}
