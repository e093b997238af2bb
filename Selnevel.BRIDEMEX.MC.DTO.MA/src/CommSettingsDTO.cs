using Newtonsoft.Json;

namespace Selnevel.BRIDEMEX.MC.DTO.MA
{
    /// <summary>
    /// Device communication settings: Timeout in seconds and the number of Retries.
    /// </summary>
    public class CommSettingsDTO
    {
        [JsonProperty(PropertyName = "timeout")]
        public int Timeout { get; set; }

        [JsonProperty(PropertyName = "retries")]
        public int Retries { get; set; }
    }
}
