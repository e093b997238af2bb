/*
 * Carries a device's default credential in JSON form, with agents given only as an id-to-name map,
 * and converts it into a DeviceDefaultAuthInfo model. ToAuthInfo looks up each agent id through a
 * NodeProvider and keeps the credential id, so the result refers to the same credential rather
 * than a fresh one.
 */
using System;
using System.Collections.Generic;
using Selnevel.BRIDEMEX.MC.DTO.MA;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Selnevel.BRIDEMEX.MC.Node.Model
{
    public class DeviceDefaultAuthInfoDto
    {
        [JsonProperty("credentialId")]
        public Guid CredentialId { get; set; }

        [JsonProperty("protocol")]
        public string Protocol { get; set; }

        [JsonConverter(typeof(StringEnumConverter))]
        [JsonProperty("privilege")]
        public DeviceAuthInfoDto.AccessPrivilege Privilege { get; set; }

        [JsonProperty("description")]
        public string Description { get; set; }

        /* From device.authInfo */
        [JsonProperty("authData")]
        public string AuthData { get; set; }

        [JsonProperty("anyAgent")]
        public bool AnyAgent { get; set; }

        [JsonProperty("agents")]
        public IDictionary<Guid, string> Agents { get; set; } // Agent.AgentId , Agent.Name

        public DeviceDefaultAuthInfo ToAuthInfo()
        {
            var agents = new List<Agent>();
            // A null Agents map yields an empty agent list rather than an exception.
            if(Agents != null)
                foreach (var id in Agents.Keys)
                {
                    // A new provider is opened and disposed for each agent id, and only the ids
                    // are used; the names in the map are ignored.
                    using (var provider = new NodeProvider())
                    {
                        var a = provider.GetAgent(id);
                        // Ids the provider does not resolve are dropped without notice, so the
                        // result can hold fewer agents than the map listed.
                        if (a != null)
                            agents.Add(a);
                    }
                }
            
            // Uses the constructor that takes the credential id, so the existing CredentialId
            // replaces the one the model would otherwise generate.
            var info = new DeviceDefaultAuthInfo(CredentialId, Protocol, Privilege, Description);
            info.AuthData = AuthData;
            info.AnyAgent = AnyAgent;
            info.Agents = agents;
            return info;
        }

    }
}
