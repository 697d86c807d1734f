using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Daldatra.Shared.DataContracts.Signalr.AgentDtos
{
    /// <summary>
    /// Inherits every required start field, so restart needs all of them plus ViewerIds.
    /// </summary>
    [DataContract]
    public class RestartRemoteControlRequest : StartRemoteControlRequest
    {
        /// <summary>
        /// The default empty list never survives construction, because required forces callers to
        /// set it.
        /// </summary>
        [DataMember]
        public required IEnumerable<string> ViewerIds { get; init; } = [];
    }
}
