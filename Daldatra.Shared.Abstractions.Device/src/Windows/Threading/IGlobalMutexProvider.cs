namespace Daldatra.Shared.Abstractions.Device.Windows.Threading;

/// <summary>
/// Registered for the agents; no global mutex is asked for yet.
/// </summary>
public interface IGlobalMutexProvider
{
}
