using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Selnevel.BRIDEMEX.MC.DTO.MA
{
    /// <summary>
    /// One subtask of a task instance as the Agent reports it to the Manager (and back).
    /// </summary>
    public class SubtaskInstanceDTO
    {
        [JsonProperty(PropertyName = "instanceId")]
        public Guid InstanceId { get; set; }

        [JsonProperty(PropertyName = "agentId")]
        public Guid AgentId { get; set; }

        [JsonProperty(PropertyName = "deviceId")]
        public Guid DeviceId { get; set; }

        [JsonProperty(PropertyName = "contents")]
        public string Contents { get; set; }

        [JsonProperty(PropertyName = "hooker")]
        public string Hooker { get; set; }

        [JsonConverter(typeof(StringEnumConverter))]
        [JsonProperty(PropertyName = "status")]
        public TaskStatus Status { get; set; }

        [JsonProperty(PropertyName = "result")]
        public string Result { get; set; }

        [JsonConverter(typeof(IsoDateTimeConverter))]
        [JsonProperty(PropertyName = "endedDate")]
        public DateTime? EndedDate { get; set; }

        [JsonProperty(PropertyName = "isDirect")]
        public bool IsDirect { get; set; }

        /// <summary>
        /// Status of a task instance and of its subtasks. NEW, WAITING and RUNNING are open;
        /// CANCELING waits for the Agent; the rest are final.
        /// </summary>
        public enum TaskStatus
        {
            NEW,
            WAITING,
            RUNNING,
            CANCELING,
            CANCELED,
            COMPLETED,
            COMPLETED_PARTIAL,
            COMPLETED_FAILED,
            TIMEOUT
        }

        public bool IsTerminated()
        {
            return IsTerminated(Status);
        }

        public static bool IsTerminated(TaskStatus i_status)
        {
            switch (i_status)
            {
                case TaskStatus.CANCELED:
                case TaskStatus.COMPLETED:
                case TaskStatus.COMPLETED_PARTIAL:
                case TaskStatus.COMPLETED_FAILED:
                case TaskStatus.TIMEOUT:
                    return true;
                default:
                    return false;
            }
        }
    }
}
