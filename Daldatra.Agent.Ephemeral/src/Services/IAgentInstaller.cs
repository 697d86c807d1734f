/*
 * Reports, installs, updates and uninstalls the agent; results come back as OpResult, and only
 * Update is asynchronous.
 */
using Daldatra.Shared.DataContracts.Agent.EphemeralRpc;
using Daldatra.Shared.Primitives;

namespace Daldatra.Agent.Ephemeral.Services;

public interface IAgentInstaller
{
    OpResult<AgentInstallationDetails> GetInstallationState();
    OpResult Install();
    Task<OpResult<AgentInstallationDetails>> Update();
    OpResult Uninstall();
}
