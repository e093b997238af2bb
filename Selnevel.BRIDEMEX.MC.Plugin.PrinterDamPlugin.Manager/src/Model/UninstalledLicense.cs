/*
 * Shapes for uninstalled-license data at three levels of detail. There is a per-application
 * summary with a count, a per-application detail holding a list of device rows, and per-license
 * records. One record is serialized with its content DTO; the other is a plain record carrying the
 * content as a string and a serial number. Enum fields are written as names through
 * StringEnumConverter.
 */
using Selnevel.BRIDEMEX.MC.Commons;
using Selnevel.BRIDEMEX.MC.Commons.CustomJsonConverter;
using Selnevel.BRIDEMEX.MC.Plugin.PrinterDam.DTO.MA;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System;
using System.Collections.Generic;
using System.Net;

namespace Selnevel.BRIDEMEX.MC.Plugin.PrinterDamPlugin.Manager.Model
{
    public class UninstalledLicense
    {
        /// <summary>
        /// The JSON names here are "licenseid" and "deviceid" in lower case, unlike the camelCase
        /// "licenseId" used by UninstalledLicenseDevice.
        /// </summary>
        [JsonProperty(PropertyName = "licenseid")]
        public Guid LicenseId { get; set; }
                
        [JsonProperty(PropertyName = "deviceid")]
        public Guid DeviceId { get; set; }

        [JsonProperty(PropertyName = "receivedDate")]
        public DateTime ReceivedDate { get; set; }

        [JsonProperty(PropertyName = "validatedPeriod")]
        public int? ValidatedPeriod { get; set; }

        /// <summary>
        /// Serialized under "type" as a LicenseType name, while the entity stores it as the integer
        /// LicenseType column.
        /// </summary>
        [JsonProperty(PropertyName = "type")]
        [JsonConverter(typeof(StringEnumConverter))]
        public LicenseType LicenseType { get; set; }

        /// <summary>
        /// License content
        /// </summary>
        [JsonProperty(PropertyName = "license")]
        public UninstalledLicenseDto License { get; set; }
    }

    /// <summary>
    /// Groups device rows under one application's name and type.
    /// </summary>
    public class UninstalledLicenseDetail
    {
        /// <summary>
        /// Application name.
        /// </summary>
        /// <example>
        /// Authentication/DepartmentID Authentication
        /// </example>
        [JsonProperty(PropertyName = "appName")]
        public string ApplicationName { get; set; }

        /// <summary>
        /// Application type.
        /// </summary>
        /// <example>Application</example>
        [JsonProperty(PropertyName = "type")]
        [JsonConverter(typeof(StringEnumConverter))]
        public ApplicationDto.ApplicationType ApplicationType { get; set; }

        /// <summary>
        /// Device information.
        /// </summary>
        [JsonProperty(PropertyName = "devices")]
        public ICollection<UninstalledLicenseDevice> Devices { get; set; } = new List<UninstalledLicenseDevice>();
    }

    /// <summary>
    /// One summary row pairs an application's id, name, version and type with a Count.
    /// ApplicationId is a string here, matching the string column in UninstalledLicenseEntity.
    /// </summary>
    public class UninstalledLicensesSummary
    {
        [JsonProperty(PropertyName = "applicationId")]
        public string ApplicationId { get; set; }

        /// <summary>
        /// Application name.
        /// </summary>
        /// <example>
        /// Authentication/DepartmentID Authentication
        /// </example>
        [JsonProperty(PropertyName = "applicationName")]
        public string ApplicationName { get; set; }

        /// <summary>
        /// Application Version
        /// </summary>
        /// <example>2.10</example>
        [JsonProperty(PropertyName = "applicationVersion")]
        public string ApplicationVersion { get; set; }

        /// <summary>
        /// Application type.
        /// </summary>
        /// <example>Application</example>
        [JsonProperty(PropertyName = "type")]
        [JsonConverter(typeof(StringEnumConverter))]
        public ApplicationDto.ApplicationType Type { get; set; }
        
        [JsonProperty(PropertyName = "count")]
        public int Count { get; set; }
    }

    public class UninstalledLicenseDevice
    {
        /// <summary>
        /// DeviceId and RegionId carry JsonIgnore, so server code can still use them but they never
        /// appear in the "devices" JSON.
        /// </summary>
        [JsonIgnore]
        public Guid DeviceId { get; set; }

        [JsonIgnore]
        public Guid RegionId { get; set; }

        [JsonProperty(PropertyName = "licenseId")]
        public Guid LicenseId { get; set; }

        [JsonProperty(PropertyName = "deviceName")]
        public string DeviceName { get; set; }

        [JsonProperty(PropertyName = "location")]
        public string Location { get; set; }

        [JsonProperty(PropertyName = "ipv4")]
        [JsonConverter(typeof(IPAddressConverter))]
        public IPAddress IPv4Address { get; set; }

        [JsonProperty(PropertyName = "receivedDate")]
        public DateTime ReceivedDate { get; set; }

        [JsonProperty(PropertyName = "validatedPeriod")]
        public int? ValidatedPeriod { get; set; }

        [JsonProperty(PropertyName = "type")]
        [JsonConverter(typeof(StringEnumConverter))]
        public LicenseType LicenseType { get; set; }
    }

    /// <summary>
    /// Has no JSON attributes. It holds LicenseContent as a string next to the device id and serial
    /// number, rather than the UninstalledLicenseDto that UninstalledLicense carries.
    /// </summary>
    public class UninstalledLicenseWithDevice
    {
        public Guid LicenseId { get; set; }

        public string ApplicationName { get; set; }

        public string LicenseContent { get; set; }              

        public DateTime ReceivedDate { get; set; }

        public Guid DeviceId { get; set; }

        /// <summary>
        /// Serial number
        /// </summary>
        public string SerialNumber { get; set; }
    }
}
