// Stand-in for System.Management (WMI), used where the platform is not Windows. It answers the
// WMI classes and properties the agent asks for from this machine's own facts: the firmware
// tables under /sys/class/dmi/id, /etc/os-release and the runtime's architecture. A property the
// machine has no fact for reads as null.
using System.Collections;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;

namespace System.Management;

public class ManagementBaseObject(IReadOnlyDictionary<string, object?> properties)
{
    /// <summary>
    /// A property name the object does not have gives null in this stub, unlike System.Management,
    /// which throws ManagementException.
    /// </summary>
    public object? this[string propertyName] => properties.GetValueOrDefault(propertyName);

    public object? GetPropertyValue(string propertyName) => this[propertyName];
}

public class ManagementObject(IReadOnlyDictionary<string, object?> properties) : ManagementBaseObject(properties), IDisposable
{
    public void Dispose()
    {
    }
}

public class ManagementObjectCollection(IEnumerable<ManagementBaseObject> objects) : IEnumerable<ManagementBaseObject>, IDisposable
{
    public IEnumerator<ManagementBaseObject> GetEnumerator() => objects.GetEnumerator();

    IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

    public void Dispose()
    {
    }
}

public class ManagementObjectSearcher(string scope, string queryString) : IDisposable
#pragma warning disable CS9113 // the scope names the WMI namespace; this stand-in has only root\CIMV2
{
    private static readonly Regex _query = new(@"^\s*select\s+.+?\s+from\s+(\w+)", RegexOptions.IgnoreCase);

    public ManagementObjectSearcher(string queryString) : this(@"root\CIMV2", queryString)
    {
    }

    public ManagementObjectCollection Get()
    {
        var match = _query.Match(queryString);
        if (!match.Success)
        {
            throw new ManagementException($"Invalid query: {queryString}");
        }
        return MachineFacts.Instances(match.Groups[1].Value);
    }

    public void Dispose()
    {
    }
}

public class ManagementClass(string path) : IDisposable
{
    public ManagementObjectCollection GetInstances() => MachineFacts.Instances(path);

    public void Dispose()
    {
    }
}

public class ManagementException(string message) : Exception(message);

internal static class MachineFacts
{
    private const string DmiDirectory = "/sys/class/dmi/id";

    /// <summary>
    /// Each class the agent queries describes one part of the machine, so each answers with a
    /// single instance.
    /// </summary>
    public static ManagementObjectCollection Instances(string wmiClass)
    {
        // A class not listed gives one instance with no properties, whereas WMI rejects an unknown
        // class with ManagementException.
        Dictionary<string, object?> properties = wmiClass.ToLowerInvariant() switch
        {
            "win32_computersystem" => new() { ["Manufacturer"] = Dmi("sys_vendor"), ["Model"] = Dmi("product_name") },
            "win32_operatingsystem" => new()
            {
                ["Caption"] = OsRelease("PRETTY_NAME") ?? RuntimeInformation.OSDescription,
                ["OSArchitecture"] = Environment.Is64BitOperatingSystem ? "64-bit" : "32-bit",
                ["Version"] = Environment.OSVersion.Version.ToString(),
            },
            "win32_bios" => new()
            {
                ["Manufacturer"] = Dmi("bios_vendor"),
                ["SMBIOSBIOSVersion"] = Dmi("bios_version"),
                ["Version"] = Dmi("bios_version"),
                ["ReleaseDate"] = Dmi("bios_date"),
                ["SerialNumber"] = Dmi("product_serial"),
            },
            "win32_baseboard" => new()
            {
                ["Manufacturer"] = Dmi("board_vendor"),
                ["Product"] = Dmi("board_name"),
                ["Version"] = Dmi("board_version"),
                ["SerialNumber"] = Dmi("board_serial"),
            },
            "win32_systemenclosure" => new()
            {
                ["ChassisTypes"] = int.TryParse(Dmi("chassis_type"), out var chassisType) ? new[] { chassisType } : null,
            },
            "win32_processor" => new() { ["Architecture"] = RuntimeInformation.ProcessArchitecture.ToString() },
            _ => new(),
        };
        return new ManagementObjectCollection([new ManagementObject(properties)]);
    }

    private static string? Dmi(string name)
    {
        try
        {
            var value = File.ReadAllText(Path.Combine(DmiDirectory, name)).Trim();
            return value.Length == 0 ? null : value;
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
        {
            return null;
        }
    }

    private static string? OsRelease(string key)
    {
        if (!File.Exists("/etc/os-release"))
        {
            return null;
        }
        var line = File.ReadLines("/etc/os-release").FirstOrDefault(l => l.StartsWith(key + "="));
        return line?[(key.Length + 1)..].Trim('"');
    }
}
