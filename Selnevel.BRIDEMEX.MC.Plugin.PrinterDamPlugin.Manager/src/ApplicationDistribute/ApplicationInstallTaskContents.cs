/*
 * JSON-bound settings for an install task: a device-selection flag plus the applications to
 * install, each with its id, version and start flag.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace Selnevel.BRIDEMEX.MC.Plugin.PrinterDamPlugin.Manager.ApplicationDistribute
{
    class ApplicationInstallTaskContents
    {
        /// <summary>
        /// When true, only explicitly selected devices that hold a matching license are targeted,
        /// and an empty selection fails.
        /// </summary>
        [JsonProperty("targetSelection")]
        public bool TargetSelection { get; set; }

        [JsonProperty("applicationSettings")]
        public ICollection<ApplicationSetting> ApplicationSettings { get; set; }
    }

    public class ApplicationSetting
    {
        [JsonProperty("id")]
        public Guid Id { get; set; }

        [JsonProperty("version")]
        public String Version { get; set; }

        [JsonProperty("needStart")]
        public bool NeedStart { get; set; }
    }
}
