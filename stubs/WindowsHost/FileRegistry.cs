// Stand-in for the Windows registry (Microsoft.Win32.Registry) where there is none: one tree of
// keys and typed values per hive, kept in a JSON file so that every agent process on the machine
// sees the same registry. Names compare ignoring case, views share one tree, and errors are thrown
// as Microsoft.Win32.RegistryKey throws them.
using System.Text.Json;
using System.Text.RegularExpressions;
using Daldatra.Shared.Abstractions.Device.Windows;
using Microsoft.Win32;

namespace Daldatra.WindowsHost;

public sealed class FileRegistry(string filePath) : IRegistryAccessor
{
    // Populate keeps the case-insensitive dictionaries when the tree is read back.
    [System.Text.Json.Serialization.JsonObjectCreationHandling(System.Text.Json.Serialization.JsonObjectCreationHandling.Populate)]
    private sealed class Node
    {
        public Dictionary<string, Node> Keys { get; set; } = new(StringComparer.OrdinalIgnoreCase);
        public Dictionary<string, StoredValue> Values { get; set; } = new(StringComparer.OrdinalIgnoreCase);
    }

    private sealed record StoredValue(RegistryValueKind Kind, JsonElement Data);

    public IRegistryKey LocalMachine => OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Default);

    // ClassesRoot gives "HKEY_CLASSES_ROOT", as RegistryKey.Name does.
    public IRegistryKey OpenBaseKey(RegistryHive hKey, RegistryView view) =>
        new Key(this, "HKEY_" + Regex.Replace(hKey.ToString(), "(?<=.)([A-Z])", "_$1").ToUpperInvariant(), [], true);

    /// <summary>
    /// Runs one operation on the whole tree under a lock file, so processes never interleave their
    /// reads and writes, and saves the tree when the operation changed it.
    /// </summary>
    private T Use<T>(Func<Dictionary<string, Node>, T> operation, bool write)
    {
        Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(filePath))!);
        using var fileLock = LockFile.Acquire(filePath + ".lock");
        var hives = File.Exists(filePath)
            ? JsonSerializer.Deserialize<Dictionary<string, Node>>(File.ReadAllText(filePath))!
            : [];
        hives = new(hives, StringComparer.OrdinalIgnoreCase);
        var result = operation(hives);
        if (write)
        {
            File.WriteAllText(filePath, JsonSerializer.Serialize(hives));
        }
        return result;
    }

    private sealed class Key(FileRegistry registry, string hive, string[] path, bool writable) : IRegistryKey
    {
        public string Name => string.Join('\\', [hive, .. path]);
        public int SubKeyCount => Read(node => node.Keys.Count);
        public int ValueCount => Read(node => node.Values.Count);

        public IRegistryKey CreateSubKey(string subkey, bool writable = true)
        {
            Write(node => Walk(node, Split(subkey), create: true));
            return new Key(registry, hive, [.. path, .. Split(subkey)], writable);
        }

        public IRegistryKey? OpenSubKey(string name, bool writable = false) =>
            Read(node => Walk(node, Split(name), create: false)) is null ? null : new Key(registry, hive, [.. path, .. Split(name)], writable);

        public string[] GetSubKeyNames() => Read(node => node.Keys.Keys.ToArray());
        public string[] GetValueNames() => Read(node => node.Values.Keys.ToArray());

        public object? GetValue(string? name) => Read(node => node.Values.TryGetValue(name ?? "", out var value) ? ToObject(value) : null);

        public RegistryValueKind GetValueKind(string? name) =>
            Read(node => node.Values.TryGetValue(name ?? "", out var value) ? value.Kind : throw new IOException("The specified registry value does not exist."));

        /// <summary>
        /// The data is converted to its kind's type, so data that does not fit its kind throws.
        /// </summary>
        public void SetValue(string? name, object value, RegistryValueKind valueKind = RegistryValueKind.Unknown)
        {
            var kind = valueKind != RegistryValueKind.Unknown ? valueKind : value switch
            {
                int => RegistryValueKind.DWord,
                long => RegistryValueKind.QWord,
                byte[] => RegistryValueKind.Binary,
                string[] => RegistryValueKind.MultiString,
                _ => RegistryValueKind.String,
            };
            object data = kind switch
            {
                RegistryValueKind.DWord => Convert.ToInt32(value),
                RegistryValueKind.QWord => Convert.ToInt64(value),
                RegistryValueKind.Binary => (byte[])value,
                RegistryValueKind.MultiString => (string[])value,
                _ => value.ToString()!,
            };
            Write(node => node.Values[name ?? ""] = new StoredValue(kind, JsonSerializer.SerializeToElement(data)));
        }

        public void DeleteValue(string name, bool throwOnMissingValue = true) => Write(node =>
            node.Values.Remove(name) || !throwOnMissingValue ? 0 : throw new ArgumentException("No value exists with that name."));

        public void DeleteSubKey(string subkey, bool throwOnMissingSubKey = true) => Write(node =>
            Walk(node, Split(subkey), create: false) is { Keys.Count: > 0 }
                ? throw new InvalidOperationException("Registry key has subkeys and recursive removes are not supported by this method.")
                : Remove(node, subkey, throwOnMissingSubKey));

        public void DeleteSubKeyTree(string subkey, bool throwOnMissingSubKey = true) => Write(node => Remove(node, subkey, throwOnMissingSubKey));

        public void Dispose()
        {
        }

        private static int Remove(Node node, string subkey, bool throwOnMissingSubKey)
        {
            var parts = Split(subkey);
            var parent = Walk(node, parts[..^1], create: false);
            return parent?.Keys.Remove(parts[^1]) == true || !throwOnMissingSubKey
                ? 0
                : throw new ArgumentException("Cannot delete a subkey tree because the subkey does not exist.");
        }

        private T Read<T>(Func<Node, T> operation) => registry.Use(hives => operation(This(hives)), write: false);

        private void Write<T>(Func<Node, T> operation)
        {
            if (!writable)
            {
                throw new UnauthorizedAccessException("Cannot write to the registry key.");
            }
            registry.Use(hives => operation(This(hives)), write: true);
        }

        private Node This(Dictionary<string, Node> hives)
        {
            if (!hives.TryGetValue(hive, out var root))
            {
                hives[hive] = root = new Node();
            }
            return Walk(root, path, create: false) ?? throw new IOException("Illegal operation attempted on a registry key that has been marked for deletion.");
        }

        private static string[] Split(string path) => path.Split('\\', StringSplitOptions.RemoveEmptyEntries);

        private static Node? Walk(Node node, string[] parts, bool create)
        {
            foreach (var part in parts)
            {
                if (!node.Keys.TryGetValue(part, out var next))
                {
                    if (!create) return null;
                    node.Keys[part] = next = new Node();
                }
                node = next;
            }
            return node;
        }

        private static object? ToObject(StoredValue value) => value.Kind switch
        {
            RegistryValueKind.DWord => value.Data.GetInt32(),
            RegistryValueKind.QWord => value.Data.GetInt64(),
            RegistryValueKind.Binary => value.Data.GetBytesFromBase64(),
            RegistryValueKind.MultiString => value.Data.Deserialize<string[]>(),
            _ => value.Data.GetString(),
        };
    }
}
