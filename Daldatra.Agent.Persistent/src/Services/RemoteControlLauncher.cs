using System.Runtime.InteropServices;
using System.Runtime.Versioning;
using System.Security.Principal;
using System.Text;
using Daldatra.Shared.Abstractions.Device;
using Daldatra.Shared.Abstractions.Device.Processes;
using Daldatra.Shared.Abstractions.Device.Windows;
using Daldatra.Shared.Abstractions.Device.Windows.Native;
using Daldatra.Shared.Extensions;
using Daldatra.Shared.Primitives;
using Microsoft.Extensions.Logging;

namespace Daldatra.Agent.Persistent.Services;

/// <summary>
/// Starts the client executable in a chosen Windows session, either through the interop layer when
/// running as System or as a plain child process otherwise.
/// </summary>
[SupportedOSPlatform("windows")]
internal class RemoteControlLauncher : IRemoteControlLauncher
{
    private readonly IDeviceRegistrar _deviceRegistrar;
    private readonly ILogger<RemoteControlLauncher> _logger;
    private readonly IProcessManager _processManager;
    private readonly ISystemEnvironment _systemEnvironment;
    private readonly IWin32Interop _win32Interop;

    public RemoteControlLauncher(
        IProcessManager processManager,
        ISystemEnvironment systemEnvironment,
        IDeviceRegistrar deviceRegistrar,
        IWin32Interop win32Interop,
        ILogger<RemoteControlLauncher> logger
        )
    {
        _processManager = processManager;
        _systemEnvironment = systemEnvironment;
        _deviceRegistrar = deviceRegistrar;
        _win32Interop = win32Interop;
        _logger = logger;
    }

    /// <summary>
    /// Launch a chat client to an existing session.
    /// </summary>
    /// <param name="targetWindowsSession">The windows session to launch the client into.</param>
    /// <param name="pipeName">The name of the pipe to connect to.</param>
    /// <returns>A task representing the operation.</returns>
    public Task<OpResult> LaunchChatClient(
        int targetWindowsSession,
        string pipeName,
        string requesterName,
        string orgName)
    {
        using var _ = _logger.BeginMemberScope();

        var serverUrl = GetServerUrl();
        if (!serverUrl.IsSuccess)
        {
            return Task.FromResult<OpResult>(OpResult.Fail(serverUrl.Exception, serverUrl.Reason));
        }

        // Host and the quoted free-text fields are wrapped in double quotes; the pipe name is
        // passed unquoted, so it must contain no spaces.
        var launchArgs = " remote-control --mode Chat"
            + $" --host \"{serverUrl.Value}\""
            + $" --pipe-name {pipeName}"
            + $" --requester-name \"{EscapeArgument(requesterName)}\""
            + $" --org-name \"{EscapeArgument(orgName)}\"";

        return Task.FromResult<OpResult>(StartClientImpl(launchArgs, targetWindowsSession));
    }

    /// <summary>
    /// Launch a remote control session.
    /// </summary>
    /// <param name="sessionId">The session ID for the new session.</param>
    /// <param name="accessKey">The access key for the session.</param>
    /// <param name="requesterName">The name of the technician that requested the session.</param>
    /// <param name="orgName">The organization name to display in the org name field in the chat panel (in the client).</param>
    /// <param name="targetWindowsSession">The windows session to launch the client into.</param>
    public Task<OpResult> LaunchRemoteControl(
        int targetWindowsSession,
        Guid sessionId,
        string accessKey,
        string requesterName,
        string orgName)
    {
        using var _ = _logger.BeginMemberScope();

        var serverUrl = GetServerUrl();
        if (!serverUrl.IsSuccess)
        {
            return Task.FromResult<OpResult>(OpResult.Fail(serverUrl.Exception, serverUrl.Reason));
        }

        // Unlike the chat launch, the host here is not quoted.
        var launchArgs = " remote-control --mode Unattended"
            + $" --host {serverUrl.Value}"
            + $" --requester-name \"{EscapeArgument(requesterName)}\""
            + $" --org-name \"{EscapeArgument(orgName)}\""
            + $" --session-id \"{sessionId}\""
            + $" --access-key \"{EscapeArgument(accessKey)}\"";

        _logger.LogInformation(
            "Launching remote control in unattended mode. Target Windows Session: {WindowsSession}",
            targetWindowsSession);
        return Task.FromResult<OpResult>(StartClientImpl(launchArgs, targetWindowsSession));
    }

