using System;
using System.Runtime.Serialization;

namespace Daldatra.Shared.DataContracts.Agent.EphemeralRpc
{
    /// <summary>
    /// Status of one pooled PowerShell host; PipeHostPID is the child PowerShell process.
    /// </summary>
    [DataContract]
    public class PowershellExecutionHostDto
    {
        [DataMember]
        public bool IsRunningPowershell { get; init; }
        [DataMember]
        public uint PipeHostPID { get; init; }
        [DataMember]
        public DateTime CreatedAt { get; init; }
        [DataMember]
        public DateTime LastUsedAt { get; init; }
        [DataMember]
        public DateTime LastOutputAt { get; init; }
    }
}
