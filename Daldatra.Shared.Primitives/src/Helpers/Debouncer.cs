/*
 * Delays an action until calls with the same key stop arriving for the given wait. The first call
 * starts a one-shot timer stored under the key, and each later call before it fires changes the
 * timer's interval instead of adding a new one. The caller-info overload builds its key from
 * member name, file path and line, so each call site debounces on its own.
 */
using System.Collections.Concurrent;
using System.Runtime.CompilerServices;
using System.Timers;
using Timer = System.Timers.Timer;

namespace Daldatra.Shared.Primitives.Helpers;

public static class Debouncer
{
    private static readonly ConcurrentDictionary<object, Timer> _timers = [];

    public static void Debounce(TimeSpan wait, Action action, [CallerMemberName] string callerMemberName = "", [CallerFilePath] string callerFilePath = "", [CallerLineNumber] int callerLineNumber = -1)
    {
        string key = callerMemberName + "-" + callerFilePath + "-" + callerLineNumber;
        Debounce(wait, action, key);
    }

    public static void Debounce(TimeSpan wait, Action action, string key)
    {
        lock (_timers)
        {
            if (_timers.TryGetValue(key, out var timer))
            {
                // Setting Interval on a started timer restarts its countdown. Only the action from
                // the call that created the timer runs, so actions from later calls for this key
                // are dropped.
                timer.Interval = wait.TotalMilliseconds;
            }
            else
            {
                timer = new Timer(wait.TotalMilliseconds) { AutoReset = false };
                timer.Elapsed += (_, _) =>
                {
                    // Removed before running, so a call that comes while the action runs starts a
                    // new timer instead of resetting this spent one.
                    lock (_timers)
                    {
                        if (_timers.TryRemove(key, out var timer))
                        {
                            timer.Dispose();
                        }
                    }
                    action.Invoke();
                };

                _timers.TryAdd(key, timer);
                timer.Start();
            }
        }
    }
}
