/*
 * One node of a batch tree as read from a scheduled task's Contents JSON: a task or an exit
 * marker, then the units that follow on success ("succeed") and on failure ("failed").
 */
namespace Selnevel.BRIDEMEX.MC.Tasks.Batch {
    using System.Collections.Generic;
    using Selnevel.BRIDEMEX.MC.DTO.MA;
    using Selnevel.BRIDEMEX.MC.TaskControl.Model;
    using Newtonsoft.Json;
    using Newtonsoft.Json.Converters;

    public class BatchTaskUnit {
        /// <summary>
        /// Starts both branches as empty lists, so JSON that leaves out "succeed" or "failed" still
        /// deserializes to lists that can be enumerated.
        /// </summary>
        public BatchTaskUnit() {
            this.If = new List<BatchTaskUnit>();
            this.Else = new List<BatchTaskUnit>();
        }

        [JsonProperty(PropertyName = "task")]
        public ScheduledTask ScheduledTask { get; set; }

        /// <summary>
        /// The unit type is read and written by name, not by number.
        /// </summary>
        [JsonConverter(typeof(StringEnumConverter))]
        [JsonProperty(PropertyName = "unitType")]
        public BatchTaskUnitDto.BatchUnitType UnitType { get; set; }

        [JsonProperty(PropertyName = "succeed")]
        public ICollection<BatchTaskUnit> If { get; set; }

        [JsonProperty(PropertyName = "failed")]
        public ICollection<BatchTaskUnit> Else { get; set; }
    }
}
