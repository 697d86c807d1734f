using System.Runtime.Serialization;

namespace Daldatra.Shared.DataContracts.Agent
{
    [DataContract]
    public class GetAgentSha256HashResponse
    {
        /// <summary>
        /// Hex SHA-256 of the latest agent executable; callers compare it ignoring case.
        /// </summary>
        [DataMember]
        public string AgentSha256Hash { get; set; } = string.Empty;

        [DataMember]
        public string DownloadUrl { get; set; } = string.Empty;
    }
}
