namespace Daldatra.Shared.Abstractions.Device.Windows.Threading;

public interface IGlobalEventWaitProvider
{
    /// <summary>
    /// Opens the named event, creating it with initialState and mode when it does not exist yet.
    /// </summary>
    EventWaitHandle GetSecuredWaitHandle(bool initialState, EventResetMode mode, string name, out bool createdNew);
}
