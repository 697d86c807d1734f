using System.Security.Cryptography;
using System.Text;
using Daldatra.Backend.Web.Common.Contracts.V1;
using Daldatra.Shared.Constants;
using Daldatra.Shared.DataContracts.Agent;
using Daldatra.Shared.DataContracts.DeviceRegistration;
using Daldatra.Shared.DataContracts.Signalr.AgentDtos;
using Daldatra.Shared.Primitives;
using Daldatra.Shared.Scripts;
using Microsoft.AspNetCore.SignalR;
using org.whispersystems.curve25519;

namespace Daldatra.BackendStandIn;

/// <summary>
/// Backend stand-in: a plain stand-in for the IT-management backend, which is not rebuilt here. It
/// answers what the agent calls (device registration by challenge and response, rekey, the agent
/// hub, the current agent binary) from what the agent sends, prints what it receives, and lets a
/// person drive the connected agent through small HTTP endpoints under /stand-in.
/// </summary>
public static class BackendStandIn
{
    public const string AgentHubRoute = "/hubs/v1/agent-hub";
    public const string InstallerRoutes = "/plugins/api/v1/{providerLinkId:int}/installer";

    private static readonly Curve25519 _curve = Curve25519.getInstance(Curve25519.BEST);

    public static WebApplication Build(string[] args)
    {
        var builder = WebApplication.CreateBuilder(args);
        if (string.IsNullOrEmpty(builder.Configuration["urls"]))
        {
            builder.WebHost.UseUrls("http://127.0.0.1:5000");
        }
        builder.Services.AddSingleton<BackendState>();
        builder.Services.AddSignalR(options =>
        {
            options.MaximumReceiveMessageSize = AppConstants.AgentSignalrMaxMessageSize;
            options.EnableDetailedErrors = true;
        }).AddMessagePackProtocol();

        var app = builder.Build();
        app.MapHub<AgentHub>(AgentHubRoute);
        MapRegistration(app);
        MapAgentBinary(app);
        MapAgentControl(app);
        EphemeralSessions.Map(app);
        return app;
    }

    private static string Origin(HttpRequest request) => $"{request.Scheme}://{request.Host}";

    private static RegistrationInformation Registration(HttpRequest request, Guid deviceId, int providerLinkId) => new()
    {
        DeviceId = deviceId.ToString(),
        AgentHubEndpoint = new Uri(Origin(request) + AgentHubRoute),
        ReKeyEndpoint = $"{Origin(request)}/plugins/api/v1/{providerLinkId}/installer/agent-rekey/request",
    };

    private static void MapRegistration(WebApplication app)
    {
        // A new installer key pair, answered as the registration.json an installer leaves for the agent.
        app.MapPost("/stand-in/installers", (HttpRequest request, BackendState state) =>
        {
            var keys = _curve.generateKeyPair();
            var installerId = Guid.NewGuid().ToString();
            state.Installers[installerId] = keys.getPublicKey();
            return Results.Json(new AgentRegistration(installerId, keys.getPrivateKey(), $"{Origin(request)}/plugins/api/v1/1/"));
        });

        app.MapPost("/stand-in/devices/{deviceId:guid}/require-rekey", (Guid deviceId, BackendState state) => state.RekeyRequired[deviceId] = true);

        var installer = app.MapGroup(InstallerRoutes);
        installer.MapPost("/challenge/request", (string agentId, BackendState state, ILogger<BackendState> logger) =>
        {
            if (!state.Installers.ContainsKey(agentId))
            {
                logger.LogWarning("Challenge refused: unknown installer {InstallerId}.", agentId);
                return Results.NotFound();
            }
            var challenge = RandomNumberGenerator.GetBytes(32);
            var expiry = DateTime.UtcNow.AddMinutes(5);
            var issued = new ChallengeRequest
            {
                Challenge = challenge,
                ChallengeSignature = _curve.calculateSignature(state.BackendKeys.getPrivateKey(), [.. challenge, .. BitConverter.GetBytes(expiry.ToBinary())]),
                Exp = expiry,
            };
            state.Challenges[Convert.ToBase64String(challenge)] = (issued, agentId);
            return Results.Json(issued);
        });

        installer.MapPost("/challenge/verify", (int providerLinkId, ChallengeResponse response, HttpRequest request, BackendState state, ILogger<BackendState> logger) =>
        {
            if (!state.Challenges.TryRemove(Convert.ToBase64String(response.ChallengeRequest.Challenge), out var issued) || issued.Challenge.Exp < DateTime.UtcNow)
            {
                logger.LogWarning("Registration refused: the challenge was not issued here, was used already or has expired.");
                return Results.StatusCode(StatusCodes.Status403Forbidden);
            }
            // The agent signs identifier, expiry, challenge and the stand-in's signature, in that order.
            byte[] signed = [.. Encoding.UTF8.GetBytes(response.SerialNumberOrHwid), .. BitConverter.GetBytes(issued.Challenge.Exp.ToBinary()), .. issued.Challenge.Challenge, .. issued.Challenge.ChallengeSignature];
            if (!_curve.verifySignature(state.Installers[issued.InstallerId], signed, response.Signature))
            {
                logger.LogWarning("Registration refused: the signature does not verify with the key of installer {InstallerId}.", issued.InstallerId);
                return Results.StatusCode(StatusCodes.Status403Forbidden);
            }

            var deviceId = Guid.NewGuid();
            state.Devices[deviceId] = response.AgentDeviceDetails;
            logger.LogInformation("Verified the signature of installer {InstallerId} for {SerialNumberOrHwid}; registered device {DeviceId}: {DeviceDetails}", issued.InstallerId, response.SerialNumberOrHwid, deviceId, response.AgentDeviceDetails);
            return Results.Json(Registration(request, deviceId, providerLinkId));
        });

        installer.MapPost("/agent-rekey/request", (int providerLinkId, AgentDeviceDetails deviceDetails, HttpRequest request, BackendState state, ILogger<BackendState> logger) =>
        {
            if (!state.Devices.ContainsKey(deviceDetails.AgentDeviceId))
            {
                logger.LogWarning("Rekey refused: unknown device {DeviceId}.", deviceDetails.AgentDeviceId);
                return Results.NotFound();
            }
            logger.LogInformation("Rekeyed device {DeviceId}.", deviceDetails.AgentDeviceId);
            return Results.Json(Registration(request, deviceDetails.AgentDeviceId, providerLinkId));
        });
    }

