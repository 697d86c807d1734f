namespace Daldatra.Shared.Abstractions.Device.Processes;

/// <summary>
/// Who a script runs as: the agent's own account (System when run as the service), or the user
/// logged on to the active console session.
/// </summary>
public enum PowershellContext
{
    SYSTEM_CONTEXT = 0,
    USER_CONTEXT = 1,
}
