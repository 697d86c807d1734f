/*
 * Declares internal access to stored registration parameters and configuration.
 * GetConfigurationParameters returns the same RegistrationInformation type that
 * SaveConfigurationParameters accepts, and every result comes in an OpResult.
 */
using Daldatra.Agent.Persistent.Configuration;
using Daldatra.Shared.DataContracts.DeviceRegistration;
using Daldatra.Shared.Primitives;

namespace Daldatra.Agent.Persistent.Services;

interface IRegistrationPersistence
{
    Task<OpResult<AgentRegistrationParams>> GetRegistrationParameters();
    Task<OpResult<RegistrationInformation>> GetConfigurationParameters();
    Task<OpResult> SaveConfigurationParameters(RegistrationInformation deviceRegistration);
}
