/*
 * Carries an ability lookup result as JSON: a support flag and the device platform, which
 * StringEnumConverter writes and reads as the enum member name rather than its number.
 */
using Selnevel.BRIDEMEX.MC.Plugin.PrinterAbm.DTO.MA;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Selnevel.BRIDEMEX.MC.Plugin.PrinterDcm.DTO.MA;

namespace Selnevel.BRIDEMEX.MC.Plugin.PrinterAbm.DTO.MA
{
    public class AbilityAcquireResultDto
    {
        public const string HookerName = "AbmAbilityAcquire";

        [JsonProperty("isSupport")]
        public bool IsSupport { get; set; }

        [JsonProperty("platform")]
        [JsonConverter(typeof(StringEnumConverter))]
        public DevicePlatform DevicePlatform { get; set; }
    }
}
