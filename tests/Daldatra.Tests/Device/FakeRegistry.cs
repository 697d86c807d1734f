using System.Text.RegularExpressions;
using Daldatra.Shared.Abstractions.Device.Windows;
using Microsoft.Win32;

namespace Daldatra.Tests.Device;

/// <summary>
/// In-memory registry for tests: one tree per hive (views share it), names compared ignoring case
/// and errors thrown as Microsoft.Win32.RegistryKey throws them.
/// </summary>
internal sealed class FakeRegistry : IRegistryAccessor
{
    private sealed class Node
    {
        public readonly Dictionary<string, Node> Keys = new(StringComparer.OrdinalIgnoreCase);
        public readonly Dictionary<string, (object Data, RegistryValueKind Kind)> Values = new(StringComparer.OrdinalIgnoreCase);
    }

    private readonly Dictionary<RegistryHive, Node> _hives = [];

    public IRegistryKey LocalMachine => OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Default);

    // ClassesRoot gives "HKEY_CLASSES_ROOT", as RegistryKey.Name does.
    public IRegistryKey OpenBaseKey(RegistryHive hKey, RegistryView view) =>
        new Key(_hives.TryGetValue(hKey, out var node) ? node : _hives[hKey] = new Node(),
            "HKEY_" + Regex.Replace(hKey.ToString(), "(?<=.)([A-Z])", "_$1").ToUpperInvariant());

    private sealed class Key(Node node, string name) : IRegistryKey
    {
        public string Name => name;
        public int SubKeyCount => node.Keys.Count;
        public int ValueCount => node.Values.Count;

        public IRegistryKey CreateSubKey(string subkey, bool writable = true) => new Key(Walk(subkey, true)!, $@"{name}\{subkey}");
        public IRegistryKey? OpenSubKey(string subkey, bool writable = false) => Walk(subkey, false) is { } sub ? new Key(sub, $@"{name}\{subkey}") : null;
        public string[] GetSubKeyNames() => [.. node.Keys.Keys];
        public string[] GetValueNames() => [.. node.Values.Keys];
        public object? GetValue(string? valueName) => node.Values.TryGetValue(valueName ?? "", out var v) ? v.Data : null;
        public RegistryValueKind GetValueKind(string? valueName) => node.Values.TryGetValue(valueName ?? "", out var v) ? v.Kind : throw new IOException("Value not found.");

        public void SetValue(string? valueName, object value, RegistryValueKind valueKind = RegistryValueKind.Unknown) =>
            node.Values[valueName ?? ""] = (value, valueKind != RegistryValueKind.Unknown ? valueKind : value switch
            {
                int => RegistryValueKind.DWord,
                long => RegistryValueKind.QWord,
                byte[] => RegistryValueKind.Binary,
                string[] => RegistryValueKind.MultiString,
                _ => RegistryValueKind.String,
            });

        public void DeleteSubKey(string subkey, bool throwOnMissingSubKey = true)
        {
            if (node.Keys.TryGetValue(subkey, out var sub) && sub.Keys.Count > 0) throw new InvalidOperationException("Key has subkeys.");
            DeleteSubKeyTree(subkey, throwOnMissingSubKey);
        }

        public void DeleteSubKeyTree(string subkey, bool throwOnMissingSubKey = true)
        {
            if (!node.Keys.Remove(subkey) && throwOnMissingSubKey) throw new ArgumentException("Subkey not found.");
        }

        public void DeleteValue(string valueName, bool throwOnMissingValue = true)
        {
            if (!node.Values.Remove(valueName) && throwOnMissingValue) throw new ArgumentException("Value not found.");
        }

        public void Dispose() { }

        private Node? Walk(string path, bool create)
        {
            var current = node;
            foreach (var part in path.Split('\\', StringSplitOptions.RemoveEmptyEntries))
            {
                if (!current.Keys.TryGetValue(part, out var next))
                {
                    if (!create) return null;
                    current.Keys[part] = next = new Node();
                }
                current = next;
            }
            return current;
        }
    }
}
