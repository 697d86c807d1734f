/*
 * Defines the two outcomes, added or updated, that an add-or-update operation can report.
 */
namespace Daldatra.Shared.Primitives.Collections;
public enum AddOrUpdateResult
{
    Added,
    Updated
}
