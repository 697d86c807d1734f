/*
 * Answers domain-controller questions about an agent device by comparing its reported domain role
 * number against role constants. Each check returns false when the details or the role are null.
 */
using Daldatra.Shared.DataContracts.Signalr.AgentDtos;
using Daldatra.Shared.Primitives;

namespace Daldatra.Shared.Extensions;

public static class AgentDeviceDetailsExtensions
{
  private static bool HasDomainRole(
    this AgentDeviceDetails deviceDetails,
    int role)
  {
    // A null device makes the lifted comparison false rather than throwing.
    return deviceDetails?.DomainRole == role;
  }

  public static bool GetIsDomainController(this AgentDeviceDetails deviceDetails)
  {
    return deviceDetails?.DomainRole is int domainRole
      && ComputerInventoryConstants.WindowsDomainControllerRoles.Contains(domainRole);
  }

  public static bool GetIsPrimaryDomainController(this AgentDeviceDetails deviceDetails)
  {
    return HasDomainRole(deviceDetails, ComputerInventoryConstants.PrimaryDomainControllerRole);
  }

  public static bool GetIsSecondaryDomainController(this AgentDeviceDetails deviceDetails)
  {
    return HasDomainRole(deviceDetails, ComputerInventoryConstants.SecondaryDomainControllerRole);
  }
}
