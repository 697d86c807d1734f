using System.Runtime.Versioning;
using Microsoft.Win32;

namespace Daldatra.Shared.Abstractions.Device.Windows;

[SupportedOSPlatform("windows")]
public class RegistryAccessor : IRegistryAccessor
{
    /// <summary>
    /// Each read builds a new wrapper around the same Registry.LocalMachine object rather than
    /// opening a fresh handle.
    /// </summary>
    public IRegistryKey LocalMachine => new RegistryKeyWrapper(Registry.LocalMachine);

    public IRegistryKey OpenBaseKey(RegistryHive hKey, RegistryView view) => new RegistryKeyWrapper(RegistryKey.OpenBaseKey(hKey, view));

    /// <summary>
    /// The wrapper owns the key it wraps, and Dispose closes it. Keys returned by CreateSubKey and
    /// OpenSubKey get wrappers of their own, which the caller must dispose.
    /// </summary>
    private sealed class RegistryKeyWrapper(RegistryKey key) : IRegistryKey
    {
        public string Name => key.Name;
        public int SubKeyCount => key.SubKeyCount;
        public int ValueCount => key.ValueCount;
        public IRegistryKey CreateSubKey(string subkey, bool writable = true) => new RegistryKeyWrapper(key.CreateSubKey(subkey, writable));
        public void DeleteSubKey(string subkey, bool throwOnMissingSubKey = true) => key.DeleteSubKey(subkey, throwOnMissingSubKey);
        public void DeleteSubKeyTree(string subkey, bool throwOnMissingSubKey = true) => key.DeleteSubKeyTree(subkey, throwOnMissingSubKey);
        public void DeleteValue(string name, bool throwOnMissingValue = true) => key.DeleteValue(name, throwOnMissingValue);
        public string[] GetSubKeyNames() => key.GetSubKeyNames();
        public object? GetValue(string? name) => key.GetValue(name);
        public RegistryValueKind GetValueKind(string? name) => key.GetValueKind(name);
        public string[] GetValueNames() => key.GetValueNames();
        /// <summary>
        /// A missing subkey yields null instead of a wrapper around null.
        /// </summary>
        public IRegistryKey? OpenSubKey(string name, bool writable = false) => key.OpenSubKey(name, writable) is { } subKey ? new RegistryKeyWrapper(subKey) : null;
        public void SetValue(string? name, object value, RegistryValueKind valueKind = RegistryValueKind.Unknown) => key.SetValue(name, value, valueKind);
        public void Dispose() => key.Dispose();
    }
}