    /// <summary>
    /// Relaunch a remote control session.
    /// </summary>
    /// <param name="sessionId">The session ID for the new session.</param>
    /// <param name="accessKey">The access key for the session.</param>
    /// <param name="viewerIds">The ID's of the viewers.</param>
    /// <param name="requesterName">The name of the session host.</param>
    /// <param name="targetWindowsSession">The windows session to launch the client into.</param>
    /// <returns>A task representing the operation.</returns>
    public Task<OpResult> RestartRemoteControlSession(IEnumerable<string> viewerIds, string sessionId, string accessKey, string requesterName, string orgName, int targetWindowsSession = -1)
    {
        using var _ = _logger.BeginMemberScope();

        var serverUrl = GetServerUrl();
        if (!serverUrl.IsSuccess)
        {
            return Task.FromResult<OpResult>(OpResult.Fail(serverUrl.Exception, serverUrl.Reason));
        }

        // Viewer IDs are joined with commas and passed unquoted, so an ID containing a space or
        // comma would split or corrupt the argument; an empty sequence yields an empty --viewers
        // value.
        var launchArgs = " remote-control --mode Unattended --relaunch true"
            + $" --host {serverUrl.Value}"
            + $" --requester-name \"{EscapeArgument(requesterName)}\""
            + $" --org-name \"{EscapeArgument(orgName)}\""
            + $" --session-id \"{EscapeArgument(sessionId)}\""
            + $" --access-key \"{EscapeArgument(accessKey)}\""
            + $" --viewers {string.Join(",", viewerIds)}";

        return Task.FromResult<OpResult>(StartClientImpl(launchArgs, targetWindowsSession));
    }

    /// <summary>
    /// Follows the Windows command-line rule that backslashes are literal unless they precede a
    /// quote. Example: a\"b becomes a\\\"b, and a trailing c:\dir\ becomes c:\dir\\ so the closing
    /// quote the caller adds is not escaped. Null is treated as empty.
    /// </summary>
    private static string EscapeArgument(string? value)
    {
        // Escapes a value for use inside a double-quoted Windows command-line argument.
        var builder = new StringBuilder();
        var backslashes = 0;
        foreach (var c in value ?? string.Empty)
        {
            if (c == '\\')
            {
                // Backslashes are counted rather than copied, because how many are written depends
                // on what follows them.
                backslashes++;
                continue;
            }

            if (c == '"')
            {
                // Each pending backslash is doubled and one more is added to escape the quote
                // itself.
                builder.Append('\\', backslashes * 2 + 1);
            }
            else
            {
                builder.Append('\\', backslashes);
            }
            builder.Append(c);
            backslashes = 0;
        }
        // Trailing backslashes sit before the caller's closing quote, so they are doubled.
        builder.Append('\\', backslashes * 2);
        return builder.ToString();
    }

    /// <summary>
    /// Only the origin of the hub endpoint (scheme, host and port) is passed as the client's host;
    /// the path is dropped.
    /// </summary>
    private OpResult<Uri> GetServerUrl()
    {
        try
        {
            // derive the server URL using the agent hub endpoint URL
            var agentHubEndpoint = _deviceRegistrar.RegistrationInformation.AgentHubEndpoint;
            if (agentHubEndpoint is null)
            {
                _logger.LogError("AgentHubEndpoint is null in DeviceRegistrar.  This shouldn't be possible.");
                return OpResult.Fail<Uri>("Unable to determine server URL.");
            }

            return OpResult.Ok(agentHubEndpoint.GetOrigin());
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error while getting server URL.");
            return OpResult.Fail<Uri>(ex, "An error occurred while getting the server URL.");
        }
    }

    private OpResult StartClientImpl(string args, int targetWindowsSession)
    {
        try
        {
            // The URL is looked up again even though every caller has already checked it; a
            // failure here returns only the reason, without the exception.
            var serverUrl = GetServerUrl();
            if (!serverUrl.IsSuccess)
            {
                return OpResult.Fail(serverUrl.Reason);
            }

            // The path is quoted on the command line, as it may contain spaces.
            var rustDeskBinaryPath = _systemEnvironment.StartupExe;

            var isRunningAsSystem = WindowsIdentity.GetCurrent().IsSystem;
            if (isRunningAsSystem)
            {
                // CreateProcessAsUser is needed instead of just running the process directly.
                // This is because this process runs as System in the background, so it can't directly start the program.
                // If we start the process without these functions, it will not show up on the user desktop.

                var success = _win32Interop.CreateInteractiveSystemProcess(
                    "\"" + rustDeskBinaryPath + "\" " + args,
                    targetWindowsSession,
                    false,
                    out var processInformation);

                if (!success)
                {
                    // Read straight after the failed call so that no other Win32 call can
                    // overwrite the last error first.
                    var lastError = Marshal.GetLastWin32Error();
                    _logger.LogError("Failed to start remote control client process.  Win32 Error Code: {lastError}", lastError);
                    return OpResult.Fail($"Remote control client process failed to start.  Win32 Error Code: {lastError}");
                }
                _logger.LogInformation("Remote control client process started successfully.  PID: {pid}", processInformation.dwProcessId);
            }
            else
            {
                var process = _processManager.Start(rustDeskBinaryPath, args);
                // This only catches a process that has already exited by the time it is checked; a
                // client that fails a moment later is still reported as started.
                if (process.HasExited)
                {
                    return OpResult.Fail($"Remote control client process failed to start.  Exit code: {process.ExitCode}");
                }
            }
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error while starting remote control client.");
            return OpResult.Fail(ex, "An error occurred while starting the client.");
        }

        return OpResult.Ok();
    }
}
