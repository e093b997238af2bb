/*
 * JSON-bound settings for a device drill-down view and for a group-level panel, with each property
 * mapped by Newtonsoft.Json attributes to the camelCase key named in its attribute.
 */
using Selnevel.BRIDEMEX.MC.Node;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System;

namespace Selnevel.BRIDEMEX.MC.Plugin.PrinterPlugin.Manager.Dashboard.PrintWorst10PanelBase
{

    public class DrillDownPrintWorst10PanelSettings
    {
        [JsonProperty(PropertyName = "deviceId")]
        public Guid DeviceId { get; set; }

        [JsonProperty(PropertyName = "frequency")]
        public Frequency Frequency { get; set; }
    }

    public class PrintWorst10PanelSettingsBase<T>
    {
        [JsonProperty(PropertyName = "deviceGroupId")]
        public Guid DeviceGroupId { get; set; }

        [JsonProperty(PropertyName = "frequency")]
        public Frequency Frequency { get; set; }

        /// <summary>
        /// StringEnumConverter makes an enum T serialize and deserialize by its member name rather
        /// than its number.
        /// </summary>
        [JsonConverter(typeof(StringEnumConverter))]
        [JsonProperty(PropertyName = "errorType")]
        public T Type { get; set; }

        [JsonProperty(PropertyName = "localTime")]
        public DateTime LocalTime { get; set; }
    }
}
