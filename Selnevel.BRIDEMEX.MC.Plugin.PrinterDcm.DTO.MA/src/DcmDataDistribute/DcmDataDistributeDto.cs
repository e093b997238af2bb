/*
 * Describes one data-distribution request in JSON: the target device platform, a numeric command
 * category, a logical path and a password.
 */
using Newtonsoft.Json;

namespace Selnevel.BRIDEMEX.MC.Plugin.PrinterDcm.DTO.MA.DcmDataDistribute
{
    public class DcmDataDistributeDto
    {
        public const string OWNERCLASS = "DcmDataDistribute";

        [JsonProperty(PropertyName = "deviceplatform")]
        public DevicePlatform Platform { get; set; }

        [JsonProperty(PropertyName = "commandcategory")]
        public long CommandCategory { get; set; }

        [JsonProperty(PropertyName = "logicalPath")]
        public string LogicalPath { get; set; } = string.Empty;

        [JsonProperty(PropertyName = "password")]
        public string Password { get; set; } = string.Empty;
    }
}
