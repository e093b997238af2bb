using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Selnevel.BRIDEMEX.MC.Plugin.PrinterDam.DTO.MA
{
    /// <summary>
    /// Uninstall application result dto.
    /// </summary>
    public class UninstallApplicationResultDto
    {
        /// <summary>
        /// Hook method name.
        /// </summary>
        public const string HookerName = "DamApplicationUninstall";

        /// <summary>
        /// Uninstalled applications.
        /// </summary>
        [JsonProperty("applications")]
        public IList<AppWithLicenseInfo> Applications { get; set; } =
            new List<AppWithLicenseInfo>();
    }

    /// <summary>
    /// Result msg for uninstalling app with licenses.
    /// </summary>
    public class UninstallAppWithResultMsg
    {
        /// <summary>
        /// Indicates whether operation is successful.
        /// </summary>
        [JsonProperty("isSucceed")]
        public bool IsSucceed { get; set; }

        /// <summary>
        /// Message.
        /// </summary>
        [JsonProperty("message")]
        public string Message { get; set; }

        /// <summary>
        /// Version.
        /// </summary>
        [JsonProperty("version")]
        public string Version { get; set; } = string.Empty;

        /// <summary>
        /// Name.
        /// </summary>
        [JsonProperty("name")]
        public string Name { get; set; }


        /// <summary>
        /// Get or set type.
        /// </summary>
        [JsonProperty("type")]
        public string Type { get; set; }

        /// <summary>
        /// Error code.
        /// </summary>
        [JsonProperty("errorCode")]
        public string ErrorCode { get; set; } = string.Empty;
    }
}
