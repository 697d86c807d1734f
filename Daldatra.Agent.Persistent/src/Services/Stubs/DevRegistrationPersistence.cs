/*
 * Keeps development registration data in memory instead of in real storage. The device ID and hub
 * endpoint come from the developer options, with AppConstants as fallbacks. The record is built
 * lazily on the first GetConfigurationParameters call and can be replaced by
 * SaveConfigurationParameters. Nothing is written to disk, so a saved record is lost when the
 * process ends.
 */
using Daldatra.Agent.Configuration.Options;
using Daldatra.Agent.Persistent.Configuration;
using Daldatra.Shared.DataContracts;
using Daldatra.Shared.DataContracts.DeviceRegistration;
using Daldatra.Shared.Extensions;
using Daldatra.Shared.Primitives;
using Microsoft.Extensions.Options;

namespace Daldatra.Agent.Persistent.Services.Stubs;

/// <summary>
/// Returns information stored in the DeveloperOptions
/// </summary>
internal class DevRegistrationPersistence: IRegistrationPersistence
{
    private readonly string _deviceId;
    private readonly Uri _agentHubEndpoint;
    private readonly ISystemDetailsProvider _systemDetailsProvider;
    /// <summary>
    /// Stays null until the first GetConfigurationParameters or SaveConfigurationParameters call.
    /// </summary>
    private RegistrationInformation? _registrationInfo;
    
    public DevRegistrationPersistence(IOptions<DeveloperOptions> developerOptions, ISystemDetailsProvider systemDetailsProvider)
    {
        _deviceId = developerOptions.Value.AgentDeviceId ?? AppConstants.DevAgentDeviceId.ToString();
        _agentHubEndpoint = developerOptions.Value.AgentSignalrHubEndpoint
                             ?? AppConstants.DevAgentSignalrHubEndpoint;
        
        _systemDetailsProvider = systemDetailsProvider;
    }

    public Task<OpResult<RegistrationInformation>> GetConfigurationParameters()
    {
        // Config is loaded in the constructor from the configuration
        _registrationInfo ??= new RegistrationInformation()
        {
            DeviceId = _deviceId,
            AgentHubEndpoint = _agentHubEndpoint,
            ReKeyEndpoint = $"{_agentHubEndpoint.Scheme}://{_agentHubEndpoint.Authority}/plugins/api/v1/2/installer/agent-rekey/request",
            BoardSerialNumber = _systemDetailsProvider.GetSerialNumber() ?? "Dev-Board"
        };
        return OpResult.Ok(_registrationInfo).AsTaskResult();
    }

    public Task<OpResult<AgentRegistrationParams>> GetRegistrationParameters()
    {
        return OpResult.Ok(new AgentRegistrationParams()
        {
            AgentInstallerBackendAddress = $"{_agentHubEndpoint.Scheme}://{_agentHubEndpoint.Authority}",
            AgentInstallerID = "fake-installer-id",
            AgentInstallerKey = "fake-installer-key"u8.ToArray(),
        }).AsTaskResult();
    }

    /// <summary>
    /// Replaces the cached record, so later GetConfigurationParameters calls return the saved
    /// object unchanged.
    /// </summary>
    public Task<OpResult> SaveConfigurationParameters(RegistrationInformation deviceRegistration)
    {
        // Stub out the save so we operate in memory.
        _registrationInfo = deviceRegistration;
        return OpResult.Ok().AsTaskResult();
    }
}
