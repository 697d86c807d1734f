using Daldatra.Shared.JsonConverters;
using MessagePack;
using MessagePack.Formatters;
using NuGet.Versioning;

namespace Daldatra.Shared.DataContracts.Converters.SemanticVersioning
{
    /// <summary>
    /// MessagePack counterpart of the Newtonsoft SemanticVersionConverter: the version travels as
    /// its normalized string, or nil.
    /// </summary>
    public class SemanticVersionMsgPackFormatter : IMessagePackFormatter<SemanticVersion?>
    {
        /// <summary>
        /// Null is written as nil so the reader can return null without parsing.
        /// </summary>
        public void Serialize(ref MessagePackWriter writer, SemanticVersion? value, MessagePackSerializerOptions options)
        {
            if (value is null)
            {
                writer.WriteNil();
                return;
            }

            writer.Write(value.ToNormalizedString());
        }

        public SemanticVersion? Deserialize(ref MessagePackReader reader, MessagePackSerializerOptions options)
        {
            // Nil is consumed and read as null; any other token must be a string.
            if (reader.TryReadNil())
            {
                return null;
            }

            // The string goes through the same parser as the JSON converters, so all formats
            // accept the same versions.
            return SemanticVersionParser.ParseVersionString(reader.ReadString()!);
        }
    }
}
