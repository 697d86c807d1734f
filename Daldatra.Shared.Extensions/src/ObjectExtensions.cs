/*
 * Apply either runs an action and returns the same item or maps it through a function;
 * AsTaskResult wraps a value in a completed task.
 */
namespace Daldatra.Shared.Extensions;

public static class ObjectExtensions
{
  public static T Apply<T>(
    this T item,
    Action<T> action
  )
  {
    action(item);
    return item;
  }

  public static TOutput Apply<TInput, TOutput>(
    this TInput item,
    Func<TInput, TOutput> func
  )
  {
    return func(item);
  }

  public static Task<T> AsTaskResult<T>(this T item) => Task.FromResult(item);
}
