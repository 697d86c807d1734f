using System.Diagnostics;

namespace Daldatra.Shared.Abstractions.Device.Processes;

public class ProcessWrapper(Process process) : IProcess
{
    public int Id => process.Id;
    public bool HasExited => process.HasExited;
    public int ExitCode => process.ExitCode;
    public void Kill(bool entireProcessTree) => process.Kill(entireProcessTree);
}
