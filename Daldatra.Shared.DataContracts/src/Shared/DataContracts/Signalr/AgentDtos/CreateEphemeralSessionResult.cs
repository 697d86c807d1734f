using System;
using System.Runtime.Serialization;

namespace Daldatra.Shared.DataContracts.Signalr.AgentDtos
{
    public enum CreateEphemeralSessionResultStatus
    {
        Unknown = 0,
        Success = 1,
        Failure = 2,
        /// <summary>
        /// The backend will not serve an ephemeral session to this agent; it should stop asking.
        /// </summary>
        BackendIgnoring = 3,
    }

    /// <summary>
    /// The backend's answer to a request for an ephemeral session; the session fields are set only
    /// on success.
    /// </summary>
    [DataContract]
    public class CreateEphemeralSessionResult
    {
        [DataMember]
        public CreateEphemeralSessionResultStatus Status { get; set; }

        public bool IsSuccessStatus => Status == CreateEphemeralSessionResultStatus.Success;

        [DataMember]
        public Uri BackendWebSocketAddress { get; set; } = null!;

        [DataMember]
        public Guid SessionId { get; set; }

        [DataMember]
        public int ProviderAgentId { get; set; }

        [DataMember]
        public string TormetixScriptPath { get; set; } = string.Empty;
    }
}
