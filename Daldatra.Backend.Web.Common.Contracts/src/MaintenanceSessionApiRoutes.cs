/*
 * Defines maintenance session paths, each "api/v1/" followed by its handler's BaseRoute. No shared
 * maintenance-session segment is inserted here, so each handler's BaseRoute carries its full
 * remainder. This differs from MaintenanceActionApiRoutes, which adds a class-level prefix.
 */
using Daldatra.Backend.Web.Common.Handlers.V1.MaintenanceSession.CancelAllSessions;
using Daldatra.Backend.Web.Common.Handlers.V1.MaintenanceSession.CancelSession;
using Daldatra.Backend.Web.Common.Handlers.V1.MaintenanceSession.CancelSessions;
using Daldatra.Backend.Web.Common.Handlers.V1.MaintenanceSession.CancelSessionsForSchedule;
using Daldatra.Backend.Web.Common.Handlers.V1.MaintenanceSession.DxGetAll;
using Daldatra.Backend.Web.Common.Handlers.V1.MaintenanceSession.GetAll;
using Daldatra.Backend.Web.Common.Handlers.V1.MaintenanceSession.Get;
using Daldatra.Backend.Web.Common.Handlers.V1.MaintenanceSession.GetLastSessionLog;
using Daldatra.Backend.Web.Common.Handlers.V1.MaintenanceSession.GetSessionLogs;
using Daldatra.Backend.Web.Common.Handlers.V1.MaintenanceSession.GetOldSessionLogs;
using Daldatra.Backend.Web.Common.Handlers.V1.MaintenanceSession.GetSessionPhases;
using Daldatra.Backend.Web.Common.Handlers.V1.MaintenanceSession.GetSessionStatusCounts;
using Daldatra.Backend.Web.Common.Handlers.V1.MaintenanceSession.RerunAction;
using Daldatra.Backend.Web.Common.Handlers.V1.MaintenanceSession.RerunSession;
using Daldatra.Backend.Web.Common.Handlers.V1.MaintenanceSession.RerunSessions;
using Daldatra.Backend.Web.Common.Handlers.V1.MaintenanceSession.ResumeSession;

namespace Daldatra.Backend.Web.Common.Contracts.V1;

public static class MaintenanceSessionApiRoutes
{
    /// <summary>
    /// GetAllHandler and DxGetAllHandler resolve through this file's MaintenanceSession usings.
    /// MaintenanceActionApiRoutes reads a DxGetAllHandler from the MaintenanceAction namespace, so
    /// the short names repeat across features and depend on each file's imports.
    /// </summary>
    public const string GetAll = $"{ApiRoutes.Base}/{GetAllHandler.BaseRoute}";

    public const string DxGetAll = $"{ApiRoutes.Base}/{DxGetAllHandler.BaseRoute}";
    
    public const string Get = $"{ApiRoutes.Base}/{GetSessionHandler.BaseRoute}";
    
    public const string GetSessionLogs = $"{ApiRoutes.Base}/{GetSessionLogsHandler.BaseRoute}";
    
    /// <summary>
    /// GetSessionLogs and GetOldSessionLogs read separate handlers, so their paths are set
    /// independently.
    /// </summary>
    public const string GetOldSessionLogs = $"{ApiRoutes.Base}/{GetOldSessionLogsHandler.BaseRoute}";

    public const string GetSessionPhases = $"{ApiRoutes.Base}/{GetSessionPhasesHandler.BaseRoute}";

    public const string GetLastSessionLog = $"{ApiRoutes.Base}/{GetLastSessionLogHandler.BaseRoute}";
    
    /// <summary>
    /// Cancellation comes in four scopes, each with its own handler route: one session, several
    /// sessions, all sessions, and the sessions for a schedule.
    /// </summary>
    public const string CancelSession = $"{ApiRoutes.Base}/{CancelSessionHandler.BaseRoute}";
    
    public const string CancelSessions = $"{ApiRoutes.Base}/{CancelSessionsHandler.BaseRoute}";

    public const string CancelAllSessions = $"{ApiRoutes.Base}/{CancelAllSessionsHandler.BaseRoute}";

    public const string CancelSessionsForSchedule = $"{ApiRoutes.Base}/{CancelSessionsForScheduleHandler.BaseRoute}";

    public const string GetSessionStatusCounts = $"{ApiRoutes.Base}/{GetSessionStatusCountsHandler.BaseRoute}";

    /// <summary>
    /// Rerun has single-session, batch and per-action forms, and resume its own route, each through
    /// a separate handler.
    /// </summary>
    public const string RerunSession = $"{ApiRoutes.Base}/{RerunSessionHandler.BaseRoute}";

    public const string RerunSessions = $"{ApiRoutes.Base}/{RerunSessionsHandler.BaseRoute}";
    
    public const string ResumeSession = $"{ApiRoutes.Base}/{ResumeSessionHandler.BaseRoute}";
    
    public const string RerunAction = $"{ApiRoutes.Base}/{RerunActionHandler.BaseRoute}";
}
