/*
 * Splits an assembly's informational version at its first plus sign into version and commit parts,
 * with null for any part that is absent.
 */
using System.Reflection;

namespace Daldatra.Shared.Extensions;

public static class AssemblyExtensions
{
  public static (string? InformationalVersionNumber, string? CommitHash) ExtractAssemblyVersionParts(
    this Assembly assembly)
  {
    var informationalVersion = assembly.GetCustomAttribute<AssemblyInformationalVersionAttribute>()?
      .InformationalVersion;

    if (informationalVersion is null)
    {
      return (null, null);
    }

    var indexOfPlus = informationalVersion.IndexOf('+', StringComparison.Ordinal);
    if (indexOfPlus == -1)
    {
      return (informationalVersion, null);
    }

    // For "1.2.3+abc" this gives ("1.2.3", "abc"); any later plus signs stay in the second part.
    return
    (
      informationalVersion[..indexOfPlus],
      informationalVersion[(indexOfPlus + 1)..]
    );
  }
}
