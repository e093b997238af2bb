/*
 * Holds DSC settings bound to fixed JSON keys: a model data version, a region string, product
 * names, missing SSDB names and a resource database flag. The arrays stay null when the JSON omits
 * them.
 */
using Newtonsoft.Json;

namespace Selnevel.BRIDEMEX.MC.Plugin.PrinterDcm.DTO.MA
{
    public class DcmDscSettingsDto
    {
        [JsonProperty("modelDataVersion")]
        public string ModelDataVersion { get; set; }

        [JsonProperty("supportRegion")]
        public string SupportRegion { get; set; }

        [JsonProperty("productNames")]
        public string[] ProductNames { get; set; }

        [JsonProperty("missingSsdbs")]
        public string[] MissingSsdbs { get; set; }
        
        [JsonProperty("resourcedb")]
        public bool ResourceDb { get; set; }
    }
}
