/*
 * Describes one Windows session by its ID, name, user name and session type.
 */
using System.Runtime.Serialization;

namespace Daldatra.Shared.DataContracts.Signalr.AgentDtos
{
    [DataContract]
    public class WindowsSession
    {
        /// <summary>
        /// Explicit DataMember names fix the serialized keys, so renaming a property does not
        /// change them.
        /// </summary>
        [DataMember(Name = "ID")]
        public uint Id { get; set; }

        [DataMember(Name = "Name")]
        public string Name { get; set; } = string.Empty;

        [DataMember(Name = "Username")]
        public string Username { get; set; } = string.Empty;

        [DataMember(Name = "Type")]
        public WindowsSessionType Type { get; set; }
    }
}
