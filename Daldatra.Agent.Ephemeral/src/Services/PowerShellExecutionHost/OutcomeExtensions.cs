/*
 * Converts a Polly Outcome into an OpResult, checking the exception first, then rejecting a null
 * result.
 */
using Daldatra.Shared.Primitives;
using Polly;

namespace Daldatra.Agent.Ephemeral.Services.PowerShellExecutionHost;

public static class OutcomeExtensions
{
    public static OpResult<T> ToOpResult<T>(this Outcome<T> outcome)
    {
        if (outcome.Exception is { } ex)
        {
            return OpResult.Fail<T>(ex);
        }

        // A null result with no exception still fails, so Ok only wraps non-null values.
        if (outcome.Result is null)
        {
            return OpResult.Fail<T>("Unexpected null result, with no exception");
        }

        return OpResult.Ok(outcome.Result);
    }
}
