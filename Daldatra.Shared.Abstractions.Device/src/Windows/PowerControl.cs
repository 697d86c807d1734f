namespace Daldatra.Shared.Abstractions.Device.Windows;

/// <summary>
/// Declares no members, so anything IPowerControl requires must come from default interface
/// members.
/// </summary>
public class PowerControl : IPowerControl
{
}
