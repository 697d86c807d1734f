/*
 * Carries a script to run: its language, its path, its source text and a timeout. All four values
 * are set once by the constructor and exposed through getter-only properties, so an instance
 * cannot change after it is built.
 */
using System;
using System.Runtime.Serialization;
using System.Text.Json.Serialization;
using Daldatra.Shared.Scripts;
using MessagePack;

namespace Daldatra.Shared.DataContracts.Signalr.AgentDtos
{
    [DataContract]
    public class RunScriptRequest
    {
        /// <summary>
        /// The properties have no setters, so MessagePack, Newtonsoft.Json and System.Text.Json all
        /// build the object through this one constructor. Each serializer matches the parameters to
        /// the properties by name.
        /// </summary>
        [MessagePack.SerializationConstructor]
        [Newtonsoft.Json.JsonConstructor]
        [JsonConstructor]
        public RunScriptRequest(ScriptLanguage scriptLanguage, string scriptPath, string scriptCode, TimeSpan timeout)
        {
            ScriptLanguage = scriptLanguage;
            ScriptPath = scriptPath;
            ScriptCode = scriptCode;
            Timeout = timeout;
        }

        [DataMember]
        public ScriptLanguage ScriptLanguage { get; }
        [DataMember]
        public string ScriptPath { get; }
        [DataMember]
        public string ScriptCode { get; }
        [DataMember]
        public TimeSpan Timeout { get; }
    }
}
