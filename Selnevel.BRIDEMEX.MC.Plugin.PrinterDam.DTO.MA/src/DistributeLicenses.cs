using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Selnevel.BRIDEMEX.MC.Plugin.PrinterDam.DTO.MA
{
    /// <summary>
    /// License.
    /// </summary>
    public class LicenseDto
    {
        /// <summary>
        /// File identifier.
        /// </summary>
        [JsonProperty("fileId")]
        public Guid FileId { get; set; }

        /// <summary>
        /// Target application identifier.
        /// </summary>
        [JsonProperty("applicationId")]
        public Guid ApplicationId { get; set; }

        /// <summary>
        /// Logical path.
        /// </summary>
        [JsonProperty("logicalPath")]
        public string LogicalPath { get; set; }

        /// <summary>
        /// Product type.
        /// </summary>
        [JsonProperty("category")]
        [JsonConverter(typeof(StringEnumConverter))]
        public LicenseCategory Category { get; set; }

        /// <summary>
        /// Main or option functions.
        /// </summary>
        [JsonProperty(PropertyName = "functions")]
        public ICollection<string> Functions { get; set; }
    }

    /// <summary>
    /// Distribute licenses dto.
    /// </summary>
    public class DistributeLicensesDto
    {
        /// <summary>
        /// Gets or sets a value indicating whether device can speak IPv4 or not.
        /// MC would determine the LD authentication method.
        /// If speak IPv4, MC would use AccessId, otherwise, MC would use RetoolToken.
        /// </summary>
        [JsonProperty("canSpeakIpv4")]
        public bool CanSpeakIpv4 { get; set; }

        /// <summary>
        /// <see cref="LicenseDto"/>。
        /// </summary>
        [JsonProperty("licenses")]
        public ICollection<LicenseDto> Licenses { get; set; }
    }

    /// <summary>
    /// Represent an uninstalled license.
    /// </summary>
    public class UninstalledLicenseDto
    {
        /// <summary>
        /// Get or set license content.
        /// </summary>
        [JsonProperty(PropertyName = "license")]
        public string LicenseContent { get; set; }

        /// <summary>
        /// Indicate the app to which the license belongs.
        /// </summary>
        [JsonProperty(PropertyName = "applicationid")]
        public string ApplicationId { get; set; }

        /// <summary>
        /// Get or set name.
        /// </summary>
        [JsonProperty(PropertyName = "name")]
        public string Name { get; set; }

        /// <summary>
        /// Get or set version.
        /// </summary>
        [JsonProperty(PropertyName = "version")]
        public string Version { get; set; }

        /// <summary>
        /// Get or set type.
        /// </summary>
        [JsonProperty("type")]
        [JsonConverter(typeof(Newtonsoft.Json.Converters.StringEnumConverter))]
        public ApplicationDto.ApplicationType Type { get; set; }
    }

    /// <summary>
    /// Represents a uninstalled application.
    /// </summary>
    public class UninstalledApplication
    {
        /// <summary>
        /// Application Id.
        /// </summary>
        [JsonProperty(PropertyName = "applicationid")]
        public string ApplicationId { get; set; }

        /// <summary>
        /// Name.
        /// </summary>
        [JsonProperty(PropertyName = "name")]
        public string Name { get; set; }

        /// <summary>
        /// Gets or sets version.
        /// </summary>
        [JsonProperty(PropertyName = "version")]
        public string Version { get; set; }

        /// <summary>
        /// Get or set type.
        /// </summary>
        [JsonProperty("type")]
        [JsonConverter(typeof(Newtonsoft.Json.Converters.StringEnumConverter))]
        public ApplicationDto.ApplicationType Type { get; set; }
    }

    /// <summary>
    /// License category.
    /// </summary>
    public enum LicenseCategory
    {
        /// <summary>
        /// Application product.
        /// </summary>
        ApplicationProduct = 0,

        /// <summary>
        /// Option product.
        /// </summary>
        OptionProduct = 1,

        /// <summary>
        /// Option package.
        /// </summary>
        OptionPackage = 2
    }

    /// <summary>
    /// Install application result dto.
    /// </summary>
    public class InstallApplicationResultDto
    {
        /// <summary>
        /// Hook Name.
        /// </summary>
        public const string HookerName = "DamApplicationDistribute";

        /// <summary>
        /// Installed application's infos.
        /// </summary>
        [JsonProperty("applications")]
        public IList<AppWithLicenseInfo> InstalledApplications { get; } =
            new List<AppWithLicenseInfo>();
    }

    /// <summary>
    /// Application info with license info.
    /// A application could have more than one license.
    /// </summary>
    public class AppWithLicenseInfo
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
        /// Application identifier.
        /// </summary>
        [JsonProperty("applicationId")]
        public Guid ApplicationId { get; set; } = Guid.Empty;

        /// <summary>
        /// Version.
        /// </summary>
        [JsonProperty("version")]
        public string Version { get; set; } = string.Empty;

        /// <summary>
        /// License content.
        /// </summary>
        [JsonProperty("licenseContent")]
        public string LicenseContent { get; set; } = string.Empty;

        /// <summary>
        /// Error code.
        /// </summary>
        [JsonProperty("errorCode")]
        public string ErrorCode { get; set; } = string.Empty;
    }
}
