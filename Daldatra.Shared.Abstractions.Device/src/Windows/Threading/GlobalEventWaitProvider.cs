using System.Runtime.Versioning;
using System.Security.AccessControl;

namespace Daldatra.Shared.Abstractions.Device.Windows.Threading;

[SupportedOSPlatform("windows")]
public class GlobalEventWaitProvider : IGlobalEventWaitProvider
{
    public EventWaitHandle GetSecuredWaitHandle(bool initialState, EventResetMode mode, string name, out bool createdNew)
    {
        var security = new EventWaitHandleSecurity();
        foreach (var owner in GlobalObjectSecurity.Owners)
        {
            security.AddAccessRule(new EventWaitHandleAccessRule(owner, EventWaitHandleRights.FullControl, AccessControlType.Allow));
        }
        // Users get only Synchronize to wait and Modify to set or reset, not the rights to change
        // the event's security or owner.
        security.AddAccessRule(new EventWaitHandleAccessRule(GlobalObjectSecurity.Users, EventWaitHandleRights.Synchronize | EventWaitHandleRights.Modify, AccessControlType.Allow));
        // An existing event of this name is opened as it is, and initialState and security are
        // ignored; createdNew tells which happened.
        return EventWaitHandleAcl.Create(initialState, mode, name, out createdNew, security);
    }
}
