using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Selnevel.BRIDEMEX.MC.Plugin.PrinterDam.DTO.MA
{
    /// <summary>
    /// Application.
    /// </summary>
    public class ApplicationDto
    {
        /// <summary>
        /// Application identifier.
        /// </summary>
        [JsonProperty("appId")]
        public Guid ApplicationId { get; set; }

        /// <summary>
        /// Version.
        /// </summary>
        [JsonProperty("version")]
        public string Version { get; set; }

        /// <summary>
        /// Application type.
        /// </summary>
        [JsonProperty("type")]
        [JsonConverter(typeof(StringEnumConverter))]
        public ApplicationType Type { get; set; }

        /// <summary>
        /// Logical path of app file.
        /// </summary>
        [JsonProperty("pathOfApp")]
        public string LogicalPathOfApp { get; set; }

        /// <summary>
        /// Logical path of license.
        /// </summary>
        [JsonProperty("pathOfLicense")]
        public string LogicalPathOfLicense { get; set; }

        /// <summary>
        /// Indicates whether need to start the application after importing license.
        /// </summary>
        [JsonProperty("needStart")]
        public bool NeedStart { get; set; } = true;

        /// <summary>
        /// Enumeration of application type.
        /// </summary>
        public enum ApplicationType
        {
            /// <summary>
            /// Application.
            /// </summary>
            Application,

            /// <summary>
            /// Login application.
            /// </summary>
            LoginApplication
        }
    }
}
