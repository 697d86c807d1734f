using System;
using System.Runtime.Serialization;

namespace Daldatra.Shared.DataContracts.DeviceRegistration
{
    /// <summary>
    /// What the backend issues to a registered device; stored as the agent's config.json, so the
    /// property names are also the configuration keys.
    /// </summary>
    [DataContract]
    public class RegistrationInformation
    {
        [DataMember]
        public string DeviceId { get; set; } = string.Empty;

        [DataMember]
        public Uri? AgentHubEndpoint { get; set; }

        [DataMember]
        public string? ReKeyEndpoint { get; set; }

        [DataMember]
        public string? BoardSerialNumber { get; set; }

        public bool TryGetDeviceId(out Guid deviceId) => Guid.TryParse(DeviceId, out deviceId);
    }
}
