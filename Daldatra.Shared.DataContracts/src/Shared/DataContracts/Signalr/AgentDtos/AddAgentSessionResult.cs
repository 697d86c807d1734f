using System.Runtime.Serialization;

namespace Daldatra.Shared.DataContracts.Signalr.AgentDtos
{
    public enum AddAgentSessionResultType
    {
        Unknown = 0,
        Success = 1,
        Failure = 2,
        RekeyRequired = 3,
    }

    [DataContract]
    public class AddAgentSessionResult
    {
        /// <summary>
        /// Unknown is 0, so a result missing this member reads as Unknown, never as Success.
        /// </summary>
        [DataMember]
        public AddAgentSessionResultType ResultType { get; set; }

        [DataMember]
        public string? FailureReason { get; set; }
    }
}
