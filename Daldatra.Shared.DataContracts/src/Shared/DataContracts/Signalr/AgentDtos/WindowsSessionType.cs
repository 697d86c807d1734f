namespace Daldatra.Shared.DataContracts.Signalr.AgentDtos
{
    /// <summary>
    /// Explicit numbers keep sent values stable if members are reordered.
    /// </summary>
    public enum WindowsSessionType
    {
        Console = 0,
        RDP = 1,
    }
}
