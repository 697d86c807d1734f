/*
 * Declares internal device registration: a cancellable register call that returns registration
 * information, plus a registered flag and the current registration information.
 */
using Daldatra.Agent.Persistent.Configuration;
using Daldatra.Shared.DataContracts.DeviceRegistration;
using Daldatra.Shared.Primitives;

namespace Daldatra.Agent.Persistent.Services;

interface IDeviceRegistrar {
    Task<OpResult<RegistrationInformation>> RegisterDevice(CancellationToken cancellationToken);
    bool IsDeviceRegistered { get; }
    RegistrationInformation RegistrationInformation { get; }
}
