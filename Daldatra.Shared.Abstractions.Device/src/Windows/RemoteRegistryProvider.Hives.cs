using System.Diagnostics.CodeAnalysis;
using Microsoft.Win32;

namespace Daldatra.Shared.Abstractions.Device.Windows;

public partial class RemoteRegistryProvider
{
    /// <summary>
    /// Maps a hive's name as RegistryKey.Name writes it, e.g. "HKEY_LOCAL_MACHINE", ignoring case.
    /// </summary>
    private static bool TryGetHive(string name, [NotNullWhen(true)] out RegistryHive? hive)
    {
        // Upper-casing with the invariant culture keeps the match independent of the current
        // culture, so "hkey_users" also maps to Users.
        hive = name.ToUpperInvariant() switch
        {
            "HKEY_CLASSES_ROOT" => RegistryHive.ClassesRoot,
            "HKEY_CURRENT_USER" => RegistryHive.CurrentUser,
            "HKEY_LOCAL_MACHINE" => RegistryHive.LocalMachine,
            "HKEY_USERS" => RegistryHive.Users,
            "HKEY_PERFORMANCE_DATA" => RegistryHive.PerformanceData,
            "HKEY_CURRENT_CONFIG" => RegistryHive.CurrentConfig,
            _ => null,
        };
        // True only for the six names listed; anything else leaves hive null.
        return hive is not null;
    }
}
