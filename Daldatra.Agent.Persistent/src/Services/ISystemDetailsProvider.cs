/*
 * Declares read-only system queries: serial numbers, identifiers built from a class name and a
 * property list, OS details, component IDs, and portable or domain-controller checks. Only
 * GetTPMId may return null, and strict defaults to true.
 */
namespace Daldatra.Agent.Persistent.Services;

public interface ISystemDetailsProvider {
    string GetBaseBoardSerialNumber(bool strict = true);
    string GetIdentifier(string pWmiClass, IEnumerable<string> props);
    string GetManufacturer();
    string GetOperatingSystemFullName();
    string GetOperatingSystemName();
    string GetOperatingSystemArchitecture();
    string GetSerialNumber();
    string GetHardwareId();
    string GetMainboardId();
    string? GetTPMId();
    string GetBIOSId();
    string GetCPUId();
    string GetGPUId();
    bool IsPortable();
    bool IsDomainController();
}
