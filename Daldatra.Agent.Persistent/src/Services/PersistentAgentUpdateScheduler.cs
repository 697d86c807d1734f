/*
 * Runs a loop that asks the agent updater to bring the agent to the latest version each time the
 * hub connection reports Connected, or after about an hour without such a report. A messenger
 * handler turns hub state messages into signals on an auto-reset event that the loop waits on
 * before each check. Each check runs under a token linked to the host's stopping token and limited
 * to ten minutes, and check failures are logged so the loop carries on. The handler is
 * unregistered on every exit path.
 */
using CommunityToolkit.Mvvm.Messaging;
using DotNext.Threading;
using Daldatra.Agent.Ephemeral.Extensions;
using Daldatra.Agent.Persistent.Messages;
using Daldatra.Shared.Abstractions.Device;
using Daldatra.Shared.Abstractions.Device.Timers;
using Microsoft.AspNetCore.SignalR.Client;

namespace Daldatra.Agent.Persistent.Services;

internal class PersistentAgentUpdateScheduler : BackgroundService
{
    private IPersistentAgentUpdater _persistentAgentUpdater;
    private readonly IMessenger _messenger;
    private readonly ILogger<PersistentAgentUpdateScheduler> _logger;
    private readonly TimeSpan UpdateProcessTimeout;

    public PersistentAgentUpdateScheduler(
        IPersistentAgentUpdater updater,
        IMessenger messenger,
        ILogger<PersistentAgentUpdateScheduler> logger)
    {
        _persistentAgentUpdater = updater;
        _messenger = messenger;
        _logger = logger;
        UpdateProcessTimeout = TimeSpan.FromMinutes(10);
    }

    protected override async Task ExecuteAsync(CancellationToken stoppingToken)
    {
        _logger.LogInformation("Starting persistent agent update background service.");

        // Starts unsignalled, so the first check waits for a reconnect or the timeout. Being
        // auto-reset, several Connected messages arriving before one wait yield a single early
        // check.
        var agentHubReconnectTrigger = new AsyncAutoResetEvent(false);
        // Computed once, so every wait in this loop uses the same jittered duration.
        var reconnectionWaitTimeout = TimeSpan.FromHours(1).WithJitter(.1);

        _logger.LogInformation("Registering handler for hub connection changes.");
        _messenger.Register<HubConnectionStateChangedMessage>(this, (_, message) =>
        {
            // Only transitions into Connected trigger a check; other states are ignored.
            if (message.NewState == HubConnectionState.Connected)
            {
                _logger.LogInformation("Agent reconnected to hub. Signaling Reconnect trigger.");
                agentHubReconnectTrigger.Set();
            }
        });

        try
        {
            while (true)
            {
                stoppingToken.ThrowIfCancellationRequested();


                _logger.LogInformation("Waiting for agent hub reconnection event with a timeout of {TimeoutPeriod:N0} second(s).",
                    reconnectionWaitTimeout.TotalSeconds);

                // True when signalled, false on timeout; cancellation of stoppingToken here throws
                // and ends the loop through the outer catch.
                var triggeredEvent =
                    await agentHubReconnectTrigger.WaitAsync(reconnectionWaitTimeout, stoppingToken);

                if (triggeredEvent)
                    _logger.LogInformation("Agent hub connection state changed.  Checking for updated version.");
                else
                    _logger.LogInformation(
                        "No hub reconnection event occurred within the {TimeoutPeriod:N0} second timeout period.  Continuing with scheduled update check.",
                        reconnectionWaitTimeout.TotalSeconds);

                using var updateCancellationTokenSource =
                    CancellationTokenSource.CreateLinkedTokenSource(stoppingToken);

                // The linked token cancels on shutdown or after ten minutes, whichever comes
                // first.
                updateCancellationTokenSource.CancelAfter(UpdateProcessTimeout);

                try
                {
                    await _persistentAgentUpdater.EnsureLatestVersion(updateCancellationTokenSource.Token);
                }
                catch (OperationCanceledException operationCanceledException) when (updateCancellationTokenSource
                    .IsCancellationRequested)
                {
                    // Both causes cancel the linked token, so stoppingToken is checked to tell
                    // shutdown, which ends the service, from a timeout, which only logs and goes
                    // back to waiting.
                    if (stoppingToken.IsCancellationRequested)
                    {
                        _logger.LogWarning(operationCanceledException,
                            "Agent update check process was cancelled during execution due to stoppingToken being cancelled.  Exiting the loop.");
                        return;
                    }
                    else
                        _logger.LogWarning(operationCanceledException,
                            "Agent update check process timed-out after waiting for {Timeout}",
                            UpdateProcessTimeout);
                }
                catch (HttpRequestException httpEx)
                {
                    _logger.LogWarning(httpEx,
                        "Exception while checking for new agent version.  HTTP Status Code: {StatusCode}",
                        httpEx.StatusCode);
                }
                catch (Exception ex)
                {
                    // Other failures, including cancellations that the filter above rejects, are
                    // logged and the loop goes on to the next wait.
                    _logger.LogWarning(ex, "Exception while checking for new agent version.");
                }
            }
        }
        catch (OperationCanceledException)
        {
            _logger.LogInformation("Persistent agent update background service stoppingToken has been cancelled.");
        }
        catch (Exception exc)
        {
            _logger.LogError(exc, "An unexpected error occurred in the persistent agent update background service.");
        }
        finally
        {
            _logger.LogInformation("Unregistering handler for hub connection changes.");
            // Runs on every exit, so the messenger keeps no handler for this service afterwards.
            _messenger.Unregister<HubConnectionStateChangedMessage>(this);
        }
    }
}
