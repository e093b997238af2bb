/*
 * Pairs an agent with an integer count for JSON output, while Version is kept out of the JSON.
 */
using Newtonsoft.Json;
using System;

namespace Selnevel.BRIDEMEX.MC.Manager.WebApp.Models.Agent
{
    public class AgentWithDeviceCount
    {
        [JsonProperty("agent")]
        public Node.Model.Agent Agent { get; set; }

        [JsonProperty("count")]
        public int Count { get; set; }

        [JsonIgnore]
        public Version Version { get; set; }
    }
}
