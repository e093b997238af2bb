using System;
using Newtonsoft.Json;

namespace Selnevel.BRIDEMEX.MC.Plugin.PrinterDam.DTO.MA
{
    /// <summary>
    /// Represents result of UpdateLicense.
    /// </summary>
    public class UpdateLicenseResultDto
    {
        /// <summary>
        /// The name of hook for update licenses.
        /// </summary>
        public const string HookerName = "PrinterLicenseUpdater";

        /// <summary>
        /// LicenseFileId.
        /// </summary>
        [JsonProperty("fileId")]
        public Guid LicenseFileId { get; set; } = Guid.Empty;

        /// <summary>
        /// Application identifier.
        /// </summary>
        [JsonProperty("appId")]
        public string ApplicationId { get; set; } = string.Empty;

        /// <summary>
        /// Application name.
        /// </summary>
        [JsonProperty(PropertyName = "appName")]
        public string ApplicationName { get; set; }

        /// <summary>
        /// Indicates whether updating the license is succeeded.
        /// </summary>
        [JsonProperty("isSuccess")]
        public bool IsSuccess { get; set; }

        /// <summary>
        /// Message.
        /// </summary>
        [JsonProperty("message")]
        public string Message { get; set; }

        /// <summary>
        /// Error code.
        /// </summary>
        [JsonProperty("errorCode")]
        public string ErrorCode { get; set; }
    }
}
