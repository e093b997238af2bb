/*
 * Holds the firmware report settings read from JSON. A blank Product means no product filter is
 * applied. Options stays an empty dictionary when the JSON has no "options" key.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Selnevel.BRIDEMEX.MC.Plugin.PrinterPlugin.Manager.Report.Firmware
{
    public class SettingsDto
    {
        [JsonProperty(PropertyName = "devices")]
        public Guid Devices { get; set; }

        [JsonProperty(PropertyName = "product")]
        public string Product { get; set; }

        [JsonProperty(PropertyName = "options")]
        public IDictionary<string, bool> Options { get; set; } = new Dictionary<string, bool>();
    }
}
