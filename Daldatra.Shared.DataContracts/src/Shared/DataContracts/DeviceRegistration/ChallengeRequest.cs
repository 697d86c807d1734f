using System;
using System.Runtime.Serialization;

namespace Daldatra.Shared.DataContracts.DeviceRegistration
{
    /// <summary>
    /// A challenge the backend issues to an installer, with the backend's own signature of it and
    /// the time (UTC) it expires.
    /// </summary>
    [DataContract]
    public class ChallengeRequest
    {
        [DataMember]
        public byte[] Challenge { get; set; } = [];

        [DataMember]
        public byte[] ChallengeSignature { get; set; } = [];

        [DataMember]
        public DateTime Exp { get; set; }
    }
}
