namespace Daldatra.Agent.Persistent.Services;

public interface IPersistentAgentInstaller
{
    /// <summary>
    /// Installs the persistent agent.
    /// </summary>
    Task Install(CancellationToken cancellationToken);

    /// <summary>
    /// Stops the agent service and the other agent processes, then removes the uninstall entry and
    /// the installed exe.
    /// </summary>
    Task Uninstall(CancellationToken cancellationToken);
}
