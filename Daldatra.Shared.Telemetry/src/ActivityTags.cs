/*
 * Holds the tag key strings and an activity category enumeration used to label diagnostic
 * activities.
 */
using OpenTelemetry.SemanticConventions;

namespace Daldatra.Shared.Telemetry;

public static class ActivityTags
{
    public const string ActivityType = "activity.type";

    public const string FilePath = "file.path";
    public const string LineNumber = "file.line";
}

public enum ActivityType
{
    /// <summary>
    /// Zero is the enum default, so an unassigned category reads as Unset.
    /// </summary>
    Unset = 0,
    Script = 1,
    Command = 2,
    Maintenance = 3,
    WebServer = 4,
    HttpClient = 5,
    Database = 6,
    BackgroundService = 7,
    Integration = 8,
    IgnorableBackgroundTask = 9,
}
