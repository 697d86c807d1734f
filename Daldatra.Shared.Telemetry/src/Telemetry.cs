using System.Diagnostics;
using System.Runtime.CompilerServices;
using Daldatra.Shared.Primitives;

namespace Daldatra.Shared.Telemetry;

/// <summary>
/// Represents the Daldatra telemetry class that provides methods for starting activities and events, and managing the activity context stack.
/// </summary>
public static class Telemetry
{
    /// <summary>
    /// Represents the activity source for Daldatra backend.
    /// </summary>
    public static readonly ActivitySource ActivitySource = new("daldatra.backend");
    private static readonly AsyncLocal<ActivityInitiator?> _activityInitiator = new();
    /// <summary>
    /// Gets the activity initiator if available.
    /// </summary>
    public static ActivityInitiator? ActivityInitiator => _activityInitiator.Value;

    /// <summary>
    /// Starts a new activity initiator scope.
    /// </summary>
    /// <param name="activityType">The type of the activity.</param>
    /// <param name="activityName">The name of the activity.</param>
    /// <param name="filePath">The path of the file where the scope was started.</param>
    /// <param name="lineNumber">The line number where the scope was started.</param>
    /// <returns>A CallbackDisposable object.</returns>
    public static CallbackDisposable<ActivityInitiator?> StartActivityInitiatorScope(ActivityType activityType, string activityName,
        [CallerFilePath] string filePath = "", [CallerLineNumber] int lineNumber = 0)
    {
        // AsyncLocal flows to awaited continuations and child tasks, so an initiator set here is
        // seen by activities started further down the async call chain but not by unrelated flows.
        var parentContext = _activityInitiator.Value;
        _activityInitiator.Value = new ActivityInitiator(activityType, activityName, filePath, lineNumber);
        // Disposing restores the previous initiator rather than clearing it, so nested scopes
        // unwind in stack order. Disposing out of order would leave a stale initiator in place for
        // the rest of the flow. The lambda is static, so the parent travels through the
        // disposable's state instead of a captured closure.
        return CallbackDisposable.Create(parentContext, static parent => _activityInitiator.Value = parent);
    }

    /// <summary>
    /// Starts a new Activity with the specified parameters.
    /// </summary>
    /// <param name="activityType">The type of the activity.</param>
    /// <param name="activityKind">The kind of the activity.</param>
    /// <param name="tags">The tags associated with the activity.</param>
    /// <param name="startTime">The start time of the activity.</param>
    /// <param name="activityName">The name of the activity.</param>
    /// <param name="filePath">The file path of the activity.</param>
    /// <param name="lineNumber">The line number of the activity.</param>
    /// <returns>The started Activity object.</returns>
    public static Activity? StartActivity(ActivityType activityType, ActivityKind activityKind = ActivityKind.Internal, Dictionary<string, object>? tags = null,
        DateTimeOffset startTime = default, [CallerMemberName] string activityName = "", [CallerFilePath] string filePath = "",
        [CallerLineNumber] int lineNumber = 0)
    {
        var creationTags = GetCreationTags(activityType, ActivityInitiator, filePath, lineNumber, tags);
        // Passing default(ActivityContext) as the parent lets ActivitySource fall back to
        // Activity.Current, so the new activity nests under whatever is running. The result is
        // null when no listener samples this source, which is why every caller uses the
        // null-conditional operator.
        return ActivitySource.StartActivity(activityKind, default(ActivityContext), creationTags, null, startTime, activityName);
    }

    /// <summary>
    /// Starts a new Activity with the specified parameters.
    /// </summary>
    /// <param name="activityType">The type of the activity.</param>
    /// <param name="activityName">The name of the activity.</param>
    /// <param name="tags">The tags associated with the activity.</param>
    /// <param name="startTime">The start time of the activity.</param>
    /// <param name="filePath">The file path of the activity.</param>
    /// <param name="lineNumber">The line number of the activity.</param>
    /// <returns>The started Activity object.</returns>
    [OverloadResolutionPriority(1)]
    public static Activity? StartActivity(ActivityType activityType, string activityName, Dictionary<string, object>? tags = null,
        DateTimeOffset startTime = default, [CallerFilePath] string filePath = "", [CallerLineNumber] int lineNumber = 0) =>
        StartActivity(activityType, ActivityKind.Internal, tags, startTime, activityName, filePath, lineNumber);

