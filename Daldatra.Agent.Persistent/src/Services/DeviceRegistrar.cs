/*
 * Obtains this agent's registration information, retrying until an attempt succeeds or the token
 * is cancelled. RegisterDevice calls TryRegisterDevice every 30 seconds. TryRegisterDevice returns
 * the stored configuration when it can be read, and falls back to RegisterDeviceImpl only when the
 * configuration file is missing. RegisterDeviceImpl registers using the registration parameter
 * file and hardware details, reads the configuration back, and then deletes the parameter file.
 * The first successful result is cached in memory for IsDeviceRegistered and
 * RegistrationInformation.
 */
#nullable enable
using System.Threading;
using System.Threading.Tasks;
using Daldatra.Agent.Persistent.Configuration;
using Daldatra.Shared.Abstractions.Device.Exceptions;
using Daldatra.Shared.DataContracts.DeviceRegistration;
using Daldatra.Shared.DataContracts.Signalr.AgentDtos;
using Daldatra.Shared.Extensions;
using Daldatra.Shared.Primitives;
using Microsoft.Extensions.Logging;

namespace Daldatra.Agent.Persistent.Services;

using Helpers;

internal class DeviceRegistrar : IDeviceRegistrar {
    private readonly IHardwareIdentifier _hwid;
    private readonly IRegistrationPersistence _registrationPersistence;
    private readonly ILogger<DeviceRegistrar> _logger;

    /// <summary>
    /// Set only when RegisterDevice succeeds and stays null after any failure or cancellation, so
    /// both properties reflect this instance's run rather than what is on disk.
    /// </summary>
    private RegistrationInformation? _lastRegistrationResult;

    public DeviceRegistrar(IHardwareIdentifier hwid, IRegistrationPersistence registrationPersistence, ILogger<DeviceRegistrar> logger) {
        _hwid = hwid;
        _registrationPersistence = registrationPersistence;
        _logger = logger;
    }

    public bool IsDeviceRegistered => _lastRegistrationResult is not null;

    public RegistrationInformation RegistrationInformation => _lastRegistrationResult ?? throw new InvalidOperationException("Device has not been registered yet.");

    public async Task<OpResult<RegistrationInformation>> RegisterDevice(CancellationToken cancellationToken) {
        try {
            using var _ = _logger.BeginMemberScope();
            _logger.LogInformation("Starting device registration.");
            // Any failed attempt is retried after 30 seconds, including a configuration read that
            // fails for a reason other than a missing file. The final failure return is reached
            // only when cancellation is seen at this check.
            while (!cancellationToken.IsCancellationRequested) {
                var result = await TryRegisterDevice(cancellationToken);
                if (result.IsSuccess) {
                    _lastRegistrationResult = result.Value;
                    return OpResult.Ok(result.Value);
                }
                await Task.Delay(TimeSpan.FromSeconds(30), cancellationToken);
            }
            return OpResult.Fail<RegistrationInformation>("Failed to register device");
        }
        catch (TaskCanceledException tce) {
            // Cancellation during the 30-second delay lands here. Cancellation inside an attempt
            // is turned into an ordinary failure by TryRegisterDevice's catch, so it surfaces on
            // the next delay instead.
            _logger.LogWarning(tce, "Application shutdown started before device could be registered.");
            return OpResult.Fail<RegistrationInformation>(tce);
        }
        catch (Exception ex) {
            _logger.LogError(ex, "Error while attempting to register device.");
            return OpResult.Fail<RegistrationInformation>(ex);
        }
    }

    private async Task<OpResult<RegistrationInformation>> TryRegisterDevice(CancellationToken cancellationToken) {
        try {
            _logger.LogInformation("Using configuration file stored at: {configPath}", PathHelpers.ConfigFilePath);
            var configs = await _registrationPersistence.GetConfigurationParameters();
            // Only a missing configuration file triggers registration; a successful read, or any
            // other failure, is returned as is.
            if (configs.Exception is FileNotFoundException) {
                _logger.LogInformation("Configuration file not found. Attempting to register device.");
                return await RegisterDeviceImpl(cancellationToken);
            }
            return configs;
        }
        catch (Exception ex) {
            _logger.LogError(ex, "Error while attempting to register device.");
            return OpResult.Fail<RegistrationInformation>(ex, "Failed to register device.");
        }
    }

    private async Task<OpResult<RegistrationInformation>> RegisterDeviceImpl(CancellationToken cancellationToken) {
        _logger.LogWarning("Unable to find {path}, attempting device registration", PathHelpers.ConfigFilePath);

        // A missing parameter file fails the attempt without throwing, so RegisterDevice keeps
        // polling every 30 seconds until the file appears.
        if (!File.Exists(PathHelpers.RegistrationFilePath)) {
            _logger.LogError("Registration Parameter file {path} not found, exiting.", PathHelpers.RegistrationFilePath);
            return OpResult.Fail<RegistrationInformation>("Both the config file and registration file could not be found.");
        }

        _logger.LogInformation("Found {path}, performing device registration.", PathHelpers.RegistrationFilePath);

        try {
            var regParamsResult = await _registrationPersistence.GetRegistrationParameters();
            AgentRegistrationParams? regParams = regParamsResult.Value;
            if (!regParamsResult.IsSuccess || regParams is null) {
                return OpResult.Fail<RegistrationInformation>("Registration.json file returned no content. Will re-check in 30 seconds");
            }

            // Passing false skips reading a device ID from configuration that does not exist yet,
            // so the details carry Guid.Empty.
            AgentDeviceDetails deviceDetails = await _hwid.GenerateDeviceDetails(false);

            DeviceRegistrationHelper.RegisterDevice(regParams, deviceDetails, _logger);

            // Success is judged by reading the configuration back after the helper call, not by
            // the helper itself.
            var configs = await _registrationPersistence.GetConfigurationParameters();
            RegistrationInformation? configParams = configs.Value;
            if (!configs.IsSuccess || configParams is null) {
                return OpResult.Fail<RegistrationInformation>("Registration.json file successfully parsed, but config file was empty. Will re-check in 30 seconds");
            }

            // Deleted only after a usable configuration was read, so any earlier failure leaves
            // the file for the next attempt.
            File.Delete(PathHelpers.RegistrationFilePath);

            return OpResult.Ok(configParams);
        }
        catch (DeviceOfflineException doe) {
            // An offline device waits 15 seconds here plus RegisterDevice's 30, about 45 seconds
            // between attempts; a rejection waits 60 plus 30, about 90. Other exceptions propagate
            // to TryRegisterDevice's catch.
            const int secondsToWait = 15;
            _logger.LogError(doe, "Device Registration failed. Will retry. Waiting {secondsToWait} seconds", secondsToWait);
            await Task.Delay(TimeSpan.FromSeconds(secondsToWait), cancellationToken);
        }
        catch (BackendRejectedException bre) {
            const int secondsToWait = 60;
            _logger.LogError(bre, "Backend Rejected registration. Will retry. Waiting {secondsToWait} seconds", secondsToWait);
            await Task.Delay(TimeSpan.FromSeconds(secondsToWait), cancellationToken);
        }
        return OpResult.Fail<RegistrationInformation>("Failed to register device");
    }
}
