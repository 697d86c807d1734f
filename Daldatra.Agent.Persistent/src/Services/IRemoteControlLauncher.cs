/*
 * Declares internal launchers for a chat client and for remote control in a target Windows
 * session. The restart call also takes viewer IDs and defaults the target session to -1, and every
 * call returns an OpResult.
 */
using Daldatra.Shared.Primitives;

namespace Daldatra.Agent.Persistent.Services;

interface IRemoteControlLauncher {
    Task<OpResult> LaunchChatClient(int targetWindowsSession, string pipeName, string requesterName, string orgName);
    Task<OpResult> LaunchRemoteControl(int targetWindowsSession, Guid sessionId, string accessKey, string requesterName, string orgName);
    Task<OpResult> RestartRemoteControlSession(IEnumerable<string> viewerIds, string sessionId, string accessKey, string requesterName, string orgName, int targetWindowsSession = -1);
}