    /// <summary>
    /// Gets the creation tags for an activity.
    /// </summary>
    /// <param name="activityType">The type of the activity.</param>
    /// <param name="activityInitiator">The initiator of the activity.</param>
    /// <param name="filePath">The file path of the activity.</param>
    /// <param name="lineNumber">The line number of the activity</param>
    /// <param name="additionalTags">Any additional tags for the activity.</param>
    public static List<KeyValuePair<string, object?>> GetCreationTags(ActivityType activityType, ActivityInitiator? activityInitiator = null,
        string? filePath = null, int? lineNumber = null, Dictionary<string, object>? additionalTags = null)
    {
        // The capacity of 7 matches the most built-in tags this method can add: four initiator
        // tags plus the type, file path and line. With two additional tags, for example, the list
        // is sized at 9 and never grows.
        var tags = new List<KeyValuePair<string, object?>>(7 + (additionalTags?.Count ?? 0));
        // Initiator tags are added only while a scope from StartActivityInitiatorScope is active.
        // Outside any scope, an activity carries just its own type and location.
        if (activityInitiator is { } initiator)
        {
            tags.Add(new KeyValuePair<string, object?>("activity.initiator", initiator.Name));
            tags.Add(new KeyValuePair<string, object?>("activity.initiator.type", initiator.Type.ToString()));
            tags.Add(new KeyValuePair<string, object?>("activity.initiator.file.path", initiator.FilePath));
            tags.Add(new KeyValuePair<string, object?>("activity.initiator.file.line", initiator.LineNumber));
        }

        tags.Add(new KeyValuePair<string, object?>(ActivityTags.ActivityType, activityType.ToString()));
        // A caller-info default of "" is not null, so activities started through StartActivity
        // always get a file.path tag, even an empty one. Only direct callers that pass null leave
        // it out.
        if (filePath is { })
        {
            tags.Add(new KeyValuePair<string, object?>(ActivityTags.FilePath, filePath));
        }

        if (lineNumber is not null)
        {
            tags.Add(new KeyValuePair<string, object?>(ActivityTags.LineNumber, lineNumber));
        }

        if (additionalTags is not null)
        {
            // Additional tags are appended after the built-in ones. A key such as "activity.type"
            // therefore appears twice in the creation tags rather than replacing the built-in
            // value.
            tags.AddRange(additionalTags);
        }

        return tags;
    }

    /// <summary>
    /// Sets the activity type for the specified activity.
    /// </summary>
    /// <param name="activity">The activity to set the activity type for.</param>
    /// <param name="activityType">The activity type to set.</param>
    public static void SetActivityType(this Activity activity, ActivityType activityType)
    {
        // Unset is treated as "no information", so it never overwrites or adds a type tag.
        // AddTag appends instead of replacing, so calling this on an activity that already has a
        // type leaves both values on it.
        if (activityType != ActivityType.Unset)
        {
            activity.AddTag(ActivityTags.ActivityType, activityType.ToString());
        }
    }

    /// <summary>
    /// Executes the specified function within an activity event from the current activity.
    /// </summary>
    /// <typeparam name="T">The return type of the function.</typeparam>
    /// <param name="name">The name of the activity event.</param>
    /// <param name="func">The function to execute.</param>
    /// <returns>The result of the executed function.</returns>
    public static T WithActivityEvent<T>(string name, Func<T> func)
    {
        var activity = Activity.Current;
        // The event handle is disposed when the method exits, on both success and failure, so the
        // event's timing covers the whole call. With no current activity, the work still runs but
        // nothing is recorded.
        using var handle = activity?.StartEvent(name);
        try
        {
            return func();
        }
        catch(Exception ex)
        {
            // The exception is recorded against the event name and then rethrown with its original
            // stack trace, so tracing never swallows or alters the failure.
            activity?.AddEventException(name, ex);
            throw;
        }
    }

    /// <summary>
    /// Executes the specified action within an activity event from the current activity.
    /// </summary>
    /// <param name="name">The name of the activity event.</param>
    /// <param name="action">The action to execute.</param>
    public static void WithActivityEvent(string name, Action action)
    {
        var activity = Activity.Current;
        using var handle = activity?.StartEvent(name);
        try
        {
            action();
        }
        catch(Exception ex)
        {
            activity?.AddEventException(name, ex);
            throw;
        }
    }

    /// <summary>
    /// Executes the specified async function within an activity event from the current activity.
    /// </summary>
    /// <typeparam name="T">The return type of the function.</typeparam>
    /// <param name="name">The name of the activity event.</param>
    /// <param name="func">The function to execute.</param>
    /// <returns>A Task representing the asynchronous operation.</returns>
    public static async Task<T> WithActivityEvent<T>(string name, Func<Task<T>> func)
    {
        var activity = Activity.Current;
        // Activity.Current is read before the await. The event therefore stays attached to the
        // activity that was current at the call, even if the awaited work changes
        // Activity.Current.
        using var handle = activity?.StartEvent(name);
        try
        {
            // The await must stay inside the try. Returning the task without awaiting it would
            // close the event and skip exception recording before the work finishes.
            return await func();
        }
        catch(Exception ex)
        {
            activity?.AddEventException(name, ex);
            throw;
        }
    }

