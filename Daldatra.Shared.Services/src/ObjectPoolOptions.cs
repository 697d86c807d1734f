/*
 * Holds a single boolean pool setting, defaulting to true.
 */
using Daldatra.Shared.Primitives.Helpers;

namespace Daldatra.Shared.Services;

public class ObjectPoolOptions
{
    public bool RecycleStaleEntries { get; set; } = true;
}
