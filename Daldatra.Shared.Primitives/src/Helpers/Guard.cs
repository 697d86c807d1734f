/*
 * Argument checks that throw ArgumentNullException named after the caller's argument expression,
 * which CallerArgumentExpression captures. The NotNull attribute tells flow analysis that the
 * value is non-null once a check returns.
 */
using System.Diagnostics.CodeAnalysis;
using System.Runtime.CompilerServices;

namespace Daldatra.Shared.Primitives.Helpers;

public static class Guard
{
    public static void IsNotNull<T>([System.Diagnostics.CodeAnalysis.NotNull] T value, [CallerArgumentExpression("value")] string name = "")
    {
        if (value == null)
        {
            throw new ArgumentNullException(name);
        }
    }
    public static void IsNotNullOrWhiteSpace([System.Diagnostics.CodeAnalysis.NotNull] string value, [CallerArgumentExpression("value")] string name = "")
    {
        if (string.IsNullOrWhiteSpace(value))
        {
            throw new ArgumentNullException(name);
        }
    }
    /// <summary>
    /// This check uses the same test as IsNotNullOrWhiteSpace, so whitespace-only strings throw
    /// too, and they throw ArgumentNullException.
    /// </summary>
    public static void IsNotNullOrEmpty([System.Diagnostics.CodeAnalysis.NotNull] string value, [CallerArgumentExpression("value")] string name = "")
    {
        if (string.IsNullOrWhiteSpace(value))
        {
            throw new ArgumentNullException(name);
        }
    }
}
