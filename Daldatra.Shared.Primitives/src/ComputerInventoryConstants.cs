/*
 * Numeric codes that inventory data is compared against. The two domain controller role codes are
 * also grouped into one array so either role can be matched.
 */
namespace Daldatra.Shared.Primitives;

public static class ComputerInventoryConstants
{
    public const int PrimaryDomainControllerRole = 5;
    public const int SecondaryDomainControllerRole = 4;

    public static readonly int[] WindowsDomainControllerRoles = [SecondaryDomainControllerRole, PrimaryDomainControllerRole];

    public static readonly int[] PortableChassisTypes =
    [
        8, 9, 10, 11, 12, 14, 30, 31, 32,
    ];
}
