/*
 * Holds a print counter dashboard panel's settings as a plain property bag that Newtonsoft.Json
 * maps to and from camelCase keys.
 */
using Newtonsoft.Json;
using System;

namespace Selnevel.BRIDEMEX.MC.Plugin.PrinterPlugin.Manager.Dashboard.PrinterCounterPanel
{
    public class PrintCounterPanelSettings
    {
        /// <summary>
        /// Empty constructor leaves Guids empty, IsHalf false and Offset zero until set or
        /// deserialized.
        /// </summary>
        public PrintCounterPanelSettings()
        {
        }

        #region property
        /// <summary>
        /// The JsonProperty names fix the JSON keys, so renaming a C# property keeps saved settings
        /// readable but changing a name does not.
        /// </summary>
        [JsonProperty(PropertyName = "deviceGroupId")]
        public Guid DeviceGroupId { get; set; }

        [JsonProperty(PropertyName = "deviceId")]
        public Guid DeviceId { get; set; }

        [JsonProperty(PropertyName = "printCounterType")]
        public PrintCounterType PrintCounterType { get; set; }

        [JsonProperty(PropertyName = "frequency")]
        public Selnevel.BRIDEMEX.MC.Node.Frequency Frequency { get; set; }

        [JsonProperty(PropertyName = "displayType")]
        public PrintCounterDisplayType DisplayType { get; set; }
        
        [JsonProperty(PropertyName = "isHalf")]
        public bool IsHalf { get; set; }
        
        [JsonProperty(PropertyName = "offset")]
        public int Offset { get; set; }
        #endregion
    }
}
