namespace Daldatra.Shared.DataContracts.WindowsRegistry
{
    /// <summary>
    /// Values equal those of Microsoft.Win32.RegistryValueKind, so either casts straight to the other.
    /// </summary>
    public enum RegistryValueKindDto
    {
        None = -1,
        Unknown = 0,
        String = 1,
        ExpandString = 2,
        Binary = 3,
        DWord = 4,
        MultiString = 7,
        QWord = 11,
    }
}
