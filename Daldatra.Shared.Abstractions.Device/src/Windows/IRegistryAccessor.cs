using Microsoft.Win32;

namespace Daldatra.Shared.Abstractions.Device.Windows;

public interface IRegistryAccessor
{
    /// <summary>
    /// HKEY_LOCAL_MACHINE in this process's view.
    /// </summary>
    IRegistryKey LocalMachine { get; }
    IRegistryKey OpenBaseKey(RegistryHive hKey, RegistryView view);
}
