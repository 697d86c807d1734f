using System.Net.Http.Json;
using Daldatra.Shared.DataContracts.DeviceRegistration;
using Daldatra.Shared.Primitives;

namespace Daldatra.Agent.Persistent.Services;

/// <summary>
/// Calls the backend outside the Refit API: the rekey endpoint, an absolute URL the backend issued
/// with the registration.
/// </summary>
internal class BackendApiClient : IBackendApiClient
{
    private readonly HttpClient _httpClient;
    private readonly IRegistrationPersistence _registrationPersistence;
    private readonly IHardwareIdentifier _hardwareIdentifier;

    public BackendApiClient(HttpClient httpClient, IRegistrationPersistence registrationPersistence, IHardwareIdentifier hardwareIdentifier)
    {
        _httpClient = httpClient;
        _registrationPersistence = registrationPersistence;
        _hardwareIdentifier = hardwareIdentifier;
    }

    public async Task<OpResult<RegistrationInformation>> RekeyDevice()
    {
        try
        {
            var configuration = await _registrationPersistence.GetConfigurationParameters();
            if (!configuration.IsSuccess)
            {
                return OpResult.Fail<RegistrationInformation>(configuration.Exception, configuration.Reason);
            }
            if (!Uri.TryCreate(configuration.Value.ReKeyEndpoint, UriKind.Absolute, out var rekeyEndpoint))
            {
                return OpResult.Fail<RegistrationInformation>($"The rekey endpoint '{configuration.Value.ReKeyEndpoint}' is not an absolute URL.");
            }

            using var response = await _httpClient.PostAsJsonAsync(rekeyEndpoint, await _hardwareIdentifier.GenerateDeviceDetails());
            response.EnsureSuccessStatusCode();
            var registration = await response.Content.ReadFromJsonAsync<RegistrationInformation>();
            if (registration is null)
            {
                return OpResult.Fail<RegistrationInformation>("The rekey response held no registration.");
            }

            // The backend issues new keys; the board the device registered with stays the same.
            registration.BoardSerialNumber ??= configuration.Value.BoardSerialNumber;
            return OpResult.Ok(registration);
        }
        catch (Exception ex)
        {
            return OpResult.Fail<RegistrationInformation>(ex, "Failed to rekey the device.");
        }
    }
}
