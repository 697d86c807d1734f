namespace Daldatra.Backend.Web.Common.Contracts.V1;

/// <summary>
/// These templates are written out in full rather than built from a shared base. Changing the
/// prefix means editing every constant.
/// </summary>
public static class ScheduleApiRoutes
{
    /// <summary>
    /// Get all schedules
    /// </summary>
    public const string GetAll = "api/v1/schedules";

    /// <summary>
    /// Get a schedule
    /// </summary>
    public const string Get = "api/v1/schedules/{scheduleId}";

    /// <summary>
    /// Update a schedule
    /// </summary>
    public const string Update = "api/v1/schedules/{scheduleId}";

    /// <summary>
    /// Create a schedule
    /// </summary>
    public const string Create = "api/v1/schedules";

    /// <summary>
    /// Delete a schedule
    /// </summary>
    public const string Delete = "api/v1/schedules/{scheduleId}";

    /// <summary>
    /// Run a schedule immediately
    /// </summary>
    public const string RunScheduleNow = "api/v1/schedules/{scheduleId}/run-now";

    /// <summary>
    /// Get Running Schedule Ids
    /// </summary>
    public const string GetRunningScheduleIds = "api/v1/schedules/running-schedule-ids";

    /// <summary>
    /// Cancel a running schedule
    /// </summary>
    public const string Cancel = "api/v1/schedules/{scheduleId}/cancel";

    /// <summary>
    /// Duplicate a schedule
    /// </summary>
    public const string DuplicateSchedule = "api/v1/schedules/{scheduleId}/duplicate";

    /// <summary>
    /// Bulk update schedule status
    /// </summary>
    public const string BulkUpdateStatus = "api/v1/schedules/bulk-update-status";

    /// <summary>
    /// Bulk run now
    /// </summary>
    public const string BulkRunNow = "api/v1/schedules/bulk-run-now";

    /// <summary>
    /// Bulk delete
    /// </summary>
    public const string BulkDelete = "api/v1/schedules/bulk-delete";

    /// <summary>
    /// Bulk cancel
    /// </summary>
    public const string BulkCancel = "api/v1/schedules/bulk-cancel";
}
