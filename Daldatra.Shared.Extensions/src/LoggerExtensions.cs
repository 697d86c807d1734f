/*
 * Adds logging helpers that tag entries with the calling member, file and line, and that log
 * operation results only when they failed. Both LogFailure overloads open such a member scope,
 * then log either the captured exception or the failure reason at the chosen level.
 */
using System.Runtime.CompilerServices;
using Daldatra.Shared.Primitives;
using Microsoft.Extensions.Logging;

namespace Daldatra.Shared.Extensions;

public static class LoggerExtensions
{
  /// <summary>
  /// When the logger provider returns no scope, a do-nothing disposable is returned so callers can
  /// always dispose the result.
  /// </summary>
  public static IDisposable BeginMemberScope<T>(
    this ILogger<T> logger,
    [CallerMemberName] string callerName = "",
    [CallerFilePath] string filePath = "",
    [CallerLineNumber] int lineNumber = 0
  ) =>
    logger.BeginScope("`{Caller}` at {FilePath}:{LineNumber}",
      callerName,
      filePath,
      lineNumber
    ) ?? new NoopDisposable();

  public static void LogFailure<T, TResult>(
    this ILogger<T> logger,
    OpResult<TResult> result,
    LogLevel logLevel = LogLevel.Error,
    [CallerMemberName] string callerName = "",
    [CallerFilePath] string filePath = "",
    [CallerLineNumber] int lineNumber = 0
  )
  {
    if (result.IsSuccess)
    {
      return;
    }

    // The caller details are passed on explicitly; otherwise the attributes would capture
    // LogFailure itself instead of its caller.
    using (logger.BeginMemberScope(callerName, filePath, lineNumber))
    {
      if (result.HadException)
      {
        logger.Log(logLevel, result.Exception, "Failed with exception");
      }
      else
      {
        logger.Log(logLevel, "Failed with reason: {reason}", result.Reason);
      }
    }
  }

  public static void LogFailure<T>(
    this ILogger<T> logger,
    OpResult result,
    LogLevel logLevel = LogLevel.Error,
    [CallerMemberName] string callerName = "",
    [CallerFilePath] string filePath = "",
    [CallerLineNumber] int lineNumber = 0
  )
  {
    if (result.IsSuccess)
    {
      return;
    }

    using (logger.BeginMemberScope(callerName, filePath, lineNumber))
    {
      if (result.HadException)
      {
        logger.Log(logLevel, result.Exception, "Failed with exception");
      }
      else
      {
        logger.Log(logLevel, "Failed with reason: {reason}", result.Reason);
      }
    }
  }
}
