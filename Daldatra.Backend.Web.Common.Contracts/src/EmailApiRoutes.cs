/*
 * Maps the three maintenance-email actions, postpone, reboot now and update now, to "api/v1/" plus
 * each handler's BaseRoute.
 */
using Daldatra.Backend.Web.Common.Handlers.V1.Emails.MaintenanceEmails.Postpone;
using Daldatra.Backend.Web.Common.Handlers.V1.Emails.MaintenanceEmails.RebootNow;
using Daldatra.Backend.Web.Common.Handlers.V1.Emails.MaintenanceEmails.UpdateNow;

namespace Daldatra.Backend.Web.Common.Contracts.V1;

public static class EmailApiRoutes
{
    public const string Postpone = $"{ApiRoutes.Base}/{PostponeHandler.BaseRoute}";
    public const string RebootNow = $"{ApiRoutes.Base}/{RebootNowHandler.BaseRoute}";
    public const string UpdateNow = $"{ApiRoutes.Base}/{UpdateNowHandler.BaseRoute}";
}
