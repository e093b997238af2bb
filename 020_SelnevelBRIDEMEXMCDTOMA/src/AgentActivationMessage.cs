using System;
using Newtonsoft.Json;

namespace Selnevel.BRIDEMEX.MC.DTO.MA
{
    /// <summary>
    /// What the Manager hands to an agent's activator (packed by So): the agent's id, the
    /// Manager's URL and the activation key.
    /// </summary>
    public class AgentActivationMessage
    {
        [JsonProperty(PropertyName = "agentId")]
        public Guid AgentID { get; set; }

        [JsonProperty(PropertyName = "managerUrl")]
        public string ManagerUrl { get; set; }

        [JsonProperty(PropertyName = "key")]
        public byte[] Key { get; set; }

        public void SetKey(byte[] i_key)
        {
            Key = i_key;
        }
    }
}
