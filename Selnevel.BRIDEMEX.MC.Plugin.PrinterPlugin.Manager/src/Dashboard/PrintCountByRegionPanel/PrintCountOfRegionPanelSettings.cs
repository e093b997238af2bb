/*
 * Holds the settings of a print-count-by-region panel: a region id, a print counter type and a
 * frequency, read from and written to JSON under camel-case names.
 */
using Selnevel.BRIDEMEX.MC.Node;
using Newtonsoft.Json;
using System;

namespace Selnevel.BRIDEMEX.MC.Plugin.PrinterPlugin.Manager.Dashboard.PrintCountByRegionPanel
{
    public class PrintCountOfRegionPanelSettings
    {
        public PrintCountOfRegionPanelSettings()
        {
        }

        [JsonProperty(PropertyName = "regionId")]
        public Guid RegionId { get; set; }

        [JsonProperty(PropertyName = "printCounterType")]
        public PrintCounterType PrintCounterType { get; set; }

        [JsonProperty(PropertyName = "frequency")]
        public Frequency Frequency { get; set; }
    }
}
