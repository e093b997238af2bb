using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Selnevel.BRIDEMEX.MC.DTO.MA
{
    /// <summary>
    /// One node of a batch task instance: the child task instance, then the units to run when it
    /// succeeds (If) or fails (Else).
    /// </summary>
    public class BatchTaskUnitDto
    {
        [JsonProperty(PropertyName = "taskId")]
        public Guid TaskId { get; set; }

        [JsonConverter(typeof(StringEnumConverter))]
        [JsonProperty(PropertyName = "unitType")]
        public BatchUnitType UnitType { get; set; }

        [JsonProperty(PropertyName = "succeed")]
        public ICollection<BatchTaskUnitDto> If { get; set; } = new List<BatchTaskUnitDto>();

        [JsonProperty(PropertyName = "failed")]
        public ICollection<BatchTaskUnitDto> Else { get; set; } = new List<BatchTaskUnitDto>();

        public enum BatchUnitType
        {
            NotSpecified,
            Task,
            Exit,
            ExitWithError,
            GotoLabel,
            Purpose,
        }
    }
}
