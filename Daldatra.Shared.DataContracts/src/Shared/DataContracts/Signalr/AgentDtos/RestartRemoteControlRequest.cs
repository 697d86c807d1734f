/*
 * Extends the start-remote-control request with a set of viewer IDs. It inherits all of that
 * request's required session fields.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Daldatra.Shared.DataContracts.Signalr.AgentDtos
{
    [DataContract]
    public class RestartRemoteControlRequest : StartRemoteControlRequest
    {
        /// <summary>
        /// Required, so initializers must set it even though it defaults to an empty collection.
        /// </summary>
        [DataMember]
        public required IEnumerable<string> ViewerIds { get; init; } = [];
    }
}
