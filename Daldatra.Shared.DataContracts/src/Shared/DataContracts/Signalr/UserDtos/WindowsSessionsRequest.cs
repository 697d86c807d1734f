/*
 * Identifies a computer and its provider link by integer IDs.
 */
using System.Runtime.Serialization;

namespace Daldatra.Shared.DataContracts.Signalr.UserDtos
{
    [DataContract]
    public class WindowsSessionsRequest
    {
        [DataMember]
        public int ComputerId { get; init; }

        [DataMember]
        public int ProviderLinkId { get; init; }
    }
}
