using System;
using System.Text.Json;
using System.Text.Json.Serialization;
using Daldatra.Shared.JsonConverters;
using NuGet.Versioning;

namespace Daldatra.Shared.DataContracts.Converters.SemanticVersioning
{
    /// <summary>
    /// System.Text.Json counterpart of the Newtonsoft SemanticVersionConverter: reads a version
    /// string and writes the normalized form.
    /// </summary>
    public class SemanticVersionConverterStj : JsonConverter<SemanticVersion>
    {
        public override SemanticVersion? Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
        {
            // Other tokens throw; a JSON null is turned into null by the serializer before Read is
            // reached.
            if (reader.TokenType != JsonTokenType.String)
            {
                throw new JsonException("A semantic version must be a string");
            }

            return SemanticVersionParser.ParseVersionString(reader.GetString()!);
        }

        public override void Write(Utf8JsonWriter writer, SemanticVersion value, JsonSerializerOptions options)
        {
            // Written normalized, so equal versions always serialize to the same string.
            writer.WriteStringValue(value.ToNormalizedString());
        }
    }
}
