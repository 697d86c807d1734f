namespace Daldatra.Shared.Constants
{
    /// <summary>
    /// The method names of the agent hub: the first group the agent invokes on the hub, the second
    /// the hub invokes on the agent.
    /// </summary>
    public static class AgentHubMethods
    {
        public const string CreateAgentSession = nameof(CreateAgentSession);
        public const string CreateEphemeralSession = nameof(CreateEphemeralSession);
        public const string CheckForPendingRemoteControlSessions = nameof(CheckForPendingRemoteControlSessions);

        public const string StartRemoteControl = nameof(StartRemoteControl);
        public const string RestartRemoteControl = nameof(RestartRemoteControl);
        public const string LaunchChatClient = nameof(LaunchChatClient);
        public const string RunScript = nameof(RunScript);
    }
}
