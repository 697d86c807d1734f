namespace Daldatra.Shared.Abstractions.Device.Windows;

public class ElevationChecker : IElevationChecker
{
    public bool IsAdministrator => Environment.IsPrivilegedProcess;
}
