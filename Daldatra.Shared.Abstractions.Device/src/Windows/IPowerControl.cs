namespace Daldatra.Shared.Abstractions.Device.Windows;

/// <summary>
/// Registered for the agents; no power operation is called yet.
/// </summary>
public interface IPowerControl
{
}
