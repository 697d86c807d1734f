/*
 * Reads and writes the agent's JSON configuration and registration files at fixed paths, reporting
 * outcomes as OpResult values instead of throwing. Loading the configuration fills in a missing
 * hub endpoint, either from developer options when the mock registrar is enabled or by deriving it
 * from the rekey endpoint's scheme and authority, and writes the completed configuration back to
 * disk. Reads use case-insensitive property matching; writes are indented.
 */
using Daldatra.Agent.Configuration.Options;
using Daldatra.Agent.Persistent.Configuration;
using Daldatra.Shared.DataContracts.DeviceRegistration;
using Daldatra.Shared.Primitives;
using Daldatra.Shared.Primitives.Helpers;
using Microsoft.Extensions.Options;
using System.Text.Json;

namespace Daldatra.Agent.Persistent.Services
{
    internal class RegistrationPersistence : IRegistrationPersistence
    {
        private readonly IFileSystem _fileSystem;
        private readonly IOptionsMonitor<DeveloperOptions> _devOptions;
        private readonly ILogger<RegistrationPersistence> _logger;

        private readonly JsonSerializerOptions _jsonWriteOptions = new()
        {
            WriteIndented = true
        };

        /// <summary>
        /// Case-insensitive matching lets files whose property names differ in case from the
        /// contract types still bind.
        /// </summary>
        private readonly JsonSerializerOptions _serializerOptions = new()
        {
            PropertyNameCaseInsensitive = true
        };

        public RegistrationPersistence(
            IFileSystem fileSystem,
            IOptionsMonitor<DeveloperOptions> devOptions,
            ILogger<RegistrationPersistence> logger)
        {
            _fileSystem = fileSystem;
            _devOptions = devOptions;
            _logger = logger;
        }

        [Obsolete("This is being replaced by `IOptionsMonitor<ConfigOptions>`")]
        public async Task<OpResult<RegistrationInformation>> GetConfigurationParameters()
        {
            try
            {
                // A missing file is reported as a failed result carrying FileNotFoundException,
                // without throwing.
                if (!_fileSystem.File.Exists(PathHelpers.ConfigFilePath))
                {
                    return OpResult.Fail<RegistrationInformation>(new FileNotFoundException("Configuration file doesn't exist."));
                }

                var fileContent = await _fileSystem.File.ReadAllTextAsync(PathHelpers.ConfigFilePath);

                // Malformed JSON throws and lands in the catch below; a file holding only the JSON
                // literal null instead yields null.
                var registrationInfo = JsonSerializer.Deserialize<RegistrationInformation>(fileContent, _serializerOptions);

                if (registrationInfo is null)
                {
                    return OpResult.Fail<RegistrationInformation>($"Failed to deserialize configuration file content.");
                }
                
                // The endpoint is resolved only when absent, so a value already stored in the file
                // is not replaced here.
                if (registrationInfo.AgentHubEndpoint is null)
                {
                    //fallback to rekey endpoint, though this can cause connectivity issues if the portal doesn't have a 
                    // public IP or hostname.
                    if (TryGetHubEndpoint(registrationInfo, out var agentHubEndpoint))
                    {
                        registrationInfo.AgentHubEndpoint = agentHubEndpoint;
                        // Persisting the derived endpoint lets later reads find it in the file and
                        // skip resolution; a save failure is only logged inside the save, and the
                        // returned result still carries the endpoint.
                        await SaveConfigurationParameters(registrationInfo);
                    }
                    else
                    {
                        return OpResult.Fail<RegistrationInformation>($"Unable to determine agent hub endpoint.");
                    }
                }

                return OpResult.Ok(registrationInfo);
            }
            catch (Exception ex)
            {
                // Any read, parse or save exception becomes a failed result, so callers only need
                // to check the OpResult.
                _logger.LogError(ex, "Error while getting configuration parameters.");
                return OpResult.Fail<RegistrationInformation>(ex);
            }
        }

        /// <summary>
        /// Same read pattern as the configuration loader, but with no endpoint fallback or
        /// write-back.
        /// </summary>
        public async Task<OpResult<AgentRegistrationParams>> GetRegistrationParameters()
        {
            try
            {
                if (!_fileSystem.File.Exists(PathHelpers.RegistrationFilePath))
                {
                    return OpResult.Fail<AgentRegistrationParams>(new FileNotFoundException("Registration file doesn't exist."));
                }

                var fileContent = await _fileSystem.File.ReadAllTextAsync(PathHelpers.RegistrationFilePath);

                var registrationParams = JsonSerializer.Deserialize<AgentRegistrationParams>(fileContent, _serializerOptions);

                if (registrationParams is null)
                {
                    return OpResult.Fail<AgentRegistrationParams>($"Failed to deserialize registration file content.");
                }

                return OpResult.Ok(registrationParams);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error while getting registration parameters.");
                return OpResult.Fail<AgentRegistrationParams>(ex);
            }
        }

        public async Task<OpResult> SaveConfigurationParameters(RegistrationInformation deviceRegistration)
        {
            try
            {
                string jsonString = JsonSerializer.Serialize(deviceRegistration, _jsonWriteOptions);

                // WriteAllTextAsync replaces any existing file contents.
                await _fileSystem.File.WriteAllTextAsync(PathHelpers.ConfigFilePath, jsonString);

                return OpResult.Ok();
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error while saving configuration parameters.");
                return OpResult.Fail(ex);
            }
        }

        /// <summary>
        /// Returns true with a non-null endpoint, or false with null after logging; the attribute
        /// tells nullability analysis about that pairing.
        /// </summary>
        bool TryGetHubEndpoint(RegistrationInformation deviceRegistration, [System.Diagnostics.CodeAnalysis.NotNullWhen(true)] out Uri? endpoint)
        {
            // Only an explicit true selects the development path; there resolution always succeeds
            // and the registration contents are ignored.
            if(_devOptions.CurrentValue.UseMockDeviceRegistrar == true)
            {
                //Note: Our development device registrar used to do Hub registration by returning the Hub ReKey endpoint in the registration response,
                //but now we're hardcoching so that the agent device registration response matches what production is sending and we don't have
                //to make a special case for dev builds. If an override isn't set then we use the value that dev would have been sending.
                var overrideEndpoint = _devOptions.CurrentValue.AgentSignalrHubEndpoint;

                if (overrideEndpoint is not null)
                {
                    endpoint = overrideEndpoint;
                    return true;
                }

                endpoint = AppConstants.DevAgentSignalrHubEndpoint;
                return true;
            }

            // Null, empty or relative rekey values fail TryCreate with UriKind.Absolute and fall
            // through to the error below.
            if (Uri.TryCreate(deviceRegistration.ReKeyEndpoint, UriKind.Absolute, out var uri))
            {
                // Other schemes are rejected even when the URI parses, for example a file or ftp
                // URI.
                if (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps)
                {
                    // Authority keeps the host and any non-default port while the rekey path and
                    // query are dropped; for example scheme https, host h, port 8443 and path
                    // /api/rekey give https with h:8443 followed by /hubs/v1/agent-hub.
                    endpoint = new Uri($"{uri.Scheme}://{uri.Authority}/hubs/v1/agent-hub");
                    return true;
                }
            }

            _logger.LogError("Rekey endpoint URI ({uri}) is missing or malformed.  Unable to determine hub endpoint address.", deviceRegistration.ReKeyEndpoint);
            endpoint = null;
            return false;
        }

    }
}
