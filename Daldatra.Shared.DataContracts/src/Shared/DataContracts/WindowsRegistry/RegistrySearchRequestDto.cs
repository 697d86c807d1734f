using System.Runtime.Serialization;

namespace Daldatra.Shared.DataContracts.WindowsRegistry
{
    [DataContract]
    public class RegistrySearchRequestDto
    {
        [DataMember]
        public string StartKeyPath { get; init; } = string.Empty;

        [DataMember]
        public string SearchPattern { get; init; } = string.Empty;

        [DataMember]
        public bool MatchWholeWord { get; init; }

        /// <summary>
        /// Defaults to None when unset; combine the flags to search several kinds at once.
        /// </summary>
        [DataMember]
        public RegistrySearchTargets Targets { get; init; }
    }
}
