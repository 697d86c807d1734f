using System.Runtime.Versioning;
using System.ServiceProcess;

namespace Daldatra.Shared.Abstractions.Device.Windows;

[SupportedOSPlatform("windows")]
public class ServiceControllerImpl : IServiceController
{
    public IService[] GetServices() => ServiceController.GetServices().Select(service => (IService)new ServiceWrapper(service)).ToArray();

    private sealed class ServiceWrapper(ServiceController service) : IService
    {
        public string ServiceName => service.ServiceName;

        public ServiceControllerStatus Status
        {
            get
            {
                // ServiceController caches Status, so without Refresh the wait loop below would
                // keep comparing the same stale value.
                service.Refresh();
                return service.Status;
            }
        }

        public void Start() => service.Start();

        public void Stop() => service.Stop();

        public async Task WaitForStatusAsync(ServiceControllerStatus desiredStatus, TimeSpan timeout, CancellationToken cancellationToken = default)
        {
            // A zero timeout still reads the status once: it returns if the status already matches
            // and throws otherwise.
            var deadline = DateTime.UtcNow + timeout;
            while (Status != desiredStatus)
            {
                if (DateTime.UtcNow >= deadline)
                {
                    throw new System.ServiceProcess.TimeoutException($"Service '{ServiceName}' did not reach status {desiredStatus} within {timeout}.");
                }
                // Cancellation surfaces from Task.Delay as an exception, not as a timeout.
                await Task.Delay(TimeSpan.FromMilliseconds(250), cancellationToken);
            }
        }

        public void Dispose() => service.Dispose();
    }
}
