namespace Selnevel.BRIDEMEX.MC.Plugin.PrinterDamPlugin.Manager.Model
{
    using Selnevel.BRIDEMEX.MC.Plugin.PrinterDam.DTO.MA;
    using Newtonsoft.Json;
    using Newtonsoft.Json.Converters;

    /// <summary>
    /// Represents a log message class.
    /// </summary>
    public class LicenseDistributeTasklog
    {
        /// <summary>
        /// Get or set LicenseName.
        /// </summary>
        [JsonProperty(PropertyName = "licenseFileName")]
        public string LicenseFileName { get; set; }

        /// <summary>
        /// Gets or sets category.
        /// </summary>
        [JsonConverter(typeof(StringEnumConverter))]
        [JsonProperty(PropertyName = "category")]
        public LicenseCategory Category { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether IsSuccess.
        /// </summary>
        [JsonProperty(PropertyName = "isSuccess")]
        public bool IsSuccess { get; set; }

        /// <summary>
        /// Gets or sets MessageName.
        /// </summary>
        [JsonProperty(PropertyName = "message")]
        public string Message { get; set; }

        /// <summary>
        /// Gets or sets ErrorCode.
        /// </summary>
        [JsonProperty("errorCode")]
        public string ErrorCode { get; set; } = string.Empty;

        /// <summary>
        /// Gets or sets Remain.
        /// </summary>
        [JsonProperty(PropertyName = "remain")]
        public int? Remain { get; set; }

        /// <summary>
        /// Get or set AppName.
        /// </summary>
        [JsonProperty(PropertyName = "appName")]
        public string AppName { get; set; }

        /// <summary>
        /// Get or set Type.
        /// </summary>
        [JsonConverter(typeof(StringEnumConverter))]
        [JsonProperty(PropertyName = "type")]
        public LicenseType Type { get; set; }
    }
}
