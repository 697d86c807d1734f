using System.Runtime.Serialization;

namespace Daldatra.Shared.DataContracts.WindowsRegistry
{
    /// <summary>
    /// ValueName is null for a key-name match.
    /// </summary>
    [DataContract]
    public class RegistrySearchResultDto
    {
        [DataMember]
        public string FullKeyPath { get; init; } = string.Empty;

        [DataMember]
        public RegistrySearchResultType Type { get; init; }

        [DataMember]
        public string? ValueName { get; init; }
    }
}
