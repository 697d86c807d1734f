namespace Daldatra.Shared.DataContracts.WindowsRegistry
{
    /// <summary>
    /// Numbered explicitly so serialized results keep their meaning if members move.
    /// </summary>
    public enum RegistrySearchResultType
    {
        KeyName = 0,
        ValueName = 1,
        ValueData = 2,
    }
}
