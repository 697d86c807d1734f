using System.Runtime.Serialization;

namespace Daldatra.Shared.DataContracts.WindowsRegistry
{
    /// <summary>
    /// Name is the last segment of FullPath, for example "Foo" for "HKEY_LOCAL_MACHINE\SOFTWARE\Foo".
    /// </summary>
    [DataContract]
    public record RegistryKeyDto(
        [property: DataMember] string Name,
        [property: DataMember] string FullPath,
        [property: DataMember] int SubKeyCount,
        [property: DataMember] int ValueCount);
}
