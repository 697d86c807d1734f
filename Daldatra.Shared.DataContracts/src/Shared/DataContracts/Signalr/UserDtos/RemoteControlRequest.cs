/*
 * Identifies a computer and a provider link by integer IDs, plus the session ID to target.
 */
using System.Runtime.Serialization;

namespace Daldatra.Shared.DataContracts.Signalr.UserDtos
{
    [DataContract]
    public class RemoteControlRequest
    {
        [DataMember]
        public int ComputerId { get; init; }

        [DataMember]
        public int ProviderLinkId { get; init; }

        [DataMember]
        public int TargetSessionId { get; init; }
    }
}
