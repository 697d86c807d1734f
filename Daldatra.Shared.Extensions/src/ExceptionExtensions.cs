/*
 * Flattens an exception and its inner-exception chain into type-and-message lines joined by
 * arrows.
 */
namespace Daldatra.Shared.Extensions;

public static class ExceptionExtensions
{
  public static string GenerateDetailedExceptionMessage(this Exception ex)
  {
    return $"{ex.GetType().Name}: {ex.Message}"
      + (ex.InnerException is not null ? $"\n -> {GenerateDetailedExceptionMessage(ex.InnerException)}" : "");
  }
}
