/*
 * True only in Development with IS_ASPIRE parsing as true; missing or unparsable values give
 * false.
 */
using Microsoft.Extensions.Hosting;

namespace Daldatra.Shared.Extensions;

public static class HostEnvironmentExtensions
{
  public static bool IsAspire(this IHostEnvironment hostEnvironment) =>
    hostEnvironment.IsDevelopment()
    && bool.TryParse(Environment.GetEnvironmentVariable("IS_ASPIRE"), out var isAspire)
    && isAspire;
}
