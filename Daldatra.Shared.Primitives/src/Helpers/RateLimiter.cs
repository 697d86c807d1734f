/*
 * Runs an async function at most once per duration for each key. A MemoryCache shared by all
 * callers, reached only through an async lock, remembers keys that ran recently until their
 * entries expire. Calls made while a key is cached are skipped, not queued.
 */
using Microsoft.Extensions.Caching.Memory;
using System.Runtime.CompilerServices;

namespace Daldatra.Shared.Primitives.Helpers;

public static class RateLimiter
{
    private static readonly Mutex<MemoryCache> _cache = new(new MemoryCache(new MemoryCacheOptions()));

    public static async Task Reset(CancellationToken cancellationToken = default)
    {
        using var cacheLock = await _cache.LockAsync(cancellationToken);
        cacheLock.Value.Clear();
    }

    public static async Task Throttle(Func<Task> func, TimeSpan duration, [CallerMemberName] string callerMemberName = "", [CallerFilePath] string callerFilePath = "", [CallerLineNumber] int callerLineNumber = -1, CancellationToken cancellationToken = default)
    {
        string key = callerMemberName + "-" + callerFilePath + "-" + callerLineNumber;
        await Throttle(func, duration, key, cancellationToken);
    }

    public static async Task Throttle(Func<Task> func, TimeSpan duration, string key, CancellationToken cancellationToken = default)
    {
        using var cacheLock = await _cache.LockAsync(cancellationToken);
        if (cacheLock.Value.TryGetValue(key, out _) == false)
        {
            // func is awaited while the lock is held, so throttled calls on every key wait in
            // line. If func throws, Set is skipped, and the next call runs again.
            await func();
            cacheLock.Value.Set(key, string.Empty, duration);
        }
    }
}
