using System;
using Newtonsoft.Json;

namespace Selnevel.BRIDEMEX.MC.DTO.MA
{
    /// <summary>
    /// A device status reading posted by the Agent; the Manager's mixer named in Mixer reads
    /// StatusJson.
    /// </summary>
    public class DeviceStatusDTO
    {
        public const string HookerName = "Status";

        [JsonProperty(PropertyName = "mixer")]
        public string Mixer { get; set; }

        [JsonProperty(PropertyName = "receivedDate")]
        public DateTime ReceivedDate { get; set; }

        [JsonProperty(PropertyName = "statusJson")]
        public string StatusJson { get; set; }

        /// <summary>
        /// Ordered from least to most severe.
        /// </summary>
        public enum SeverityLevel
        {
            None = 0,
            Normal = 1,
            Warning = 2,
            Error = 3,
            Critical = 4,
        }

        /// <summary>
        /// Ordered by who must act, Unknown last.
        /// </summary>
        public enum TrainingLevel
        {
            None = 0,
            Inactive = 1,
            Untrained = 2,
            Untrainable = 3,
            Trained = 4,
            FieldService = 5,
            Management = 6,
            Unknown = 7,
        }

        public enum ErrorLevel
        {
            None = 0,
            Warning = 1,
            Error = 2,
            Critical = 3,
            Unknown = 4,
        }
    }
}
