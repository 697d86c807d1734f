namespace Daldatra.Backend.Web.Common.Handlers.V1.MaintenanceSession
{
    namespace CancelAllSessions { public static class CancelAllSessionsHandler { public const string BaseRoute = "cancel-all-sessions"; } }
    namespace CancelSession { public static class CancelSessionHandler { public const string BaseRoute = "cancel-session"; } }
    namespace CancelSessions { public static class CancelSessionsHandler { public const string BaseRoute = "cancel-sessions"; } }
    namespace CancelSessionsForSchedule { public static class CancelSessionsForScheduleHandler { public const string BaseRoute = "cancel-sessions-for-schedule"; } }
    namespace DxGetAll { public static class DxGetAllHandler { public const string BaseRoute = "dx-get-all"; } }
    namespace Get { public static class GetSessionHandler { public const string BaseRoute = "get-session"; } }
    namespace GetAll { public static class GetAllHandler { public const string BaseRoute = "get-all"; } }
    namespace GetLastSessionLog { public static class GetLastSessionLogHandler { public const string BaseRoute = "get-last-session-log"; } }
    namespace GetOldSessionLogs { public static class GetOldSessionLogsHandler { public const string BaseRoute = "get-old-session-logs"; } }
    namespace GetSessionLogs { public static class GetSessionLogsHandler { public const string BaseRoute = "get-session-logs"; } }
    namespace GetSessionPhases { public static class GetSessionPhasesHandler { public const string BaseRoute = "get-session-phases"; } }
    namespace GetSessionStatusCounts { public static class GetSessionStatusCountsHandler { public const string BaseRoute = "get-session-status-counts"; } }
    namespace RerunAction { public static class RerunActionHandler { public const string BaseRoute = "rerun-action"; } }
    namespace RerunSession { public static class RerunSessionHandler { public const string BaseRoute = "rerun-session"; } }
    namespace RerunSessions { public static class RerunSessionsHandler { public const string BaseRoute = "rerun-sessions"; } }
    namespace ResumeSession { public static class ResumeSessionHandler { public const string BaseRoute = "resume-session"; } }
}
