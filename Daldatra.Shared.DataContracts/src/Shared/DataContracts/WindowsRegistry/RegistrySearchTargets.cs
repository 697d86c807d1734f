using System;

namespace Daldatra.Shared.DataContracts.WindowsRegistry
{
    /// <summary>
    /// Powers of two, so targets combine: SearchKeys | SearchValueData is 5.
    /// </summary>
    [Flags]
    public enum RegistrySearchTargets
    {
        None = 0,
        SearchKeys = 1,
        SearchValueNames = 2,
        SearchValueData = 4,
    }
}
