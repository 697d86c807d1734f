namespace Daldatra.Shared.Abstractions.Device.Processes;

public interface IProcess
{
    int Id { get; }
    bool HasExited { get; }
    int ExitCode { get; }
    /// <summary>
    /// There is no default. Callers must state whether child processes are killed too.
    /// </summary>
    void Kill(bool entireProcessTree);
}
