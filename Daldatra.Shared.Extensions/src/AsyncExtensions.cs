namespace Daldatra.Shared.Extensions;

public static class AsyncExtensions
{
  public static async Task AsAwaitable(this CancellationToken ct, bool throwsOnCompletion = true)
  {
    try
    {
      // An infinite delay completes only when ct is cancelled, surfacing as an exception.
      await Task.Delay(Timeout.Infinite, ct);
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
