namespace Daldatra.Shared.Abstractions.Device.Windows;

public interface IServiceController
{
    /// <summary>
    /// Each call lists the installed services again, as new instances the caller disposes.
    /// </summary>
    IService[] GetServices();
}
