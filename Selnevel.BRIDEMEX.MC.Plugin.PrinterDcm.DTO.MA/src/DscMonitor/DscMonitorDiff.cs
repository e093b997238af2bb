/*
 * Records one difference found by DSC monitoring: a path, its expected and actual values, and a
 * raw-data flag, under the one-letter JSON keys p, x, a and r.
 */
using Newtonsoft.Json;

namespace Selnevel.BRIDEMEX.MC.Plugin.PrinterDcm.DTO.MA.DscMonitor
{
    public class DscMonitorDiff
    {
        [JsonProperty(PropertyName = "p")]
        public string Path { get; set; }

        [JsonProperty(PropertyName = "x")]
        public string Expected { get; set; }
        
        [JsonProperty(PropertyName = "a")]
        public string Actual { get; set; }

        [JsonProperty(PropertyName = "r")]
        public bool IsRawData { get; set; }
    }
}
