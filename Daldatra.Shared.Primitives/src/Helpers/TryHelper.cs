/*
 * Runs each action in order and swallows any exception so the rest still run. The second form
 * passes each exception to onError, and exceptions from onError are swallowed as well.
 */
namespace Daldatra.Shared.Primitives.Helpers;

public static class TryHelper
{
    public static void TryAll(params Action[] actions)
    {
        foreach (var action in actions)
        {
            try
            {
                action();
            }
            catch { }
        }
    }

    public static void TryAll(Action<Exception> onError, params Action[] actions)
    {
        foreach (var action in actions)
        {
            try
            {
                action();
            }
            catch (Exception ex)
            {
                try
                {
                    onError(ex);
                }
                catch { }
            }
        }
    }
}
