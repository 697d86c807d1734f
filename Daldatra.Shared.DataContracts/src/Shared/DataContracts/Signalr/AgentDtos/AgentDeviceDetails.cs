/*
 * Describes one agent device as a serializable data contract, with every property marked
 * DataMember. The version is the only member with custom handling: it names its own converter for
 * System.Text.Json, Newtonsoft.Json and MessagePack. Identity and inventory fields are init-only,
 * so they are fixed once the object is built. IsOnline, AgentVersion and RemoveFromIotHub keep
 * setters and can change afterwards.
 */
using System;
using System.Runtime.Serialization;
using System.Text.Json.Serialization;
using Daldatra.Shared.DataContracts.Converters.SemanticVersioning;
using Daldatra.Shared.JsonConverters;
using MessagePack;
using NuGet.Versioning;

namespace Daldatra.Shared.DataContracts.Signalr.AgentDtos
{
    [DataContract]
    public class AgentDeviceDetails
    {
        [DataMember]
        public Guid AgentDeviceId { get; set; }

        /// <summary>
        /// Null means no version is set. In that case ToString prints an empty value for it instead
        /// of failing.
        /// </summary>
        [DataMember]
        [JsonConverter(typeof(SemanticVersionConverterStj))]
        [Newtonsoft.Json.JsonConverter(typeof(Daldatra.Shared.JsonConverters.SemanticVersionConverter))]
        [MessagePackFormatter(typeof(SemanticVersionMsgPackFormatter))]
        public SemanticVersion? AgentVersion { get; set; }

        /// <summary>
        /// Strings default to empty rather than null, so a device built without them still prints
        /// and serializes empty text.
        /// </summary>
        [DataMember]
        public string DeviceName { get; init; } = string.Empty;

        [DataMember]
        public string HardwareIdentifier { get; init; } = string.Empty;

        [DataMember]
        public bool IsOnline { get; set; }

        [DataMember]
        public DateTimeOffset LastUpdated { get; init; }

        [DataMember]
        public string Manufacturer { get; init; } = string.Empty;

        [DataMember]
        public string OperatingSystemName { get; init; } = string.Empty;

        [DataMember]
        public bool RemoveFromIotHub { get; set; }

        [DataMember]
        public string SerialNumber { get; init; } = string.Empty;

        /// <summary>
        /// Nullable, so a missing domain role stays distinct from a role of zero.
        /// </summary>
        [DataMember]
        public int? DomainRole { get; init; }

        /// <summary>
        /// Prints AgentVersion in normalized form, for example 1.2.0-beta, and lists every member
        /// except DomainRole.
        /// </summary>
        public override string ToString()
        {
            return $"DeviceId: {AgentDeviceId}, AgentVersion: {AgentVersion?.ToNormalizedString()}, DeviceName: {DeviceName}, HardwareIdentifier: {HardwareIdentifier}, IsOnline: {IsOnline}, LastUpdated: {LastUpdated}, Manufacturer: {Manufacturer}, OperatingSystemName: {OperatingSystemName}, RemoveFromIotHub: {RemoveFromIotHub}, SerialNumber: {SerialNumber}";
        }
    }
}
