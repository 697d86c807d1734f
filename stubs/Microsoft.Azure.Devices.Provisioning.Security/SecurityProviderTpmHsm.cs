// Stand-in for the TPM security provider (a hardware device). It stands for a machine without a
// TPM: opening the provider fails, as the real one does when no TPM device is present.
namespace Microsoft.Azure.Devices.Shared
{
    public abstract class SecurityProviderTpm : IDisposable
    {
        public abstract byte[] GetEndorsementKey();

        public void Dispose() => GC.SuppressFinalize(this);
    }
}

namespace Microsoft.Azure.Devices.Provisioning.Security
{
    using Microsoft.Azure.Devices.Shared;

    public class SecurityProviderTpmHsm : SecurityProviderTpm
    {
        public SecurityProviderTpmHsm(string? registrationId)
        {
            throw new InvalidOperationException("No TPM device is present on this machine.");
        }

        public override byte[] GetEndorsementKey() => throw new InvalidOperationException("No TPM device is present on this machine.");
    }
}
