/*
 * Holds the supply report settings read from JSON. Options stays an empty dictionary when the JSON
 * has no "options" key, so readers get an empty dictionary instead of null.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Selnevel.BRIDEMEX.MC.Plugin.PrinterPlugin.Manager.Report.Supply
{
    public class SettingsDto
    {
        [JsonProperty(PropertyName = "devices")]
        public Guid Devices { get; set; }

        [JsonProperty(PropertyName = "supply")]
        public string Supply { get; set; }
        [JsonProperty(PropertyName = "options")]
        public IDictionary<string, bool> Options { get; set; } = new Dictionary<string, bool>();
    }
}
