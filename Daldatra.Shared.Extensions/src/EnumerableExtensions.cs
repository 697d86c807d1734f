namespace Daldatra.Shared.Extensions;

public static class EnumerableExtensions
{
  public static async IAsyncEnumerable<T> ToAsyncEnumerable<T>(this IEnumerable<T> enumerable)
  {
    foreach (var item in enumerable)
    {
      // Yielding before Task.Yield hands each item out first, then resumes asynchronously before
      // pulling the next one.
      yield return item;
      await Task.Yield();
    }
  }

  // https://github.com/dotnet/runtime/issues/105234
  /// <summary>
  /// Randomizes the order of the elements in a sequence.
  /// </summary>
  /// <typeparam name="TSource">The type of the elements of <paramref name="source"/>.</typeparam>
  /// <param name="source">A sequence of values to randomize.</param>
  /// <returns>A random sequence of values from <paramref name="source"/>.</returns>
  /// <exception cref="ArgumentNullException"><paramref name="source"/> is <see langword="null"/>.</exception>
  public static TSource[] Shuffle<TSource>(this IEnumerable<TSource> source)
  {
    ArgumentNullException.ThrowIfNull(source);

    // An empty array short-circuits to the shared empty instance; other empty sequences still go
    // through ToArray.
    if (source is TSource[] { Length: 0 })
    {
      return Array.Empty<TSource>();
    }

    // Always returns a new array, so the source is never reordered in place.
    var arr = source.ToArray();
    Random.Shared.Shuffle(arr);
    return arr;
  }
}
