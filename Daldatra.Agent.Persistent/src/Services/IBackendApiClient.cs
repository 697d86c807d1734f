/*
 * Declares a backend client whose one call rekeys the device and returns registration information
 * in an OpResult.
 */
using Daldatra.Shared.DataContracts.DeviceRegistration;
using Daldatra.Shared.Primitives;

namespace Daldatra.Agent.Persistent.Services;

public interface IBackendApiClient
{
    Task<OpResult<RegistrationInformation>> RekeyDevice();
}
