/*
 * Status values returned by GetStatusAsync; Uninitialized is the enum's default value.
 */
namespace Daldatra.Agent.Ephemeral.Services.PowerShellExecutionHost;

public enum PowerShellHostStatus
{
    Uninitialized,
    Ready,
    RunningScript,
    Unrecoverable
}