    /// <summary>
    /// Serves the agent binary named by the AgentBinary setting as the current agent build.
    /// </summary>
    private static void MapAgentBinary(WebApplication app)
    {
        app.MapGet("/" + SolraNexMetadataRoutes.AgentHash, (HttpRequest request, IConfiguration configuration, BackendState state) =>
        {
            Interlocked.Increment(ref state.AgentHashRequests);
            if (configuration["AgentBinary"] is not { } binary || !File.Exists(binary))
            {
                return Results.NotFound();
            }
            using var stream = File.OpenRead(binary);
            return Results.Json(new GetAgentSha256HashResponse { AgentSha256Hash = Convert.ToHexString(SHA256.HashData(stream)), DownloadUrl = $"{Origin(request)}/stand-in/agent-binary" });
        });
        app.MapGet("/stand-in/agent-binary", (IConfiguration configuration) => Results.File(Path.GetFullPath(configuration["AgentBinary"]!), "application/octet-stream"));
    }

    /// <summary>
    /// Makes the hub call the connected agent (the last one to create its session) and answers
    /// what the agent returned.
    /// </summary>
    private static void MapAgentControl(WebApplication app)
    {
        var agent = app.MapGroup("/stand-in/agent");
        agent.MapPost("/run-script", async (HttpRequest request, BackendState state, IHubContext<AgentHub> hub, ScriptLanguage language = ScriptLanguage.PowerShell, int timeoutSeconds = 60) =>
        {
            var script = await new StreamReader(request.Body).ReadToEndAsync();
            return await hub.Clients.Client(state.CurrentAgentConnectionId!).InvokeAsync<string>(AgentHubMethods.RunScript, new RunScriptRequest(language, "", script, TimeSpan.FromSeconds(timeoutSeconds)), CancellationToken.None);
        });
        agent.MapPost("/remote-control", async (BackendState state, IHubContext<AgentHub> hub, int windowsSession = 1) =>
            Answer(await hub.Clients.Client(state.CurrentAgentConnectionId!).InvokeAsync<OpResult>(AgentHubMethods.StartRemoteControl, RemoteControlRequest(windowsSession), CancellationToken.None)));
        agent.MapPost("/restart-remote-control", async (BackendState state, IHubContext<AgentHub> hub, string viewers, int windowsSession = 1) =>
        {
            var start = RemoteControlRequest(windowsSession);
            var restart = new RestartRemoteControlRequest
            {
                ViewerIds = viewers.Split(','),
                AccessKey = start.AccessKey,
                OrganizationName = start.OrganizationName,
                RemoteControlSessionId = start.RemoteControlSessionId,
                RequesterName = start.RequesterName,
                RequireConsent = start.RequireConsent,
                TargetWindowsSession = start.TargetWindowsSession,
                UserHubConnectionId = start.UserHubConnectionId,
            };
            return Answer(await hub.Clients.Client(state.CurrentAgentConnectionId!).InvokeAsync<OpResult>(AgentHubMethods.RestartRemoteControl, restart, CancellationToken.None));
        });
        agent.MapPost("/chat", async (BackendState state, IHubContext<AgentHub> hub, string pipeName = "stand-in-chat", int windowsSession = 1) =>
        {
            var request = RemoteControlRequest(windowsSession);
            return Answer(await hub.Clients.Client(state.CurrentAgentConnectionId!).InvokeAsync<OpResult>(AgentHubMethods.LaunchChatClient, windowsSession, pipeName, request.RequesterName, request.OrganizationName, CancellationToken.None));
        });
        app.MapPost("/stand-in/pending-remote-control", (BackendState state, int windowsSession = 1) => (state.PendingRemoteControl = RemoteControlRequest(windowsSession)).RemoteControlSessionId);
    }

    private static StartRemoteControlRequest RemoteControlRequest(int windowsSession) => new()
    {
        AccessKey = Convert.ToHexString(RandomNumberGenerator.GetBytes(8)),
        OrganizationName = "Stand-in Organization",
        RemoteControlSessionId = Guid.NewGuid(),
        RequesterName = "Stand-in \"Technician\"",
        RequireConsent = false,
        TargetWindowsSession = windowsSession,
        UserHubConnectionId = "stand-in",
    };

    private static IResult Answer(OpResult result) => Results.Json(new { result.IsSuccess, result.Reason });

    private record AgentRegistration(string AgentInstallerID, byte[] AgentInstallerKey, string AgentInstallerBackendAddress);
}
