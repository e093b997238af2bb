using System;
using Newtonsoft.Json;

namespace Selnevel.BRIDEMEX.MC.DTO.MA
{
    public class AgentDTO
    {
        [JsonProperty(PropertyName = "agentId")]
        public Guid AgentId { get; set; }

        [JsonProperty(PropertyName = "name")]
        public string Name { get; set; }

        [JsonProperty(PropertyName = "state")]
        public AgentState State { get; set; }

        [JsonProperty(PropertyName = "status")]
        public AgentStatus Status { get; set; }

        /// <summary>
        /// Stored as a number in SYS_Agents.State.
        /// </summary>
        public enum AgentState
        {
            CREATED = 0,
            ACTIVE = 1,
        }

        /// <summary>
        /// Flags stored as a number in SYS_Agents.Status; a larger value is a worse status.
        /// </summary>
        [Flags]
        public enum AgentStatus
        {
            Normal = 0,
            ClockDiffWarning = 1,
            ClockError = 2,
            NoResponse = 4,
            Disabled = 8,
            NoAgent = 16,
        }
    }
}
