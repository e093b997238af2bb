/*
 * Plain settings object for a dashboard panel, with no behavior; Newtonsoft.Json attributes tie
 * each property to the camelCase key given in the attribute rather than to the C# property name.
 */
using Selnevel.BRIDEMEX.MC.Node;
using Newtonsoft.Json;
using System;

namespace Selnevel.BRIDEMEX.MC.Plugin.PrinterPlugin.Manager.Dashboard
{
    public class PrintCounterTop10PanelSettings
    {
        [JsonProperty(PropertyName = "deviceGroupId")]
        public Guid DeviceGroupId { get; set; }

        [JsonProperty(PropertyName = "printCounterType")]
        public PrintCounterType PrintCounterType { get; set; }

        [JsonProperty(PropertyName = "frequency")]
        public Frequency Frequency { get; set; }

        [JsonProperty(PropertyName = "localTime")]
        public DateTime LocalTime { get; set; }
    }
}
