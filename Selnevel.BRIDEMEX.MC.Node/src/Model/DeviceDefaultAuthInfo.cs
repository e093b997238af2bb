using System;
using System.Collections.Generic;
using System.Linq;
using Selnevel.BRIDEMEX.MC.DTO.MA;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Linq;

namespace Selnevel.BRIDEMEX.MC.Node.Model
{
    /// <summary>
    /// Default credentials for one protocol and privilege, optionally limited to a set of agents.
    /// </summary>
    public class DeviceDefaultAuthInfo
    {
        /// <summary>
        /// Internal so that deserialization can build an empty instance; a fresh CredentialId is
        /// still drawn here until the JSON value overwrites it.
        /// </summary>
        internal DeviceDefaultAuthInfo()
        { 
        }

        /// <summary>
        /// Constructor that takes all the necessary DeviceDefaultAuthInfo's data
        /// </summary>
        public DeviceDefaultAuthInfo(Guid i_credentialId, string i_protocol, DeviceAuthInfoDto.AccessPrivilege i_privilege, string i_description)
        {
            CredentialId = i_credentialId;
            Protocol = i_protocol;
            Privilege = i_privilege;
            Description = i_description;
        }

        /// <summary>
        /// Constructor that takes all the necessary DeviceDefaultAuthInfo's data
        /// </summary>
        public DeviceDefaultAuthInfo(Guid i_credentialId, string i_protocol, DeviceAuthInfoDto.AccessPrivilege i_privilege) 
        {
            CredentialId = i_credentialId;
            Protocol = i_protocol;
            Privilege = i_privilege;
        }

        /// <summary>
        /// Constructor that takes all the necessary DeviceDefaultAuthInfo's data and will generate a new CredentialId
        /// </summary>
        public DeviceDefaultAuthInfo(string i_protocol, DeviceAuthInfoDto.AccessPrivilege i_privilege, string i_description)
        {
            // CredentialId keeps the new Guid drawn by its initializer.
            Protocol = i_protocol;
            Privilege = i_privilege;
            Description = i_description;
        }

        /// <summary>
        /// Constructor that takes all the necessary DeviceDefaultAuthInfo's data and will generate a new CredentialId
        /// </summary>
        public DeviceDefaultAuthInfo(string i_protocol, DeviceAuthInfoDto.AccessPrivilege i_privilege)
        {
            Protocol = i_protocol;
            Privilege = i_privilege;
        }

        /// <summary>
        /// Create a copy of the contents with a new CredentialId.
        /// </summary>
        public DeviceDefaultAuthInfo Copy()
        {
            // This constructor leaves the initializer's fresh CredentialId in place, so the copy
            // never shares the source's id.
            var copy = new DeviceDefaultAuthInfo(Protocol, Privilege, Description);
            copy.AnyAgent = AnyAgent;
            // The Agents collection is shared by reference, not duplicated, so changes to it show
            // in both objects.
            copy.Agents = Agents;
            copy.AuthData = AuthData;

            return copy;
        }

        [JsonProperty("credentialId")]
        public Guid CredentialId { get;  internal set; } = Guid.NewGuid();

        [JsonProperty("protocol")]
        public string Protocol { get; internal set; }

        [JsonConverter(typeof(StringEnumConverter))]
        [JsonProperty("privilege")]
        public DeviceAuthInfoDto.AccessPrivilege Privilege { get; internal set; }

        [JsonProperty("description")]
        public string Description { get; set; }

        /* From device.authInfo */
        [JsonProperty("authData")]
        public string AuthData { get; set; }

        [JsonProperty("anyAgent")]
        public bool AnyAgent { get; set; } = true;

        [JsonIgnore]
        public ICollection<Agent> Agents { get; set; } = new Agent[]{};

        [JsonProperty("agents")]
        public IDictionary<Guid, string> _Agents { get { return Agents == null ? 
                                                                    (IDictionary<Guid, string>) new Dictionary<Guid, string>() : 
                                                                    Agents.ToDictionary(a => a.AgentId, a => a.Name); } }
    }
}
