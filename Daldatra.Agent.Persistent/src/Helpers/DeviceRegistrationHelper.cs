using Daldatra.Agent.Persistent.Configuration;
using Daldatra.Shared.Abstractions.Device;
using Daldatra.Shared.Abstractions.Device.Exceptions;
using Daldatra.Shared.DataContracts.DeviceRegistration;
using Daldatra.Shared.DataContracts.Signalr.AgentDtos;
using Daldatra.Shared.Primitives;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using RestSharp;
using System.Runtime.Versioning;
using System.Security.Cryptography;
using System.Text;

namespace Daldatra.Agent.Persistent.Helpers;

/// <summary>
/// Registers this machine with the backend through a challenge-response exchange and writes the
/// returned registration details to the local configuration file.
/// </summary>
public static class DeviceRegistrationHelper
{


    public static void RegisterDevice(AgentRegistrationParams regParams, AgentDeviceDetails agentDeviceDetails, ILogger logger)
    {
        // The serial number wins whenever it is non-empty; the hardware identifier is used only as
        // a fallback, and this same value is signed, sent and stored.
        var serialNumberOrHWID = !string.IsNullOrEmpty(agentDeviceDetails.SerialNumber) ? agentDeviceDetails.SerialNumber : agentDeviceDetails.HardwareIdentifier;
        var jsonSerializerSettings = GetJsonSerializerSettings();

        //Create the necessary directory incase it does not already exist.
        var dir = Directory.CreateDirectory(PathHelpers.ProgramCADPath);
        // CreateDirectory does nothing if the directory already exists, so this check only fails
        // when the path really could not be created.
        if (!dir.Exists)
            throw new DirectoryException($"Failed to create directory {PathHelpers.ProgramCADPath}");

        logger.LogInformation("Created directory at {DirName}", PathHelpers.ProgramCADPath);
        // Create a new RestClient
        using var restClient = new RestClient(regParams.AgentInstallerBackendAddress);
        logger.LogInformation("Attempting to register new device with serial number / hardware id: {SerialNumberOrHWID}", serialNumberOrHWID);

        var request = new RestRequest("installer/challenge/request", Method.Post);
        request.AddQueryParameter("agentId", regParams.AgentInstallerID);
        LogRequest(request, logger, jsonSerializerSettings);
        var response = restClient.Execute(request);
        LogResponse(response, logger, jsonSerializerSettings);

        // Status code 0 means no HTTP response arrived at all, so it is reported as offline rather
        // than as a rejection by the backend.
        if (!response.IsSuccessful)
        {
            // Handle the error response
            if (response.StatusCode == 0)
            {
                throw new DeviceOfflineException();
            }

            throw new BackendRejectedException();
        }
        if (string.IsNullOrWhiteSpace(response.Content))
            throw new HttpRequestException("Challenge response was empty.");
        var challengeRequest = JsonConvert.DeserializeObject<ChallengeRequest>(response.Content);
        // Failures from here on only log and return without throwing, so the caller cannot tell
        // them apart from success except by the missing configuration file.
        if (challengeRequest == null)
        {
            logger.LogError("Failed to deserialize challenge response. {Content}", response.Content);
            return;
        }

        if (challengeRequest.Challenge == null || challengeRequest.Challenge.Length <= 0)
        {
            logger.LogError("'{PropertyName}' property in response was empty. {Content}", nameof(challengeRequest.Challenge), response.Content);
            return;
        }
        if (challengeRequest.ChallengeSignature == null || challengeRequest.ChallengeSignature.Length <= 0)
        {
            logger.LogError("'{PropertyName}' property in response was empty. {Content}", nameof(challengeRequest.ChallengeSignature), response.Content);
            return;
        }

        logger.LogInformation("Successfully Fetched Challenge.\n-------------Challenge Information-------------\nChallenge: {Challenge}\nSignature: {Signature}\n-----------------------------------------------\n", Convert.ToBase64String(challengeRequest.Challenge), Convert.ToBase64String(challengeRequest.ChallengeSignature));
        logger.LogInformation("Computing challenge response and sending to server...");

        #region Calculate the response to the challenge and request registration details from server.
        var challengeResponseReq = new RestRequest("installer/challenge/verify", Method.Post);

        // create cryptographic signature
        var convertor = org.whispersystems.curve25519.Curve25519.getInstance(org.whispersystems.curve25519.Curve25519.BEST);

        // The installer key is passed straight into the Curve25519 signing call, so it must be a
        // private key in the format that library expects.
        var key = regParams.AgentInstallerKey;
        // The byte order here is part of the protocol: identifier as UTF-8, then the 8-byte
        // expiry, then the challenge, then the server's signature. The server has to rebuild
        // exactly this sequence to verify.
        List<byte> signedContent = new();
        {
            signedContent.AddRange(Encoding.UTF8.GetBytes(serialNumberOrHWID));
            // DateTime.ToBinary keeps the Kind flag next to the ticks, and BitConverter uses the
            // machine's byte order, so the server must encode the expiry the same way.
            signedContent.AddRange(BitConverter.GetBytes(challengeRequest.Exp.ToBinary()));
            signedContent.AddRange(challengeRequest.Challenge);
            signedContent.AddRange(challengeRequest.ChallengeSignature);
        }
        var signedContentBytes = signedContent.ToArray();
        var signature = convertor.calculateSignature(key, signedContentBytes);

        // The original challenge goes back together with our signature, so the server can check
        // both its own signature and ours.
        var challengeResponse = new ChallengeResponse(serialNumberOrHWID, challengeRequest, signature, agentDeviceDetails);
        challengeResponseReq.AddJsonBody(challengeResponse);
        LogRequest(challengeResponseReq, logger, jsonSerializerSettings);
        var challengeResponseRes = restClient.Execute(challengeResponseReq);
        LogResponse(challengeResponseRes, logger, jsonSerializerSettings);
        if (!challengeResponseRes.IsSuccessful)
        {
            logger.LogError("Challenge response was not successful");
            // Handle the error response
            if (challengeResponseRes.StatusCode == 0)
                throw new DeviceOfflineException();

            throw new BackendRejectedException();
        }

        if (string.IsNullOrWhiteSpace(challengeResponseRes.Content))
            throw new HttpRequestException("Verify response was empty.");

        var registrationInformation = JsonConvert.DeserializeObject<RegistrationInformation>(challengeResponseRes.Content);
        if (registrationInformation == null)
        {
            logger.LogError("Challenge response object could not be deserialized. {Content}", challengeResponseRes.Content);
            return;
        }

        logger.LogInformation("Received Registration information.\n-------------Registration Information-------------\nDevice ID: {DeviceId}\n--------------------------------------------------\n", registrationInformation.DeviceId);

        // The identifier actually used for signing is stored, which may be the hardware ID rather
        // than a board serial.
        registrationInformation.BoardSerialNumber = serialNumberOrHWID;
        try
        {
            // This overwrites any existing configuration file.
            File.WriteAllText(PathHelpers.ConfigFilePath, JsonConvert.SerializeObject(registrationInformation, jsonSerializerSettings));
        }
        catch (Exception e)
        {
            throw new ConfigurationFileException($"Failed to create configuration file at {PathHelpers.ConfigFilePath}", e);
        }

        logger.LogInformation("Configuration file successfully created and stored at {ConfigFilePath}", PathHelpers.ConfigFilePath);
        #endregion
    }

