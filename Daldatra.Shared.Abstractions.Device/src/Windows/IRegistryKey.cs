using Microsoft.Win32;

namespace Daldatra.Shared.Abstractions.Device.Windows;

/// <summary>
/// The members of Microsoft.Win32.RegistryKey the agent uses; the defaults give the behaviour of
/// RegistryKey's shorter overloads.
/// </summary>
public interface IRegistryKey : IDisposable
{
    /// <summary>
    /// The full path, starting with the hive's name, e.g. "HKEY_LOCAL_MACHINE\SOFTWARE".
    /// </summary>
    string Name { get; }
    int SubKeyCount { get; }
    int ValueCount { get; }
    IRegistryKey CreateSubKey(string subkey, bool writable = true);
    void DeleteSubKey(string subkey, bool throwOnMissingSubKey = true);
    void DeleteSubKeyTree(string subkey, bool throwOnMissingSubKey = true);
    void DeleteValue(string name, bool throwOnMissingValue = true);
    string[] GetSubKeyNames();
    object? GetValue(string? name);
    RegistryValueKind GetValueKind(string? name);
    string[] GetValueNames();
    /// <summary>
    /// Null when the subkey does not exist.
    /// </summary>
    IRegistryKey? OpenSubKey(string name, bool writable = false);
    /// <summary>
    /// Unknown lets the kind follow the value's type, as RegistryKey.SetValue(name, value) does.
    /// </summary>
    void SetValue(string? name, object value, RegistryValueKind valueKind = RegistryValueKind.Unknown);
}
