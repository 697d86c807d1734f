/*
 * Holds a process-wide logger factory that only the first Init call with a non-null factory sets.
 * Assertion falls back to this factory.
 */
using Microsoft.Extensions.Logging;

namespace Daldatra.Shared.Primitives;

public static class Log
{
    private static ILoggerFactory? _globalLoggerFactory;

    public static ILoggerFactory? GlobalLoggerFactory => _globalLoggerFactory;
    public static ILogger? GlobalLogger { get; private set; }

    public static void Init(ILoggerFactory? factory)
    {
        // The factory is set only while the field is still null. Init(null) changes nothing, so a
        // later call can still install a factory.
        if (Interlocked.CompareExchange(ref _globalLoggerFactory, factory, null) is null)
        {
            GlobalLogger = factory?.CreateLogger("Daldatra");
        }
    }
}
