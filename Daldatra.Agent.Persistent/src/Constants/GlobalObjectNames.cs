namespace Daldatra.Agent.Persistent.Constants;

/// <summary>
/// Names of the machine-wide (Global\) objects the agent processes share.
/// </summary>
public static class GlobalObjectNames
{
    /// <summary>
    /// Set by a newly started agent once it has connected and created its agent session; the
    /// installer waits on it.
    /// </summary>
    public const string PersistentAgentConnected = "Global\\Daldatra.Agent.Persistent.PersistentAgentConnected";
}
