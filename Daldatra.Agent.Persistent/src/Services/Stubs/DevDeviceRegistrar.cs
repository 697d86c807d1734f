/*
 * Stands in for device registration when running in development. Identity comes from the developer
 * options, and nothing is sent over the network.
 */
using Daldatra.Agent.Configuration.Options;
using Daldatra.Shared.DataContracts;
using Daldatra.Shared.DataContracts.DeviceRegistration;
using Daldatra.Shared.Primitives;
using Microsoft.Extensions.Options;

namespace Daldatra.Agent.Persistent.Services.Stubs;

internal class DevDeviceRegistrar : IDeviceRegistrar
{
    public RegistrationInformation RegistrationInformation { get; }
    public bool IsDeviceRegistered { get; private set; }

    public DevDeviceRegistrar(IOptions<DeveloperOptions> developerOptions)
    {
        // Built once, here, and never replaced. When an option is not set, the AppConstants
        // development value is used instead, so AgentHubEndpoint is never left unset here.
        RegistrationInformation = new RegistrationInformation
        {
            // We always have a signalr endpoint because it's configured in the developer options.
            DeviceId = developerOptions.Value.AgentDeviceId ?? AppConstants.DevAgentDeviceId.ToString(),
            AgentHubEndpoint = developerOptions.Value.AgentSignalrHubEndpoint
                               ?? AppConstants.DevAgentSignalrHubEndpoint,
        };
    }

    public Task<OpResult<RegistrationInformation>> RegisterDevice(CancellationToken cancellationToken)
    {
        // Only flips the flag, which starts out false, and hands back the same instance built in
        // the constructor. The token is not used.
        IsDeviceRegistered = true;
        return Task.FromResult(OpResult.Ok(RegistrationInformation));
    }
}
