/*
 * Meter-capture settings bound from JSON by Newtonsoft: mail destination, subject, file format,
 * the two address-exclusion flags and the counter ids.
 */
using Newtonsoft.Json;
using System;

namespace Selnevel.BRIDEMEX.MC.Plugin.PrinterPlugin.Manager.MeterCapture
{
    public class MeterCaptureSettings
    {
        [JsonProperty(PropertyName = "destination")]
        public string MailDestination { get; set; }
        [JsonProperty(PropertyName = "subject")]
        public string Subject { get; set; }
        [JsonProperty(PropertyName = "fileFormat")]
        public string FileFormat { get; set; }
        [JsonProperty(PropertyName = "excludeIpAddr")]
        public bool ExcludeIpAddr { get; set; }
        [JsonProperty(PropertyName = "excludeMacAddr")]
        public bool ExcludeMacAddr { get; set; }
        /// <summary>
        /// When "counters" is absent from the JSON the initializer stays, so the list is empty
        /// rather than null.
        /// </summary>
        [JsonProperty(PropertyName = "counters")]
        public int[] Counters { get; set; } = Array.Empty<int>();
    }
}
