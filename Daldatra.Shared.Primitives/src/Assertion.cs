/*
 * Assertion helpers that check a condition and, on failure, report it with the caller's member
 * name, file and line. AssertTrue, AssertEqual and Fail all send their message to LogAndThrow.
 * LogAndThrow builds an AssertionFailedException and attaches the caller's stack trace to it. It
 * then logs through the given logger, falling back to the global factory in Log and then to
 * standard error. If a debugger is attached it breaks there, and it throws only when shouldThrow
 * is true.
 */
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.CompilerServices;
using System.Runtime.ExceptionServices;
using Microsoft.Extensions.Logging;

namespace Daldatra.Shared.Primitives;

public static class Assertion
{
    /// <summary>
    /// CallerArgumentExpression fills expressionName with the caller's source text, so the message
    /// quotes the exact condition that was false.
    /// </summary>
    public static void AssertTrue([DoesNotReturnIf(false)] this bool expression, ILogger? logger = null, bool shouldThrow = true, [CallerArgumentExpression(nameof(expression))] string? expressionName = "", [CallerMemberName] string? callerName = "", [CallerFilePath] string? filePath = "", [CallerLineNumber] int lineNumber = 0)
    {
        if (!expression)
        {
            LogAndThrow($"`{expressionName}` evaluated to false", logger, shouldThrow, callerName, filePath, lineNumber);
        }
    }

    public static void AssertEqual<T>(this T actual, T expected, ILogger? logger = null, bool shouldThrow = true, [CallerArgumentExpression(nameof(actual))] string? actualExpressionName = "", [CallerArgumentExpression(nameof(expected))] string? expectedExpressionName = "", [CallerMemberName] string? callerName = "", [CallerFilePath] string? filePath = "", [CallerLineNumber] int lineNumber = 0)
    {
        // Compares with the default equality comparer for T. For example, x.AssertEqual(3) with x
        // equal to 2 produces "Expected `x` to equal `3` (3) but instead got `2`".
        if (!EqualityComparer<T>.Default.Equals(expected, actual))
        {
            LogAndThrow($"Expected `{actualExpressionName}` to equal `{expectedExpressionName}` ({expected}) but instead got `{actual}`", logger, shouldThrow,
                callerName, filePath, lineNumber);
        }
    }

    public static void Fail(string message, ILogger? logger = null, [DoesNotReturnIf(true)] bool shouldThrow = true, [CallerMemberName] string? callerName = "", [CallerFilePath] string? filePath = "", [CallerLineNumber] int lineNumber = 0)
    {
        LogAndThrow(message, logger, shouldThrow, callerName, filePath, lineNumber);
    }

    /// <summary>
    /// Keeping this method out of inlining keeps it as its own frame, so the two frames skipped
    /// below are always this method and the public assertion that called it.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    private static void LogAndThrow(string message, ILogger? logger, [DoesNotReturnIf(true)] bool shouldThrow, string? callerName, string? filePath, int lineNumber)
    {
        var exception = new AssertionFailedException(message, callerName, filePath, lineNumber);

        // Capture the stack trace and attach it to the exception
        var stackTrace = new EnhancedStackTrace(new StackTrace(2, fNeedFileInfo: true)); // skip this and calling frame
        // The trace is attached before the exception is thrown, so the thrown exception reports
        // the assertion site rather than only this method.
        ExceptionDispatchInfo.SetRemoteStackTrace(exception, stackTrace.ToString());

        // Log the error with full stack trace
        logger ??= Log.GlobalLoggerFactory?.CreateLogger("Daldatra.Assertion");
        // With no logger passed in and no global factory set, the failure still reaches standard
        // error.
        if (logger != null)
        {
            logger.LogCritical(exception, message);
        }
        else
        {
            Console.Error.WriteLine($"ASSERTION FAILED: {message}");
        }

        if (Debugger.IsAttached)
        {
            Debugger.Break();
        }

        // Throw an exception
        if (shouldThrow)
        {
            // ExceptionDispatchInfo.Throw keeps the stack trace attached above on the exception it
            // throws.
            ExceptionDispatchInfo.Throw(exception);
        }
    }
}

/// <summary>
/// Thrown when an assertion fails.
/// </summary>
public class AssertionFailedException : Exception
{
    public string? CallerName { get; }
    public string? CallerFilePath { get; }
    public int CallerLineNumber { get; }

    public AssertionFailedException(string message, [CallerMemberName] string? callerName = "", [CallerFilePath] string? filePath = "", [CallerLineNumber] int lineNumber = 0)
        : base($"{message} at {callerName} in {filePath}:line {lineNumber}")
    {
        CallerName = callerName;
        CallerFilePath = filePath;
        CallerLineNumber = lineNumber;
    }

    public AssertionFailedException(string message, Exception innerException, [CallerMemberName] string? callerName = "", [CallerFilePath] string? filePath = "", [CallerLineNumber] int lineNumber = 0)
        : base($"{message} at {callerName} in {filePath}:line {lineNumber}", innerException)
    {
        CallerName = callerName;
        CallerFilePath = filePath;
        CallerLineNumber = lineNumber;
    }
}
