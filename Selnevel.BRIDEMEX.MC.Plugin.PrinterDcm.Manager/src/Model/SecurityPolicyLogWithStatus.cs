/*
 * Models for the JSON output of security-policy logs: per-device rows, log summaries and detail
 * items. Device rows copy the device's identity and addresses from the log's loaded Device or from
 * a device passed in, and turn the stored IPv4 value and IPv6 text into IPAddress objects. Neither
 * row type sets its status text in a constructor. ToResourceKey maps a numeric status to a UI
 * resource key. The nested converters turn dashboard failure names into stored audit-log or
 * monitor-log status numbers.
 */
using System;
using System.Net;
using Newtonsoft.Json;
using Selnevel.BRIDEMEX.MC.Plugin.PrinterDcm.Manager.DBModel;
using Selnevel.BRIDEMEX.MC.Node.DBModel;
using Selnevel.BRIDEMEX.MC.Commons;
using Selnevel.BRIDEMEX.MC.Commons.CustomJsonConverter;
using Selnevel.BRIDEMEX.MC.Plugin.PrinterDcm.DTO.MA.DscMonitor;
using Selnevel.BRIDEMEX.MC.Plugin.PrinterDcm.DTO.MA.SecurityPolicy;

namespace Selnevel.BRIDEMEX.MC.Plugin.PrinterDcm.Manager.Model
{

    /// <summary>
    /// Per-device row of a security-policy log for JSON output.
    /// </summary>
    public class DeviceWithSecurityPolicyStatus
    {
        /// <summary>
        /// Leaves every field unset; only derived types can call it.
        /// </summary>
        protected DeviceWithSecurityPolicyStatus()
        { }

        /// <summary>
        /// Reads the device through entity.Device, so LogId stays null. A null entity throws
        /// NullReferenceException.
        /// </summary>
        public DeviceWithSecurityPolicyStatus(SecurityPolicyLogEntity entity)
        {
            // Without a loaded Device only LastUpdate is set and the device fields stay null.
            if (entity.Device != null)
            {
                DeviceId = entity.Device.DeviceId;
                DeviceName = entity.Device.DeviceName;
                SerialNumber = entity.Device.SerialNumber;
                ProductName = entity.Device.ProductName;
                // The stored IPv4 value goes to NetUtils for conversion with no blank check,
                // unlike IPv6 below.
                IPv4Address = NetUtils.LongToIPv4Address(entity.Device.IPv4Address);
                // Blank IPv6 gives null; a non-blank invalid value throws FormatException from
                // IPAddress.Parse.
                IPv6Address = string.IsNullOrWhiteSpace(entity.Device.IPv6Address) ? null : IPAddress.Parse(entity.Device.IPv6Address);
            }
            // Runs whether or not a device was loaded.
            LastUpdate = entity.LoggedUntil;
        }

        /// <summary>
        /// Takes the device separately, and unlike the one-argument overload it also sets LogId.
        /// </summary>
        public DeviceWithSecurityPolicyStatus(SecurityPolicyLogEntity entity, DeviceBaseEntity device)
        {
            // A null device leaves the device fields null, but LogId and LastUpdate are still set;
            // entity itself must not be null.
            if (device != null)
            {
                DeviceId = device.DeviceId;
                DeviceName = device.DeviceName;
                SerialNumber = device.SerialNumber;
                ProductName = device.ProductName;
                IPv4Address = NetUtils.LongToIPv4Address(device.IPv4Address);
                // Follows the same IPv6 rule as the one-argument overload.
                IPv6Address = string.IsNullOrWhiteSpace(device.IPv6Address) ? null : IPAddress.Parse(device.IPv6Address);
            }
            LogId = entity.LogId;
            LastUpdate = entity.LoggedUntil;
        }

        /// <summary>
        /// Nullable, so rows from the one-argument constructor serialize it as null.
        /// </summary>
        [JsonProperty(PropertyName = "logId")]
        public Guid? LogId { get; internal set; }

        [JsonProperty(PropertyName = "deviceId")]
        public Guid? DeviceId { get; internal set; }

        [JsonProperty(PropertyName = "deviceName")]
        public string DeviceName { get; internal set; }

        [JsonProperty(PropertyName = "serialNumber")]
        public string SerialNumber { get; internal set; }

        [JsonProperty(PropertyName = "productName")]
        public string ProductName { get; internal set; }

        /// <summary>
        /// Written through IPAddressConverter; null when no device was loaded.
        /// </summary>
        [JsonConverter(typeof(IPAddressConverter))]
        [JsonProperty(PropertyName = "ipv4Address")]
        public IPAddress IPv4Address { get; internal set; }

        /// <summary>
        /// Null when there is no device or the stored IPv6 text is blank.
        /// </summary>
        [JsonConverter(typeof(IPAddressConverter))]
        [JsonProperty(PropertyName = "ipv6Address")]
        public IPAddress IPv6Address { get; internal set; }

        [JsonProperty(PropertyName = "lastUpdate")]
        public DateTime LastUpdate { get; internal set; }

        /// <summary>
        /// Neither constructor sets this; callers fill it, for example with the key from
        /// ToResourceKey.
        /// </summary>
        [JsonProperty(PropertyName = "status")]
        public string SecurityPolicyStatus { get; set; }

