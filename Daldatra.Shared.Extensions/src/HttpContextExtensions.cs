using Microsoft.AspNetCore.Http;

namespace Daldatra.Shared.Extensions;

public static class HttpContextExtensions
{
  public static async Task<string> ReadRequestBodyAsStringAsync(this HttpContext httpContext)
  {
    // Rewinds only when the stream supports it; otherwise reading starts wherever the body was
    // left, which may already be the end.
    if (httpContext.Request.Body.CanSeek)
    {
      httpContext.Request.Body.Seek(0, SeekOrigin.Begin);
    }

    // The reader leaves the request body open, so later readers can still use it.
    using var reader = new StreamReader(httpContext.Request.Body, leaveOpen: true);

    return await reader.ReadToEndAsync();
  }
}
