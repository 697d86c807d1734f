/*
 * Gathers hardware and operating-system facts through WMI queries and a TPM lookup. Most
 * single-value getters read the first instance a query returns. They either throw a wrapping
 * exception or return null or empty when the query fails or finds nothing. GetIdentifier joins
 * chosen properties of a WMI class. GetHardwareId hashes four such identifiers, plus the TPM
 * endorsement key, into one tagged fingerprint string. The methods keep no shared state.
 */
using System.Management;
using System.Security.Cryptography;
using System.Text;
using Daldatra.Agent.Persistent.Exceptions;
using Microsoft.Azure.Devices.Provisioning.Security;
using Microsoft.Azure.Devices.Shared;
using Newtonsoft.Json;

namespace Daldatra.Agent.Persistent.Services;

public class SystemDetailsProvider : ISystemDetailsProvider
{
    /// <inheritdoc />
    public string GetBaseBoardSerialNumber(bool strict = true)
    {
        try
        {
            using var searcher = new ManagementObjectSearcher("root\\CIMV2", "SELECT * FROM Win32_BaseBoard");
            using var results = searcher.Get();
            foreach (var obj in results)
            {
                // A null SerialNumber gives an empty string even when strict is true.
                return ((ManagementObject)obj).GetPropertyValue("SerialNumber")?.ToString() ?? string.Empty;
            }
        }
        catch (Exception ex)
        {
            if (strict)
            {
                throw new InvalidSerialNumberException("Failed to retrieve board serial number", ex);
            }
        }

        // Reached when the query finds no instance, or when it threw and strict is false. Only
        // non-strict calls return empty here.
        if (strict)
        {
            throw new InvalidSerialNumberException();
        }
        return string.Empty;
    }

    /// <summary>
    /// Appends, for every instance, each listed property in the given order, with no separators.
    /// Names "X" and "Y" give "XY". Null or unreadable properties are skipped. A failing class
    /// lookup returns whatever was collected so far, which may be empty.
    /// </summary>
    public string GetIdentifier(string pWmiClass, IEnumerable<string> props)
    {
        var results = new StringBuilder();
        try
        {
            using var mc = new ManagementClass(pWmiClass);
            using var moc = mc.GetInstances();
            foreach (var mo in moc)
            {
                foreach (string trait in props)
                {
                    try
                    {
                        var prop = mo[trait];
                        if (prop is null)
                        {
                            continue;
                        }
                        results.Append(prop.ToString());
                    }
                    catch
                    {
                    }
                }
            }
        }
        catch
        {
        }
        return results.ToString();
    }

    /// <inheritdoc />
    public string GetSerialNumber()
    {
        try
        {
            using var searcher = new ManagementObjectSearcher("root\\CIMV2", "SELECT * FROM Win32_Bios");
            using var results = searcher.Get();
            foreach (var obj in results)
            {
                // Returns null despite the non-nullable return type when the property is null, the
                // query fails, or no instance exists. Callers must check for null.
                return ((ManagementObject)obj).GetPropertyValue("SerialNumber")?.ToString()!;
            }
        }
        catch
        {
            return null!;
        }
        return null!;
    }

    public string GetHardwareId()
    {
        var cpu = Hash(GetCPUId());
        var bios = Hash(GetBIOSId());
        var mobo = Hash(GetMainboardId());
        var gpu = Hash(GetGPUId());
        var tpm = GetTPMId();
        // Each component is SHA-1 hashed to 40 uppercase hex characters. An empty identifier still
        // yields a hash, but a missing TPM yields the literal NO_TPM.
        string? tpmHash = tpm is not null ? Hash(tpm) : "NO_TPM";
        return $"IMMYHWID==CPU:{cpu};BIOS:{bios};MOBO:{mobo};GPU:{gpu};TPM:{tpmHash};";
    }

    public string GetMainboardId() => GetIdentifier("Win32_BaseBoard", new[] { "Model", "Manufacturer", "Name", "SerialNumber", "OtherIdentifyingInfo", "PartNumber", "Caption" });

    public string? GetTPMId()
    {
        try
        {
            // Any failure, such as no TPM being present, ends in null instead of an exception.
            using var info = new SecurityProviderTpmHsm(null);
            return Convert.ToBase64String(info.GetEndorsementKey());
        }
        catch
        {
            return null;
        }
    }