        /// <summary>
        /// Maps a numeric status to a UI resource key; null and 0 both mean no difference, and any
        /// unlisted value gives an empty string.
        /// </summary>
        public static string ToResourceKey(int? status)
        {
            if (!status.HasValue)
            {
                return "dcm-sp.component.status.nodifference";
            }
            // Status 4 gives "dcm-sp.component.status.differedandrebooterror"; status 8 matches no
            // case and reaches the empty return.
            switch (status)
            {
                case 1:
                    return "dcm-sp.component.status.differed";
                case 4:
                    return "dcm-sp.component.status.differedandrebooterror";
                case 2:
                    return "dcm-sp.component.status.differedandrevised";
                case 3:
                    return "dcm-sp.component.status.differedandreviseerror";
                case 6:
                    return "dcm-sp.component.status.forbidden";
                case 0:
                    return "dcm-sp.component.status.nodifference";
                case 7:
                    return "dcm-sp.component.status.noresponse";
                case 5:
                    return "dcm-sp.component.status.versionmismatch";
            }

            // Any value outside 0 to 7, such as -1, ends here.
            return "";
        }

        /// <summary>
        /// The failures the dashboard panels list; their Status filters take these names, turned into the stored
        /// log statuses they stand for by the converters below (as the logs' Status FilterConverter).
        /// </summary>
        public static class DeviceSecurityPolicyStatus
        {
            /// <summary>
            /// The member names, read through nameof, are the filter strings the converters accept,
            /// so renaming a member changes which input text is recognised.
            /// </summary>
            public enum Enum
            {
                NoTransmissionRecord,
                TransmissionError,
                ConnectionFailed,
                NotSupport
            }

            /// <summary>A status name as its SecurityPolicyAuditLogStatus number; other values unchanged.</summary>
            public static string ToAuditLogStatus(string value)
            {
                // Matching is exact and case-sensitive: "transmissionerror" is not recognised and
                // passes through unchanged.
                switch (value)
                {
                    case nameof(Enum.NoTransmissionRecord):
                        // "NoTransmissionRecord" becomes the integer value of NoLogs, written as
                        // decimal text.
                        return ((int)SecurityPolicyAuditLogStatus.NoLogs).ToString();
                    case nameof(Enum.TransmissionError):
                        return ((int)SecurityPolicyAuditLogStatus.Fail).ToString();
                    case nameof(Enum.ConnectionFailed):
                        return ((int)SecurityPolicyAuditLogStatus.NoResponse).ToString();
                    case nameof(Enum.NotSupport):
                        return ((int)SecurityPolicyAuditLogStatus.VersionMismatch).ToString();
                }
                // A filter already given as a stored number passes through as it is.
                return value;
            }

            /// <summary>A status name as its DscMonitorLogStatus number (a monitor log is a record of a transmission:
            /// NoTransmissionRecord matches none); other values unchanged.</summary>
            public static string ToDscMonitorLogStatus(string value)
            {
                switch (value)
                {
                    case nameof(Enum.NoTransmissionRecord):
                        // This case is a literal, not a DscMonitorLogStatus value.
                        return "-1";
                    case nameof(Enum.TransmissionError):
                        return ((int)DscMonitorLogStatus.SoapException).ToString();
                    case nameof(Enum.ConnectionFailed):
                        return ((int)DscMonitorLogStatus.NoResponse).ToString();
                    case nameof(Enum.NotSupport):
                        return ((int)DscMonitorLogStatus.NotFound).ToString();
                }
                return value;
            }
        }
    }

    /// <summary>
    /// Summary row for one log; as with device rows, SecurityPolicyStatus is left for the caller.
    /// </summary>
    public class SecurityPolicyLogWithStatus
    {
        protected SecurityPolicyLogWithStatus()
        { }

        /// <summary>
        /// Copies four fields from the entity; SecurityPolicyStatus stays null.
        /// </summary>
        public SecurityPolicyLogWithStatus(SecurityPolicyLogEntity entity)
        {
            LogId = entity.LogId;
            LoggedFrom = entity.LoggedFrom;
            LoggedUntil = entity.LoggedUntil;
            ChangedCount = entity.ChangedCount;
        }

        [JsonProperty(PropertyName = "logId")]
        public Guid LogId { get; internal set; }

        [JsonProperty(PropertyName = "loggedFrom")]
        public DateTime LoggedFrom { get; internal set; }

        [JsonProperty(PropertyName = "loggedUntil")]
        public DateTime LoggedUntil { get; internal set; }

        /// <summary>
        /// A long, so counts beyond the int range serialize as they are.
        /// </summary>
        [JsonProperty(PropertyName = "changedCount")]
        public long ChangedCount { get; internal set; }

        [JsonProperty(PropertyName = "status")]
        public string SecurityPolicyStatus { get; set; }

    }

    /// <summary>
    /// One compared item. Desired and Actual have internal setters, so only code in this assembly
    /// can fill them, while ItemTitle is public.
    /// </summary>
    public class SecurityPolicyLogDetails
    {
        protected SecurityPolicyLogDetails()
        { }

        /// <summary>
        /// The entity is ignored, so every field stays unset here.
        /// </summary>
        public SecurityPolicyLogDetails(SecurityPolicyLogEntity entity)
        { }

        [JsonProperty(PropertyName = "itemTitle")]
        public string ItemTitle { get; set; }

        [JsonProperty(PropertyName = "desired")]
        public string Desired { get; internal set; }

        [JsonProperty(PropertyName = "actual")]
        public string Actual { get; internal set; }

    }

}
