/*
 * Holds one subtask instance sent straight to an agent, stored as JSON with the status written as
 * its enum name and the end date as an ISO 8601 string. ToDto copies the fields into a
 * SubtaskInstanceDTO but leaves out OwnerClass and EndedDate. IsTerminated passes Status to the
 * DTO's static check.
 */
using System;
using Selnevel.BRIDEMEX.MC.DTO.MA;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Selnevel.BRIDEMEX.MC.TaskControl.Model
{
    public class DirectSubtaskInstance
    {
        [JsonProperty("instanceId")]
        public Guid InstanceId { get; set; }

        [JsonProperty("deviceId")]
        public Guid DeviceId { get; set; } = Guid.Empty;

        [JsonProperty("agentId")]
        public Guid AgentId { get; set; }

        [JsonProperty("ownerClass")]
        public string OwnerClass { get; set; }

        [JsonProperty("contents")]
        public string Contents { get; set; }

        [JsonConverter(typeof(StringEnumConverter))]
        [JsonProperty("status")]
        public SubtaskInstanceDTO.TaskStatus Status { get; set; }

        [JsonProperty("result")]
        public string Result { get; set; }

        [JsonConverter(typeof(IsoDateTimeConverter))]
        [JsonProperty("endedDate")]
        public DateTime? EndedDate { get; set; }

        public SubtaskInstanceDTO ToDto()
        {
            return new SubtaskInstanceDTO
            {
                InstanceId = InstanceId,
                AgentId = AgentId,
                DeviceId = DeviceId,
                Contents = Contents,
                Status = Status,
                Result = Result
            };
        }

        /// <summary>
        /// Only SubtaskInstanceDTO.IsTerminated decides which statuses count as terminated, so this
        /// model and the DTO always agree.
        /// </summary>
        public bool IsTerminated()
        {
            return SubtaskInstanceDTO.IsTerminated(Status);
        }
    }
}
