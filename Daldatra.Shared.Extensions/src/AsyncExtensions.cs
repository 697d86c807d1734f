namespace Daldatra.Shared.Extensions;

public static class AsyncExtensions
{
  public static async Task AsAwaitable(this CancellationToken ct, bool throwsOnCompletion = true)
  {
    try
    {
      // A delay of -1 waits forever, so this completes only when ct is cancelled, surfacing as an
      // exception.
      await Task.Delay(-1, ct);
    }
    catch
    {
      if (throwsOnCompletion)
      {
        throw;
      }
    }
  }
}
