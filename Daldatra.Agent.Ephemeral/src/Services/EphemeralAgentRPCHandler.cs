using System.Runtime.CompilerServices;
using Daldatra.Agent.Ephemeral.Extensions;
using Daldatra.Agent.Ephemeral.Services.PowerShellExecutionHost;
using Daldatra.Shared.Abstractions.Device.Processes;
using Daldatra.Shared.Abstractions.Device.Windows;
using Daldatra.Shared.DataContracts.Agent.EphemeralRpc;
using Daldatra.Shared.DataContracts.WindowsRegistry;
using Daldatra.Shared.Primitives;
using Microsoft.Extensions.Logging;

namespace Daldatra.Agent.Ephemeral.Services;

/// <summary>
/// Answers the backend's calls with the agent's own services; an exception becomes a failed
/// OpResult carrying its message.
/// </summary>
public class EphemeralAgentRPCHandler(
    IPowerShellExecutionService executionService,
    IPowerShellExecutionHostPool hostPool,
    IAgentInstaller agentInstaller,
    IRemoteRegistryProvider registryProvider,
    ILogger<EphemeralAgentRPCHandler> logger) : IEphemeralAgentRPC
{
    public Task<OpResult<string>> StartScriptInvocation(PowershellContext targetContext, string cliXmlParams, string script) =>
        Run(async () => OpResult.Ok((await executionService.StartScriptInvocationAsync(targetContext, cliXmlParams, script, CancellationToken.None)).ToString()));

    public Task<OpResult<IReadOnlyList<IPowershellHostOutput>>> ReadScriptOutputBatch(string executionId, int maxBatchSize, uint? lastReceivedOutputIndex) =>
        Run(async () => OpResult.Ok(await executionService.ReadOutputBatchAsync(Ulid.Parse(executionId), maxBatchSize, lastReceivedOutputIndex, CancellationToken.None)));

    public Task<OpResult> CancelScriptExecution(string executionId) => Run(() => executionService.CancelScriptExecutionAsync(Ulid.Parse(executionId)));

    public Task<OpResult> AcknowledgeCompletedScriptExecution(string executionId) => Run(() => executionService.AcknowledgeCompletedScriptExecution(Ulid.Parse(executionId)));

    public Task<OpResult<IReadOnlyList<PowershellExecutionHostDto>>> GetPowershellExecutionHosts() =>
        RunValue<IReadOnlyList<PowershellExecutionHostDto>>(() => hostPool.Hosts.Select(host => host.ToDto()).ToArray());

    public Task<OpResult<AgentInstallationDetails>> GetInstallationState() => Run(() => Task.FromResult(agentInstaller.GetInstallationState()));

    public Task<OpResult> Install() => Run(() => Task.FromResult(agentInstaller.Install()));

    public Task<OpResult<AgentInstallationDetails>> Update() => Run(agentInstaller.Update);

    public Task<OpResult> Uninstall() => Run(() => Task.FromResult(agentInstaller.Uninstall()));

    public Task<OpResult<RegistryKeyDto>> CreateSubKey(RegistryViewDto registryView, string parentKeyPath, string subKeyName) =>
        RunValue(() => registryProvider.CreateSubKey(registryView, parentKeyPath, subKeyName));

    public Task<OpResult> DeleteKey(RegistryViewDto registryView, string fullKeyPath, bool recursive, bool throwIfSubKeyMissing) =>
        RunAction(() => registryProvider.DeleteKey(registryView, fullKeyPath, recursive, throwIfSubKeyMissing));

    public Task<OpResult> DeleteValue(RegistryViewDto registryView, string fullKeyPath, string valueName, bool throwIfValueMissing) =>
        RunAction(() => registryProvider.DeleteValue(registryView, fullKeyPath, valueName, throwIfValueMissing));

    public Task<OpResult<IReadOnlyList<RegistryKeyDto>>> GetBaseKeys(RegistryViewDto registryView) =>
        RunValue<IReadOnlyList<RegistryKeyDto>>(() => registryProvider.GetBaseKeys(registryView).ToArray());

    public Task<OpResult<IReadOnlyList<RegistryKeyDto>>> GetSubKeys(RegistryViewDto registryView, string fullKeyPath) =>
        RunValue<IReadOnlyList<RegistryKeyDto>>(() => registryProvider.GetSubKeys(registryView, fullKeyPath).ToArray());

    public Task<OpResult<IReadOnlyList<RegistryValueDto>>> GetValues(RegistryViewDto registryView, string fullKeyPath) =>
        RunValue<IReadOnlyList<RegistryValueDto>>(() => registryProvider.GetValues(registryView, fullKeyPath).ToArray());

    public Task<OpResult> RenameKey(RegistryViewDto registryView, string fullKeyPath, string newKeyName) =>
        RunAction(() => registryProvider.RenameKey(registryView, fullKeyPath, newKeyName));

    public Task<OpResult> RenameValue(RegistryViewDto registryView, string fullKeyPath, string valueName, string newValueName) =>
        RunAction(() => registryProvider.RenameValue(registryView, fullKeyPath, valueName, newValueName));

    public Task<OpResult<IReadOnlyList<RegistrySearchResultDto>>> SearchRegistry(RegistrySearchRequestDto requestDto) =>
        Run(async () =>
        {
            var results = new List<RegistrySearchResultDto>();
            await foreach (var result in registryProvider.SearchRegistry(requestDto, CancellationToken.None)) results.Add(result);
            return OpResult.Ok<IReadOnlyList<RegistrySearchResultDto>>(results.ToArray());
        });

    public Task<OpResult> SetValue(RegistryViewDto registryView, string fullKeyPath, string valueName, object value, RegistryValueKindDto valueKind) =>
        RunAction(() => registryProvider.SetValue(registryView, fullKeyPath, valueName, valueKind switch
        {
            // MessagePack brings an untyped integer back as its smallest type and a string array
            // as object[]; the provider takes each kind's own CLR type.
            RegistryValueKindDto.DWord => Convert.ToInt32(value),
            RegistryValueKindDto.QWord => Convert.ToInt64(value),
            RegistryValueKindDto.MultiString when value is object[] items => items.Select(Convert.ToString).ToArray(),
            _ => value,
        }, valueKind));

    private async Task<OpResult<T>> Run<T>(Func<Task<OpResult<T>>> call, [CallerMemberName] string operation = "")
    {
        try
        {
            return await call();
        }
        catch (Exception ex)
        {
            logger.LogError(ex, "Ephemeral RPC {Operation} failed.", operation);
            return OpResult.Fail<T>(ex);
        }
    }

    private async Task<OpResult> Run(Func<Task<OpResult>> call, [CallerMemberName] string operation = "")
    {
        try
        {
            return await call();
        }
        catch (Exception ex)
        {
            logger.LogError(ex, "Ephemeral RPC {Operation} failed.", operation);
            return OpResult.Fail(ex);
        }
    }

    private Task<OpResult<T>> RunValue<T>(Func<T> call, [CallerMemberName] string operation = "") =>
        Run(() => Task.FromResult(OpResult.Ok(call())), operation);

    private Task<OpResult> RunAction(Action call, [CallerMemberName] string operation = "") =>
        Run(() =>
        {
            call();
            return Task.FromResult(OpResult.Ok());
        }, operation);
}
