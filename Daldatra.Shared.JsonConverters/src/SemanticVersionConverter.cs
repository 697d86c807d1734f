/*
 * Reads and writes SemanticVersion and NuGetVersion values as JSON strings through
 * Newtonsoft.Json. On read, a null token or empty string becomes null, and a non-string or
 * unparsable token throws. On write, the normalized string is emitted.
 */
using System;

using Newtonsoft.Json;

using NuGet.Versioning;

namespace Daldatra.Shared.JsonConverters;

public class SemanticVersionConverter : JsonConverter
{
	public override bool CanConvert(Type objectType) => objectType == typeof(SemanticVersion) || objectType == typeof(NuGetVersion);

	public override object? ReadJson(JsonReader reader, Type objectType, object? existingValue, JsonSerializer serializer)
	{
		var value = reader.Value;
		if (value == null)
		{
			return null;
		}

		if (value is string s)
		{
			if (s == string.Empty)
			{
				return null;
			}

			// Strict SemVer parsing is tried first unless NuGetVersion was requested. The more
			// lenient NuGetVersion parse then accepts forms such as four-part versions.
			if (objectType != typeof(NuGetVersion) &&
				SemanticVersion.TryParse(s, out var ver))
			{
				return ver;
			}

			if (NuGetVersion.TryParse(s, out var ngVer))
			{
				return ngVer;
			}
		}
		throw new ArgumentException($"{reader.Path} must be a semantic version string");
	}

	public override void WriteJson(JsonWriter writer, object? value, JsonSerializer serializer)
	{
		// NuGetVersion derives from SemanticVersion, so both types are handled here.
		if (value is SemanticVersion semanticVersion)
		{
			serializer.Serialize(writer, semanticVersion.ToNormalizedString());
		}
		else if (value is string stringValue)
		{
			// Parse throws on an invalid string instead of reaching the ArgumentException below.
			serializer.Serialize(writer, NuGetVersion.Parse(stringValue).ToNormalizedString());
		}
		else
		{
			throw new ArgumentException($"{writer.Path} can only accept a SemanticVersion or semver-formatted string");
		}
	}
}
