using System;

namespace Daldatra.Shared.DataContracts.WindowsRegistry.Exceptions
{
    /// <summary>
    /// The data given for a registry value does not fit the value kind it is written as.
    /// </summary>
    public class RegistryValueDataTypeException : Exception
    {
        public RegistryValueDataTypeException(string message) : base(message)
        {
        }
    }
}
