using System.ServiceProcess;

namespace Daldatra.Shared.Abstractions.Device.Windows;

/// <summary>
/// One installed service; Status is read anew each time. Dispose it when done.
/// </summary>
public interface IService : IDisposable
{
    string ServiceName { get; }
    ServiceControllerStatus Status { get; }
    void Start();
    void Stop();
    /// <summary>
    /// Throws System.ServiceProcess.TimeoutException when the status is not reached within timeout.
    /// </summary>
    Task WaitForStatusAsync(ServiceControllerStatus desiredStatus, TimeSpan timeout, CancellationToken cancellationToken = default);
}
