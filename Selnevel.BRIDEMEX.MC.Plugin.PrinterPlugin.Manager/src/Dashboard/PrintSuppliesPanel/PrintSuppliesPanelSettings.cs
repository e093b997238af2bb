/*
 * Holds the settings of a supplies panel, which pick a device group by id, and a JSON-serialized
 * record that pairs a device's yield runout with its location text and a flag for whether a map is
 * available.
 */
using Selnevel.BRIDEMEX.MC.Node.Model;
using Newtonsoft.Json;
using System;

namespace Selnevel.BRIDEMEX.MC.Plugin.PrinterPlugin.Manager.Dashboard.PrintSuppliesPanel
{
    public class PrintSuppliesPanelSettings
    {
        public PrintSuppliesPanelSettings()
        {

        }
        [JsonProperty(PropertyName = "deviceGroupId")]
        public Guid DeviceGroupId { get; set; }
    }


    public class DeviceYieldRunoutWithLocation
    {
        [JsonProperty(PropertyName = "runout")]
        public DeviceYieldRunout Runout { get; set; }

        [JsonProperty(PropertyName = "location")]
        public string Location { get; set; }

        [JsonProperty(PropertyName = "hasMap")]
        public bool HasMap { get; set; }
        /// <summary>
        /// Stores each argument as given, with no null checks on the runout or location.
        /// </summary>
        public DeviceYieldRunoutWithLocation(DeviceYieldRunout yield, string location, bool hasMap)
        {
            Runout = yield;
            Location = location;
            HasMap = hasMap;
        }
    }
}
