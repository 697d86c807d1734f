/*
 * Provides fluent helpers that pass a value through an action or function, scope disposable
 * resources made by a factory, and run asynchronous work with failures logged instead of thrown.
 * The With overloads create the resource, hand it to the callback and dispose it even when the
 * callback throws. TryAsync captures the caller's expression, member, file and line through
 * compiler attributes, so the log entry points back to the call site.
 */
using System.Runtime.CompilerServices;
using Microsoft.Extensions.Logging;

namespace Daldatra.Shared.Extensions;

public static class FunctionalExtensions
{
  /// <remarks>Useful for wrapping a constructor invocation in parenthesis/cast operator syntax</remarks>
  public static T Mutate<T>(
    this T obj,
    Action<T> action
  )
  {
    // The same instance comes back after the action runs, so changes the action made are visible
    // to the caller.
    action(obj);
    return obj;
  }

  /// <remarks>Useful for wrapping a constructor invocation in parenthesis/cast operator syntax</remarks>
  public static TOut Pipe<TIn, TOut>(
    this TIn obj,
    Func<TIn, TOut> func
  )
  {
    return func(obj);
  }

  /// <remarks>Useful for wrapping a constructor invocation in parenthesis/cast operator syntax</remarks>
  public static T PipeIf<T>(
    this T obj,
    bool shouldInvoke,
    Func<T, T> func
  )
  {
    // When false, func is never invoked and the input passes through unchanged.
    if (!shouldInvoke)
    {
      return obj;
    }

    return func(obj);
  }

  public static void With<TProduced>(
    this Func<TProduced> factoryFunc,
    Action<TProduced> proc
  )
    where TProduced : IDisposable
  {
    using var item = factoryFunc();

    proc(item);
  }

  public static TResult With<TProduced, TResult>(
    this Func<TProduced> factoryFunc,
    Func<TProduced, TResult> func
  )
    where TProduced : IDisposable
  {
    using var item = factoryFunc();

    return func(item);
  }

  public static async Task With<TProduced>(
    this Func<TProduced> factoryFunc,
    Func<TProduced, Task> asyncProc
  )
    where TProduced : IAsyncDisposable
  {
    var thing = factoryFunc();

    try
    {
      await asyncProc(thing);
    }
    finally
    {
      // The null check lets a factory that returns null skip disposal instead of throwing in the
      // finally block.
      if (thing is not null)
      {
        await thing.DisposeAsync();
      }
    }
  }

  public static async Task<TResult> With<TProduced, TResult>(
    this Func<TProduced> factoryFunc,
    Func<TProduced, Task<TResult>> asyncFunc
  )
    where TProduced : IAsyncDisposable
  {
    var thing = factoryFunc();

    try
    {
      return await asyncFunc(thing);
    }
    finally
    {
      if (thing is not null)
      {
        await thing.DisposeAsync();
      }
    }
  }

  public static Task TryAsync(
    Func<Task> action,
    ILogger? logger = default,
    [CallerArgumentExpression("action")] string actionExpressionName = "",
    [CallerMemberName] string callerName = "",
    [CallerFilePath] string filePath = "",
    [CallerLineNumber] int lineNumber = 0
  )
  {
    // Wraps the action in one that returns null, so catching and logging live only in the generic
    // overload.
    return TryAsync<object?>(async () =>
    {
      await action();
      return default;
    },
      logger,
      actionExpressionName,
      callerName,
      filePath,
      lineNumber
    );
  }

  public static async Task<T?> TryAsync<T>(
    Func<Task<T>> action,
    ILogger? logger = default,
    [CallerArgumentExpression("action")] string actionExpressionName = "",
    [CallerMemberName] string callerName = "",
    [CallerFilePath] string filePath = "",
    [CallerLineNumber] int lineNumber = 0
  )
  {
    try
    {
      return await action();
    }
    catch (Exception ex)
    {
      // Every exception is caught and logged only when a logger was supplied; the method then
      // falls through to return default, so a default result can also mean failure.
      logger?.LogError(ex, "Error executing `{Action}` at {CallerName} in {FilePath}:line {LineNumber}",
        actionExpressionName,
        callerName,
        filePath,
        lineNumber
      );
    }

    return default;
  }
}
