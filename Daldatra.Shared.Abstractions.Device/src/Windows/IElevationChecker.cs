namespace Daldatra.Shared.Abstractions.Device.Windows;

public interface IElevationChecker
{
    /// <summary>
    /// True when the process runs elevated (Windows) or as root (elsewhere).
    /// </summary>
    bool IsAdministrator { get; }
}