    /// <summary>
    /// Executes the specified async function within an activity event from the current activity.
    /// </summary>
    /// <param name="name">The name of the activity event.</param>
    /// <param name="func">The function to execute.</param>
    /// <returns>A Task representing the asynchronous operation.</returns>
    public static async Task WithActivityEvent(string name, Func<Task> func)
    {
        var activity = Activity.Current;
        using var handle = activity?.StartEvent(name);
        try
        {
            await func();
        }
        catch(Exception ex)
        {
            activity?.AddEventException(name, ex);
            throw;
        }
    }

    /// <summary>
    /// Executes the specified function within an activity with the specified activity type and returns the result.
    /// </summary>
    /// <typeparam name="T">The return type of the function.</typeparam>
    /// <param name="activityType">The type of the activity.</param>
    /// <param name="activityName">The name of the activity.</param>
    /// <param name="func">The function to execute, which receives the started activity.</param>
    /// <param name="filePath">The file path where the call is made.</param>
    /// <param name="lineNumber">The line number where the call is made.</param>
    /// <returns>The result of the executed function.</returns>
    public static T WithActivity<T>(ActivityType activityType, string activityName, Func<Activity?, T> func,
        [CallerFilePath] string filePath = "", [CallerLineNumber] int lineNumber = 0)
    {
        // The caller's file and line are passed through explicitly. Otherwise StartActivity's own
        // caller-info defaults would record this helper's location instead of the real call site.
        using var activity = StartActivity(activityType, activityName, null, default(DateTimeOffset), filePath, lineNumber);
        try
        {
            // The activity is handed to the callback so it can add tags. It may be null when the
            // source is not being listened to.
            return func(activity);
        }
        catch(Exception ex)
        {
            // Unlike the event helpers, failures here are recorded on the activity itself, and
            // disposal by the using statement then ends the activity.
            activity?.AddException(ex);
            throw;
        }
    }

    /// <summary>
    /// Executes the specified action within an activity with the specified activity type.
    /// </summary>
    /// <param name="activityType">The type of the activity.</param>
    /// <param name="activityName">The name of the activity.</param>
    /// <param name="action">The action to execute, which receives the started activity.</param>
    /// <param name="filePath">The file path where the call is made.</param>
    /// <param name="lineNumber">The line number where the call is made.</param>
    public static void WithActivity(ActivityType activityType, string activityName, Action<Activity?> action,
        [CallerFilePath] string filePath = "", [CallerLineNumber] int lineNumber = 0)
    {
        using var activity = StartActivity(activityType, activityName, null, default(DateTimeOffset), filePath, lineNumber);
        try
        {
            action(activity);
        }
        catch(Exception ex)
        {
            activity?.AddException(ex);
            throw;
        }
    }

    /// <summary>
    /// Executes the specified function within an activity with the specified activity type and returns the result.
    /// </summary>
    /// <typeparam name="T">The return type of the function.</typeparam>
    /// <param name="activityType">The type of the activity.</param>
    /// <param name="activityName">The name of the activity.</param>
    /// <param name="func">The function to execute, which receives the started activity.</param>
    /// <param name="filePath">The file path where the call is made.</param>
    /// <param name="lineNumber">The line number where the call is made.</param>
    /// <returns>A Task of the result of the executed function.</returns>
    public static async Task<T> WithActivity<T>(ActivityType activityType, string activityName, Func<Activity?, Task<T>> func,
        [CallerFilePath] string filePath = "", [CallerLineNumber] int lineNumber = 0)
    {
        using var activity = StartActivity(activityType, activityName, null, default(DateTimeOffset), filePath, lineNumber);
        try
        {
            // Awaiting inside the using keeps the activity open until the asynchronous work
            // completes. It is stopped only after the result or exception is observed.
            return await func(activity);
        }
        catch(Exception ex)
        {
            activity?.AddException(ex);
            throw;
        }
    }

    /// <summary>
    /// Executes the specified function within an activity with the specified activity type and returns the result.
    /// </summary>
    /// <param name="activityType">The type of the activity.</param>
    /// <param name="activityName">The name of the activity.</param>
    /// <param name="func">The function to execute, which receives the started activity.</param>
    /// <param name="filePath">The file path where the call is made.</param>
    /// <param name="lineNumber">The line number where the call is made.</param>
    /// <returns>A Task.</returns>
    public static async Task WithActivity(ActivityType activityType, string activityName, Func<Activity?, Task> func,
         [CallerFilePath] string filePath = "", [CallerLineNumber] int lineNumber = 0)
    {
        using var activity = StartActivity(activityType, activityName, null, default(DateTimeOffset), filePath, lineNumber);
        try
        {
            await func(activity);
        }
        catch(Exception ex)
        {
            activity?.AddException(ex);
            throw;
        }
    }
}
