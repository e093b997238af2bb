/*
 * Describes an upload license error for MA as a JSON object with type, resourceId and argInfo
 * strings, each starting empty so a fresh instance serializes empty strings, not nulls.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Selnevel.BRIDEMEX.MC.Plugin.PrinterDam.DTO.MA
{
    /// <summary>
    /// As Ma dto for upload license error.
    /// </summary>
    public sealed class UploadErrorDto
    {
        [JsonProperty(PropertyName = "type")]
        public string Type { get; set; } = string.Empty;
        [JsonProperty(PropertyName = "resourceId")]
        public string ResourceId { get; set; } = string.Empty;
        [JsonProperty(PropertyName = "argInfo")]
        public string ArgInfo { get; set; } = string.Empty;
    }
}
