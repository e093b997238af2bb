/*
 * Defines three shapes of a DSC monitor log entry: a digest with device, file, status and diff
 * count, a full log that adds the list of diffs, and a digest that embeds the device record. All
 * three share the digest's JSON names, so a client reads the same fields from each.
 */
using Selnevel.BRIDEMEX.MC.Plugin.PrinterDcm.DTO.MA.DscMonitor;
using Selnevel.BRIDEMEX.MC.Node.Model;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace Selnevel.BRIDEMEX.MC.Plugin.PrinterDcm.Manager.Model
{
    public class DscMonitorLogDigest
    {
        [JsonProperty(PropertyName = "deviceId")]
        public Guid DeviceId { get; set; }

        [JsonProperty(PropertyName = "deviceSpecId")]
        public string DeviceSpecId { get; set; }

        [JsonProperty(PropertyName = "loggedAt")]
        public DateTime LoggedAt { get; set; }

        /// <summary>
        /// StringEnumConverter writes Status as its member name instead of its number.
        /// </summary>
        [JsonProperty(PropertyName = "status"), JsonConverter(typeof(StringEnumConverter))]
        public DscMonitorLogStatus Status { get; set; }

        [JsonProperty(PropertyName = "dcmId")]
        public Guid DcmId { get; set; }

        [JsonProperty(PropertyName = "filename")]
        public string Filename { get; set; }

        [JsonProperty(PropertyName = "numOfDiffs")]
        public int NumOfDiffs { get; set; }

        [JsonProperty(PropertyName = "lastModified")]
        public DateTime LastModified { get; set; }

        /// <summary>
        /// Each new instance gets a fresh id, and deserialization overwrites it when the JSON
        /// contains logId.
        /// </summary>
        [JsonProperty(PropertyName = "logId")]
        public Guid LogId { get; set; } = Guid.NewGuid();
    }

    public class DscMonitorLog : DscMonitorLogDigest
    {
        [JsonProperty(PropertyName = "diffs")]
        public IEnumerable<DscMonitorDiff> Diffs { get; set; }
    }

    public class DscMonitorLogDigestWithDevice : DscMonitorLogDigest
    {
        [JsonProperty(PropertyName = "device")]
        public DeviceBase Device { get; set; }
    }
}
