using System.Collections.Generic;
using Newtonsoft.Json;

namespace Selnevel.BRIDEMEX.MC.DTO.MA
{
    /// <summary>
    /// The JSON carried in SubtaskInstanceDTO.Result: errors of the subtask and a JSON detail.
    /// </summary>
    public class SubtaskResultDTO
    {
        [JsonProperty(PropertyName = "errors")]
        public List<ErrorResultDTO> Errors { get; set; } = new List<ErrorResultDTO>();

        [JsonProperty(PropertyName = "detail")]
        public string Detail { get; set; }
    }

    public class ErrorResultDTO
    {
        [JsonProperty(PropertyName = "status")]
        public string Status { get; set; }

        [JsonProperty(PropertyName = "description")]
        public string Description { get; set; }
    }
}
