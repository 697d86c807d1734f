using System.Runtime.Versioning;
using System.Security.AccessControl;

namespace Daldatra.Shared.Abstractions.Device.Windows.Threading;

[SupportedOSPlatform("windows")]
public class GlobalSemaphoreProvider : IGlobalSemaphoreProvider
{
    public Semaphore GetSecuredSemaphore(string name, int initialCount, int maximumCount, out bool createdNew)
    {
        var security = new SemaphoreSecurity();
        foreach (var owner in GlobalObjectSecurity.Owners)
        {
            security.AddAccessRule(new SemaphoreAccessRule(owner, SemaphoreRights.FullControl, AccessControlType.Allow));
        }
        // Modify lets users release the semaphore and Synchronize lets them wait on it; neither
        // lets them alter its security.
        security.AddAccessRule(new SemaphoreAccessRule(GlobalObjectSecurity.Users, SemaphoreRights.Synchronize | SemaphoreRights.Modify, AccessControlType.Allow));
        // An existing semaphore of this name is opened with its own counts and security;
        // createdNew tells which happened.
        return SemaphoreAcl.Create(initialCount, maximumCount, name, out createdNew, security);
    }
}
