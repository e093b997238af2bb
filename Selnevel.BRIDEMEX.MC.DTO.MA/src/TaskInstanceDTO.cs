using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Selnevel.BRIDEMEX.MC.DTO.MA
{
    public class TaskInstanceDTO
    {
        [JsonProperty(PropertyName = "instanceId")]
        public Guid InstanceId { get; set; }

        [JsonProperty(PropertyName = "taskId")]
        public Guid TaskId { get; set; }

        [JsonProperty(PropertyName = "ownerClass")]
        public string OwnerClass { get; set; }

        [JsonProperty(PropertyName = "name")]
        public string Name { get; set; }

        [JsonProperty(PropertyName = "useTargetTZ")]
        public bool UseTargetTZ { get; set; }

        [JsonConverter(typeof(IsoDateTimeConverter))]
        [JsonProperty(PropertyName = "localDate")]
        public DateTime LocalDate { get; set; }

        [JsonProperty(PropertyName = "contents")]
        public string Contents { get; set; }
    }
}
