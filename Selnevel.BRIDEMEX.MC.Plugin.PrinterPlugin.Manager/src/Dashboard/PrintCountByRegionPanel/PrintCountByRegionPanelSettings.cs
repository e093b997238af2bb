/*
 * Dashboard panel settings, read from and written to JSON under camel-case names. IsHalf is true
 * unless the JSON sets it, and missing enum fields keep their default values.
 */
using Selnevel.BRIDEMEX.MC.Node;
using Newtonsoft.Json;
using System;

namespace Selnevel.BRIDEMEX.MC.Plugin.PrinterPlugin.Manager.Dashboard.PrintCountByRegionPanel
{
    public class PrintCountByRegionPanelSettings
    {
        [JsonProperty(PropertyName = "isHalf")]
        public bool IsHalf { get; set; } = true;

        [JsonProperty(PropertyName = "printCounterType")]
        public PrintCounterType PrintCounterType { get; set; }

        [JsonProperty(PropertyName = "frequency")]
        public Frequency Frequency { get; set; }

        [JsonProperty(PropertyName = "localTime")]
        public DateTime LocalTime { get; set; }
    }
}
