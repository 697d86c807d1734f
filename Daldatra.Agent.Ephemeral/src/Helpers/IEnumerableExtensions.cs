/*
 * Lets an IEnumerator be used directly in foreach, which accepts a GetEnumerator extension method.
 */
using System.Collections.Generic;
using Daldatra.Agent.Ephemeral.Services.PowerShellExecutionHost;
using Daldatra.Shared.Primitives;

namespace Daldatra.Agent.Ephemeral.Helpers;

public static class IEnumerableExtensions
{
    public static IEnumerator<T> GetEnumerator<T>(this IEnumerator<T> enumerator) => enumerator;
}