    public string GetBIOSId() => GetIdentifier("Win32_BIOS", new[] { "Manufacturer", "SMBIOSBIOSVersion", "IdentificationCode", "SerialNumber", "ReleaseDate", "Version" });

    public string GetCPUId() => GetIdentifier("Win32_Processor", new[] { "UniqueId", "ProcessorId", "Name", "Manufacturer" });

    public string GetGPUId() => GetIdentifier("Win32_VideoController", new[] { "Name", "InstallDate" });

    public string GetManufacturer()
    {
        try
        {
            using var searcher = new ManagementObjectSearcher("SELECT Manufacturer FROM Win32_ComputerSystem");
            using var results = searcher.Get();
            foreach (var obj in results)
            {
                // A null Manufacturer returns null. A failed query or no instance throws.
                return ((ManagementObject)obj)["Manufacturer"]?.ToString()!;
            }
        }
        catch (Exception ex)
        {
            throw new InvalidOperatingSystemNameException("Failed to retrieve manufacturer", ex);
        }
        throw new InvalidOperatingSystemNameException("Failed to retrieve manufacturer");
    }

    public string GetOperatingSystemName()
    {
        try
        {
            using var searcher = new ManagementObjectSearcher("SELECT Caption FROM Win32_OperatingSystem");
            using var results = searcher.Get();
            foreach (var obj in results)
            {
                return ((ManagementObject)obj)["Caption"]?.ToString()!;
            }
        }
        catch (Exception ex)
        {
            throw new InvalidOperatingSystemNameException("Failed to retrieve operating system name", ex);
        }

        throw new InvalidOperatingSystemNameException("Failed to retrieve operating system name");
    }

    public string GetOperatingSystemArchitecture()
    {
        try
        {
            using var searcher = new ManagementObjectSearcher("SELECT OSArchitecture FROM Win32_OperatingSystem");
            using var results = searcher.Get();
            foreach (var obj in results)
            {
                return ((ManagementObject)obj)["OSArchitecture"]?.ToString()!;
            }
        }
        catch (Exception ex)
        {
            throw new InvalidOperatingSystemArchitectureException("Failed to retrieve operating system architecture", ex);
        }

        throw new InvalidOperatingSystemArchitectureException("Failed to retrieve operating system architecture");
    }

    public string GetOperatingSystemFullName()
    {
        // Both getters throw on failure, so this does too. A caption "Microsoft Windows 11 Pro"
        // and "64-bit" give "Microsoft Windows 11 Pro 64-bit".
        return GetOperatingSystemName() + " " + GetOperatingSystemArchitecture();
    }

    public bool IsPortable()
    {
        try
        {
            using var searcher = new ManagementObjectSearcher("SELECT ChassisTypes FROM Win32_SystemEnclosure");
            using var results = searcher.Get();
            foreach (var obj in results)
            {
                var chassisTypes = ((ManagementObject)obj)["ChassisTypes"];
                // The WMI value is sent through JSON to turn it into a list of ints. A null value
                // becomes null and throws, and is then wrapped below.
                var chassisTypesList = JsonConvert.DeserializeObject<List<int>>(JsonConvert.SerializeObject(chassisTypes)) ?? throw new JsonSerializationException("Failed to deserialize chassis types.");
                // True if any listed chassis type is 8, 9, 10, 11 or 14.
                return chassisTypesList.Any(a => a is 8 or 9 or 10 or 11 or 14);
            }
        }
        catch (Exception ex)
        {
            throw new InvalidPortableDetectionException("Failed to detect whether this device is portable", ex);
        }
        throw new InvalidPortableDetectionException("Failed to detect whether this device is portable");
    }

    public bool IsDomainController()
    {
        try
        {
            using var searcher = new ManagementObjectSearcher("Select ProductType from Win32_OperatingSystem");
            using var results = searcher.Get();
            foreach (var obj in results)
            {
                // Convert.ToInt32 turns a null ProductType into 0, which gives false.
                return Convert.ToInt32(((ManagementObject)obj)["ProductType"]) == 2;
            }
        }
        catch (Exception ex)
        {
            throw new InvalidPortableDetectionException("Failed to detect whether this device is a domain controller", ex);
        }
        throw new InvalidPortableDetectionException("Failed to detect whether this device is a domain controller");
    }

    private static string Hash(string input)
    {
        // The hash is over the input's UTF-8 bytes. ToHexString returns uppercase hex.
        var value = SHA1.HashData(Encoding.UTF8.GetBytes(input));
        return Convert.ToHexString(value);
    }
}
