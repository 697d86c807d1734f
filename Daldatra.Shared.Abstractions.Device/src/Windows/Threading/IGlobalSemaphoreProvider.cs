namespace Daldatra.Shared.Abstractions.Device.Windows.Threading;

public interface IGlobalSemaphoreProvider
{
    /// <summary>
    /// Opens the named semaphore, creating it with the given counts when it does not exist yet.
    /// </summary>
    Semaphore GetSecuredSemaphore(string name, int initialCount, int maximumCount, out bool createdNew);
}
