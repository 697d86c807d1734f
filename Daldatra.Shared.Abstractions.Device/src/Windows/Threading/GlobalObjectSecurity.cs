using System.Runtime.Versioning;
using System.Security.Principal;

namespace Daldatra.Shared.Abstractions.Device.Windows.Threading;

/// <summary>
/// Who may use the Global\ objects the agent shares between the service and user sessions: System
/// and administrators fully, any signed-in user to wait on and signal them.
/// </summary>
[SupportedOSPlatform("windows")]
internal static class GlobalObjectSecurity
{
    public static readonly SecurityIdentifier[] Owners =
    [
        new(WellKnownSidType.LocalSystemSid, null),
        new(WellKnownSidType.BuiltinAdministratorsSid, null),
    ];

    public static readonly SecurityIdentifier Users = new(WellKnownSidType.AuthenticatedUserSid, null);
}
