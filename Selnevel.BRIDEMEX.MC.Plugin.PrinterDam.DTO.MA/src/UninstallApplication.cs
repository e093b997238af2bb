using System;
using Newtonsoft.Json;

namespace Selnevel.BRIDEMEX.MC.Plugin.PrinterDam.DTO.MA
{
    /// <summary>
    /// Installed Application.
    /// </summary>
    public class InstalledApplicationDto
    {
        /// <summary>
        /// Identifier.
        /// </summary>
        [JsonProperty("id")]
        public string Id { get; set; }

        /// <summary>
        /// Version.
        /// </summary>
        [JsonProperty("version")]
        public string Version { get; set; }

        /// <summary>
        /// Application type.
        /// </summary>
        [JsonProperty("type")]
        [JsonConverter(typeof(Newtonsoft.Json.Converters.StringEnumConverter))]
        public ApplicationDto.ApplicationType Type { get;  set;}
    }

    /// <summary>
    /// Uninstall application info which contains id and name.
    /// </summary>
    public class UninstallAppInfo
    {
        /// <summary>
        /// Application identifier.
        /// </summary>
        [JsonProperty(PropertyName = "id")]
        public string Id { get; set; }

        /// <summary>
        /// Application name.
        /// </summary>
        [JsonProperty("name")]
        public string Name { get; set; }

        /// <summary>
        /// Version.
        /// </summary>
        [JsonProperty("version")]
        public string Version { get; set; }

        /// <summary>
        /// Application type.
        /// </summary>
        [JsonProperty(PropertyName = "type")]
        [JsonConverter(typeof(Newtonsoft.Json.Converters.StringEnumConverter))]
        public ApplicationDto.ApplicationType Type { get; set; }
    }
}
