/*
 * Copies the host's busy flag, PID and three timestamps into a PowershellExecutionHostDto, giving
 * a plain data snapshot of host status; the host's ExecutionContext is not copied.
 */
using Daldatra.Shared.DataContracts.Agent.EphemeralRpc;
using Daldatra.Shared.Abstractions.Device.Processes;
using Daldatra.Agent.Ephemeral.Services.PowerShellExecutionHost;
using Daldatra.Agent.Startup.Shared;

namespace Daldatra.Agent.Ephemeral.Extensions;

public static class DtoExtensions
{
    public static PowershellExecutionHostDto ToDto(this IPowerShellExecutionHost host)
    {
        return new PowershellExecutionHostDto
        {
            IsRunningPowershell = host.IsRunningPowershell,
            PipeHostPID = host.PipeHostPID,
            CreatedAt = host.CreatedAt,
            LastUsedAt = host.LastUsedAt,
            LastOutputAt = host.LastOutputAt
        };
    }
}
