/*
 * Supplies PowerShell scripts asynchronously, as a dictionary keyed by string.
 */
namespace Daldatra.Agent.Ephemeral.Services;

using Daldatra.Shared.Abstractions.Device.Processes;

public interface IPowerShellScriptStore
{
    Task<IDictionary<string, PowershellScript>> GetScripts();
}
