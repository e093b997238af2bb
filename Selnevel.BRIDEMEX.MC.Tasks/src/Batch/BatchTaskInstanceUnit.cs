/*
 * Describes one batch unit as JSON: a task instance, a unit type, and two lists of child units
 * stored under the JSON names succeed and failed, which map to the If and Else properties, so
 * units nest as a tree.
 */
using System.Collections.Generic;
using Selnevel.BRIDEMEX.MC.DTO.MA;
using Selnevel.BRIDEMEX.MC.TaskControl.Model;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Selnevel.BRIDEMEX.MC.Tasks.Batch
{
    public class BatchTaskInstanceUnit
    {
        [JsonProperty(PropertyName = "task")]
        public TaskInstance Task { get; set; }

        /// <summary>
        /// StringEnumConverter writes unitType as the enum member name instead of its number, and
        /// reads it back the same way.
        /// </summary>
        [JsonConverter(typeof(StringEnumConverter))]
        [JsonProperty(PropertyName = "unitType")]
        public BatchTaskUnitDto.BatchUnitType UnitType { get; set; }

        [JsonProperty(PropertyName = "succeed")]
        public ICollection<BatchTaskInstanceUnit> If { get; set; }

        [JsonProperty(PropertyName = "failed")]
        public ICollection<BatchTaskInstanceUnit> Else { get; set; }
    }
}
