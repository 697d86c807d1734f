namespace Daldatra.Shared.Abstractions.Device.Windows.Threading;

/// <summary>
/// Implements the empty IGlobalMutexProvider, so it has no members.
/// </summary>
public class GlobalMutexProvider : IGlobalMutexProvider
{
}
