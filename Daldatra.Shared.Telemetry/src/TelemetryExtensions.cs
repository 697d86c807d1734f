using System.Diagnostics;
using Daldatra.Shared.Primitives;

namespace Daldatra.Shared.Telemetry;

public static class TelemetryExtensions
{
    /// <summary>
    /// Disposing the result adds "&lt;name&gt;.duration_ms" to the activity. For example, "sync"
    /// disposed 250 ms after the call gives sync.duration_ms = 250.
    /// </summary>
    public static CallbackDisposable<(TimeProvider timeProvider, DateTimeOffset startTime, Activity activity, string name)> StartEvent(this Activity activity, string name, TimeProvider? timeProvider = null)
    {
        timeProvider ??= TimeProvider.System;
        var startTime = timeProvider.GetUtcNow();
        return CallbackDisposable.Create((timeProvider, startTime, activity, name), context =>
        {
            var duration = context.timeProvider.GetUtcNow() - context.startTime;
            context.activity.AddTag($"{context.name}.duration_ms", duration.TotalMilliseconds);
        });
    }

    /// <summary>
    /// Adds exception tags to the activity that are namespaced by the event name (i.e.
    /// eventName.exception.message, eventName.exception.stacktrace, eventName.exception.type)
    ///
    /// Unlike OpenTelemetry, this allows an activity/operation to handle more than one exception in the same way
    /// </summary>
    public static void AddEventException(this Activity activity, string eventName, Exception? exception)
    {
        if (exception is null) return;

        activity.AddTag($"{eventName}.exception.message", exception.Message);
        // ToString() also includes the type, the message and any inner exceptions, not just the
        // StackTrace property.
        activity.AddTag($"{eventName}.exception.stacktrace", exception.ToString());
        activity.AddTag($"{eventName}.exception.type", exception.GetType().ToString());
    }

    /// <summary>
    /// Unconstrained T? does not make a plain value type nullable, so an int argument is always
    /// added, zero included. Pass int? to skip nulls.
    /// </summary>
    public static void AddTagIfNotNull<T>(this Activity activity, string key, T? value)
    {
        if (value is not null)
            activity.AddTag(key, value);
    }

    public static void AddTagIfNotWhitespace(this Activity activity, string key, string? value)
    {
        if (!string.IsNullOrWhiteSpace(value))
            activity.AddTag(key, value);
    }
}
