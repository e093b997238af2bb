/*
 * Holds the application report settings read from JSON. ReportType chooses the table, and Options
 * stays an empty dictionary when the JSON has no "options" key.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Selnevel.BRIDEMEX.MC.Plugin.PrinterPlugin.Manager.Report.Application
{
    public class SettingsDto
    {
        [JsonProperty(PropertyName = "devices")]
        public Guid Devices { get; set; }

        [JsonProperty(PropertyName = "reportType")]
        public string ReportType { get; set; }

        [JsonProperty(PropertyName = "options")]
        public IDictionary<string, bool> Options { get; set; } = new Dictionary<string, bool>();
    }
}
