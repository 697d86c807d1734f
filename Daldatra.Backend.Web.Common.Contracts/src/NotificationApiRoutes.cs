/*
 * Builds notification paths for listing, acknowledging, silencing and un-silencing notifications,
 * each from its handler's BaseRoute.
 */
using Daldatra.Backend.Web.Common.Handlers.V1.Notifications.Acknowledge;
using Daldatra.Backend.Web.Common.Handlers.V1.Notifications.GetDx;
using Daldatra.Backend.Web.Common.Handlers.V1.Notifications.GetNotifications;
using Daldatra.Backend.Web.Common.Handlers.V1.Notifications.GetUnacknowledgedNotification;
using Daldatra.Backend.Web.Common.Handlers.V1.Notifications.GetUnacknowledgedNotifications;
using Daldatra.Backend.Web.Common.Handlers.V1.Notifications.NotificationsCenter.RemoveSilencedNotification;
using Daldatra.Backend.Web.Common.Handlers.V1.Notifications.SilenceNotification;

namespace Daldatra.Backend.Web.Common.Contracts.V1;

public static class NotificationApiRoutes
{
    public const string GetDx = $"{ApiRoutes.Base}/{GetNotificationDxHandler.BaseRoute}";

    public const string Acknowledge = $"{ApiRoutes.Base}/{AcknowledgeNotificationsHandler.BaseRoute}";

    public const string GetUnacknowledgedNotifications = $"{ApiRoutes.Base}/{GetUnacknowledgedNotificationsHandler.BaseRoute}";

    public const string SilenceNotification = $"{ApiRoutes.Base}/{SilenceNotificationHandler.BaseRoute}";
    
    /// <summary>
    /// The constant adds "ForUser" to its name, while its handler, GetSilencedNotificationsHandler,
    /// does not.
    /// </summary>
    public const string GetSilencedNotificationsForUser = $"{ApiRoutes.Base}/{GetSilencedNotificationsHandler.BaseRoute}";

    /// <summary>
    /// The handler for removing a silenced notification comes from NotificationsCenter, a deeper
    /// namespace than its neighbours.
    /// </summary>
    public const string RemoveSilencedNotification = $"{ApiRoutes.Base}/{RemoveSilencedNotificationHandler.BaseRoute}";
}
