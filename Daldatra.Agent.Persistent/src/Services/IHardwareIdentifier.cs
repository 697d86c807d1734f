/*
 * Declares hardware identification: a hardware ID string, a check on a serial, and device-details
 * generation. The three-argument overload is obsolete, and the other one requires a registered
 * device by default.
 */
using Daldatra.Shared.DataContracts.Signalr.AgentDtos;

namespace Daldatra.Agent.Persistent.Services;

public interface IHardwareIdentifier
{
    string GetHardwareId();

    bool IsTormetixHWID(string serial);

    [Obsolete($"This will be replaced in version 0.58 with the parameterless overload.")]
    Task<AgentDeviceDetails> GenerateDeviceDetails(Guid deviceId, string? serialNumber, bool removeFromIotHub);
    Task<AgentDeviceDetails> GenerateDeviceDetails(bool requireRegisteredDevice = true);
}
