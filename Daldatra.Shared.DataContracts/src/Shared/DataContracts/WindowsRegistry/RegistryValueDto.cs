using System.Runtime.Serialization;

namespace Daldatra.Shared.DataContracts.WindowsRegistry
{
    /// <summary>
    /// Only the data member that matches Kind is set: StringValue for String and ExpandString,
    /// BinaryValue (Base64) for Binary, and so on.
    /// </summary>
    [DataContract]
    public class RegistryValueDto
    {
        [DataMember]
        public RegistryValueKindDto Kind { get; init; }

        [DataMember]
        public string ParentKeyPath { get; init; } = string.Empty;

        [DataMember]
        public string ValueName { get; init; } = string.Empty;

        [DataMember]
        public string? StringValue { get; init; }

        [DataMember]
        public string? BinaryValue { get; init; }

        [DataMember]
        public int? DWordValue { get; init; }

        [DataMember]
        public string[]? MultiStringValue { get; init; }

        [DataMember]
        public long? QWordValue { get; init; }
    }
}
