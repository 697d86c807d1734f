namespace Daldatra.Shared.DataContracts.WindowsRegistry
{
    /// <summary>
    /// Values equal those of Microsoft.Win32.RegistryView, so either casts straight to the other.
    /// </summary>
    public enum RegistryViewDto
    {
        Default = 0,
        Registry64 = 0x100,
        Registry32 = 0x200,
    }
}