    private static JsonSerializerSettings GetJsonSerializerSettings()
    {
        return new JsonSerializerSettings()
        {
            NullValueHandling = NullValueHandling.Include,
            ReferenceLoopHandling = ReferenceLoopHandling.Ignore,
            Formatting = Formatting.Indented,
            Converters = { new StringEnumConverter() }
        };
    }

    /// <summary>
    /// Logs the parameters in full, including the agentId query value.
    /// </summary>
    private static void LogRequest(RestRequest req, ILogger logger, JsonSerializerSettings jsonSerializerSettings)
    {
        var reqInfo = new
        {
            req.Resource,
            req.Method,
            req.Parameters
        };

        var reqJson = JsonConvert.SerializeObject(reqInfo, jsonSerializerSettings);
        logger.LogInformation("REQUEST: {Request}", reqJson);
    }

    /// <summary>
    /// Logs the whole response body, which for the verify call holds all the registration
    /// information.
    /// </summary>
    private static void LogResponse(RestResponse res, ILogger logger, JsonSerializerSettings jsonSerializerSettings)
    {
        var resInfo = new
        {
            res.Request.Resource,
            res.Request.Method,
            res.StatusCode,
            res.ErrorException,
            res.ErrorMessage,
            res.Content,
            res.ContentLength,
            res.ContentType,
            res.ResponseUri,
            res.ResponseStatus,
            res.IsSuccessful,
            res.Server,
            res.Headers
        };

        var resJson = JsonConvert.SerializeObject(resInfo, jsonSerializerSettings);
        logger.LogInformation("RESPONSE: {Response}", resJson);
    }

    public delegate void Log(string msg);

    public enum LogLevel
    {
        #pragma warning disable IDE1006 // Naming Styles
        INFO = 4,
        WARN = 2,
        ERR = 1,

#pragma warning restore IDE1006 // Naming Styles
    }

}
