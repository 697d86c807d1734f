using Daldatra.Shared.Abstractions.Device.Processes;
using Daldatra.Shared.DataContracts.Agent.EphemeralRpc;
using Daldatra.Shared.DataContracts.WindowsRegistry;
using Daldatra.Shared.Primitives;

namespace Daldatra.Agent.Ephemeral.Services;

/// <summary>
/// What the backend calls on the ephemeral agent over the session's SignalR connection; each
/// method's name is its hub method name, and the backend invokes it as a client result. Every
/// call answers with an OpResult, so failures reach the backend with their reason. Execution ids
/// travel as Ulid strings, since the SignalR MessagePack resolvers have no Ulid formatter.
/// </summary>
public interface IEphemeralAgentRPC
{
    Task<OpResult<string>> StartScriptInvocation(PowershellContext targetContext, string cliXmlParams, string script);
    /// <summary>
    /// Output after lastReceivedOutputIndex (from the start when null) that is there now, at most
    /// maxBatchSize items; the End item is the last one.
    /// </summary>
    Task<OpResult<IReadOnlyList<IPowershellHostOutput>>> ReadScriptOutputBatch(string executionId, int maxBatchSize, uint? lastReceivedOutputIndex);
    Task<OpResult> CancelScriptExecution(string executionId);
    Task<OpResult> AcknowledgeCompletedScriptExecution(string executionId);
    Task<OpResult<IReadOnlyList<PowershellExecutionHostDto>>> GetPowershellExecutionHosts();

    Task<OpResult<AgentInstallationDetails>> GetInstallationState();
    Task<OpResult> Install();
    Task<OpResult<AgentInstallationDetails>> Update();
    Task<OpResult> Uninstall();

    Task<OpResult<RegistryKeyDto>> CreateSubKey(RegistryViewDto registryView, string parentKeyPath, string subKeyName);
    Task<OpResult> DeleteKey(RegistryViewDto registryView, string fullKeyPath, bool recursive, bool throwIfSubKeyMissing);
    Task<OpResult> DeleteValue(RegistryViewDto registryView, string fullKeyPath, string valueName, bool throwIfValueMissing);
    Task<OpResult<IReadOnlyList<RegistryKeyDto>>> GetBaseKeys(RegistryViewDto registryView);
    Task<OpResult<IReadOnlyList<RegistryKeyDto>>> GetSubKeys(RegistryViewDto registryView, string fullKeyPath);
    Task<OpResult<IReadOnlyList<RegistryValueDto>>> GetValues(RegistryViewDto registryView, string fullKeyPath);
    Task<OpResult> RenameKey(RegistryViewDto registryView, string fullKeyPath, string newKeyName);
    Task<OpResult> RenameValue(RegistryViewDto registryView, string fullKeyPath, string valueName, string newValueName);
    Task<OpResult<IReadOnlyList<RegistrySearchResultDto>>> SearchRegistry(RegistrySearchRequestDto requestDto);
    Task<OpResult> SetValue(RegistryViewDto registryView, string fullKeyPath, string valueName, object value, RegistryValueKindDto valueKind);
}
