/*
 * Builds AgentDeviceDetails describing this Windows machine from ISystemDetailsProvider, the
 * machine name, the clock, the agent version and a WMI query for the domain role. One
 * GenerateDeviceDetails overload takes the device ID and serial number from its caller. The other
 * reads the device ID from stored configuration unless told not to, and takes the serial from the
 * system provider. The hardware ID and domain role are looked up once per instance and cached in
 * fields.
 */
#nullable enable
using System.Management;
using System.Runtime.Versioning;
using Daldatra.Shared.DataContracts.Signalr.AgentDtos;
using Daldatra.Shared.Extensions;
using Daldatra.Agent.Startup.Shared.Services;
using Microsoft.Extensions.Logging;
using NuGet.Versioning;

namespace Daldatra.Agent.Persistent.Services;

[SupportedOSPlatform("windows")]
internal class HardwareIdentifier : IHardwareIdentifier {
    private readonly TimeProvider _timeProvider;
    private readonly IRegistrationPersistence _registrationPersistence;
    private readonly IAgentVersionProvider _agentVersionProvider;
    private readonly ISystemDetailsProvider _systemDetailsProvider;
    private readonly ILogger<HardwareIdentifier> _logger;

    private string? _systemHwidString;
    private int? _domainRole;
    /// <summary>
    /// Kept separate from _domainRole so that a null result, from either no WMI row or a failed
    /// query, is also cached and not queried again.
    /// </summary>
    private bool _domainRoleFetched;

    public HardwareIdentifier(TimeProvider timeProvider, IRegistrationPersistence registrationPersistence, IAgentVersionProvider agentVersionProvider, ISystemDetailsProvider systemDetailsProvider, ILogger<HardwareIdentifier> logger) {
        _timeProvider = timeProvider;
        _registrationPersistence = registrationPersistence;
        _agentVersionProvider = agentVersionProvider;
        _systemDetailsProvider = systemDetailsProvider;
        _logger = logger;
    }

    /// <summary>
    /// Unlike the other overload, this passes serialNumber through unchanged, possibly null, and is
    /// the only one that sets RemoveFromIotHub.
    /// </summary>
    public Task<AgentDeviceDetails> GenerateDeviceDetails(Guid deviceId, string? serialNumber, bool removeFromIotHub) {
        var agentVersion = _agentVersionProvider.GetAgentVersion();
        return Task.FromResult(new AgentDeviceDetails {
            AgentDeviceId = deviceId,
            SerialNumber = serialNumber,
            DomainRole = GetDomainRole(),
            OperatingSystemName = _systemDetailsProvider.GetOperatingSystemFullName(),
            Manufacturer = _systemDetailsProvider.GetManufacturer() ?? string.Empty,
            DeviceName = Environment.MachineName,
            LastUpdated = _timeProvider.GetUtcNow(),
            IsOnline = true,
            HardwareIdentifier = GetHardwareId(),
            RemoveFromIotHub = removeFromIotHub,
            AgentVersion = agentVersion.IsSuccess ? agentVersion.Value : new SemanticVersion(0, 0, 0)
        });
    }

    /// <summary>
    /// With requireRegisteredDevice false, the device ID stays Guid.Empty, as DeviceRegistrar uses
    /// before registration exists. With true, unreadable configuration throws
    /// InvalidOperationException and an unparsable ID throws InvalidDataException.
    /// </summary>
    public async Task<AgentDeviceDetails> GenerateDeviceDetails(bool requireRegisteredDevice = true) {
        var deviceId = Guid.Empty;
        if (requireRegisteredDevice) {
            var getConfigParamsResult = await _registrationPersistence.GetConfigurationParameters();
            if (!getConfigParamsResult.IsSuccess) {
                _logger.LogFailure(getConfigParamsResult);
                throw new InvalidOperationException("Failed to get configuration parameters from disk.");
            }
            if (!getConfigParamsResult.Value.TryGetDeviceId(out deviceId)) {
                throw new InvalidDataException("Device ID could not be parsed from configuration.");
            }
        }

        // A failed version lookup is reported as 0.0.0 rather than failing the whole call.
        var agentVersion = _agentVersionProvider.GetAgentVersion();
        return new AgentDeviceDetails {
            AgentDeviceId = deviceId,
            OperatingSystemName = _systemDetailsProvider.GetOperatingSystemFullName(),
            Manufacturer = _systemDetailsProvider.GetManufacturer() ?? string.Empty,
            DeviceName = Environment.MachineName,
            LastUpdated = _timeProvider.GetUtcNow(),
            IsOnline = true,
            HardwareIdentifier = GetHardwareId(),
            SerialNumber = _systemDetailsProvider.GetSerialNumber() ?? string.Empty,
            DomainRole = GetDomainRole(),
            AgentVersion = agentVersion.IsSuccess ? agentVersion.Value : new SemanticVersion(0, 0, 0)
        };
    }

    private int? GetDomainRole() {
        if (_domainRoleFetched) {
            return _domainRole;
        }
        // Set before the query so that an exception also counts as fetched.
        _domainRoleFetched = true;
        try {
            using var searcher = new ManagementObjectSearcher("SELECT DomainRole FROM Win32_ComputerSystem");
            using var results = searcher.Get();
            var cs = results.Cast<ManagementObject>().FirstOrDefault();
            if (cs is not null) {
                _domainRole = Convert.ToInt32(cs["DomainRole"]);
            }
        }
        catch (Exception ex) {
            _logger.LogWarning(ex, "Failed to retrieve DomainRole from WMI");
            _domainRole = null;
        }
        return _domainRole;
    }

    public string GetHardwareId() {
        // The provider is called only until it returns a non-null string; after that the cached
        // value is returned.
        if (_systemHwidString is null) {
            _systemHwidString = _systemDetailsProvider.GetHardwareId();
        }
        return _systemHwidString;
    }

    /// <summary>
    /// Checks only for a fixed prefix, using the culture-sensitive comparison that
    /// StartsWith(string) applies by default.
    /// </summary>
    public bool IsTormetixHWID(string serial) {
        return serial.StartsWith("IMMYHWID==");
    }
}
