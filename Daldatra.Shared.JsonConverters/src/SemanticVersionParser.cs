/*
 * Parses a version string, preferring strict SemVer and falling back to NuGetVersion's broader
 * syntax; blank or unparsable input yields null instead of throwing.
 */
using NuGet.Versioning;

namespace Daldatra.Shared.JsonConverters;

public static class SemanticVersionParser
{
	public static SemanticVersion? ParseVersionString(string stringVer)
	{
		if (string.IsNullOrWhiteSpace(stringVer))
		{
			return null;
		}

		if (SemanticVersion.TryParse(stringVer, out var ver))
		{
			return ver;
		}
		if (NuGetVersion.TryParse(stringVer, out var ngVer))
		{
			return ngVer;
		}
		return null;
	}
}
