namespace Daldatra.Agent.Persistent.Services;

public interface IPersistentAgentInstaller
{
    /// <summary>
    /// Installs the persistent agent.
    /// </summary>
    Task Install(CancellationToken cancellationToken);
}
