/*
 * Holds what opening a remote-control session needs: an access key, the organization and requester
 * names, a session ID, a consent flag, a target Windows session and a user hub connection ID.
 * Every member is required and init-only.
 */
using System;
using System.Runtime.Serialization;

namespace Daldatra.Shared.DataContracts.Signalr.AgentDtos
{
    [DataContract]
    public class StartRemoteControlRequest
    {
        /// <summary>
        /// The required modifier makes an object initializer fail to compile unless each required
        /// member is set.
        /// </summary>
        [DataMember]
        public required string AccessKey { get; init; }

        [DataMember]
        public required string OrganizationName { get; init; }

        [DataMember]
        public required Guid RemoteControlSessionId { get; init; }

        [DataMember]
        public required string RequesterName { get; init; }

        [DataMember]
        public required bool RequireConsent { get; init; }

        [DataMember]
        public required int TargetWindowsSession { get; init; }

        [DataMember]
        public required string UserHubConnectionId { get; init; }
    }
}
