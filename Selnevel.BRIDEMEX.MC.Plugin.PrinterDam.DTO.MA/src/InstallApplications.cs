using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Selnevel.BRIDEMEX.MC.Plugin.PrinterDam.DTO.MA
{
    /// <summary>
    /// Install applications dto.
    /// </summary>
    public class InstallApplicationsDto
    {
        /// <summary>
        /// Gets or sets a value indicating whether canSpeakIpv4.
        /// </summary>
        [JsonProperty("canSpeakIpv4")]
        public bool CanSpeakIpv4 { get; set; }

        /// <summary>
        /// Applications.
        /// </summary>
        [JsonProperty("applications")]
        public ICollection<ApplicationDto> Applications { get; set; }
    }

    /// <summary>
    /// Install application with resultMsg.
    /// All attributes should be non null.
    /// </summary>
    public class InstallAppWithResultMsg
    {
        /// <summary>
        /// Gets or sets name.
        /// </summary>
        [JsonProperty("name")]
        public string Name { get; set; }

        /// <summary>
        /// Gets or sets type.
        /// </summary>
        [JsonProperty("type")]
        public string Type { get; set; }

        /// <summary>
        /// Gets or sets vendor.
        /// </summary>
        [JsonProperty("vendor")]
        public string Vendor { get; set; }

        /// <summary>
        /// Gets or sets version.
        /// </summary>
        [JsonProperty("version")]
        public string Version { get; set; }

        /// <summary>
        /// Gets or sets file name.
        /// </summary>
        [JsonProperty("fileName")]
        public string FileName { get; set; }

        /// <summary>
        /// Gets or sets message.
        /// </summary>
        [JsonProperty("message")]
        public string Message { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether result.
        /// </summary>
        [JsonProperty("isSucceed")]
        public bool Result { get; set; }

        /// <summary>
        /// Gets or sets error code.
        /// </summary>
        [JsonProperty("errorCode")]
        public string ErrorCode { get; set; } = string.Empty;
    }
}
