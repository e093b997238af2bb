/*
 * Records one device's status over a time span as JSON, with the same property names and
 * converters as DeviceStatus.
 */
using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Selnevel.BRIDEMEX.MC.DTO.MA;

namespace Selnevel.BRIDEMEX.MC.Node.Model
{
    /// <summary>
    /// A status that held from Start to End for one device.
    /// </summary>
    public class DeviceStatusLine
    {
        public DeviceStatusLine()
        {
        }

        [JsonProperty("deviceId")]
        public Guid DeviceId { get; set; }

        /// <summary>
        /// IsoDateTimeConverter writes the date as an ISO 8601 string.
        /// </summary>
        [JsonConverter(typeof(IsoDateTimeConverter))]
        [JsonProperty("start")]
        public DateTime Start { get; set; }

        /// <summary>
        /// Unlike Start, End may be null, and is then written as JSON null.
        /// </summary>
        [JsonConverter(typeof(IsoDateTimeConverter))]
        [JsonProperty("end")]
        public DateTime? End { get; set; }

        /// <summary>
        /// StringEnumConverter writes enum names, not numbers, so renaming an enum member changes
        /// the JSON.
        /// </summary>
        [JsonConverter(typeof(StringEnumConverter))]
        [JsonProperty("severity")]
        public DeviceStatusDTO.SeverityLevel Severity { get; set; }

        [JsonConverter(typeof(StringEnumConverter))]
        [JsonProperty("training")]
        public DeviceStatusDTO.TrainingLevel Training { get; set; }

        /// <summary>
        /// As in DeviceStatus, a line whose status is never set reads as Noresponse.
        /// </summary>
        [JsonConverter(typeof(StringEnumConverter))]
        [JsonProperty("status")]
        public DevStatus Status { get; set; } = DevStatus.Noresponse;

        [JsonProperty("isLast")]
        // True iff this is the last status of the device.
        public bool IsLast { get; set; }
    }
}
