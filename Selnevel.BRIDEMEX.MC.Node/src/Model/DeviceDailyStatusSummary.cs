/*
 * Records, for one device and one day, how many minutes it spent at each error level and in each
 * device status, as JSON-serializable dictionaries. Both dictionaries start empty, so a new
 * summary reports no minutes until entries are added.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Selnevel.BRIDEMEX.MC.DTO.MA;

namespace Selnevel.BRIDEMEX.MC.Node.Model
{
    public class DeviceDailyStatusSummary
    {
        public DeviceDailyStatusSummary() { }

        public DeviceDailyStatusSummary(Guid deviceId, DateTime date)
        {
            DeviceId = deviceId;
            Date = date;
        }

        [JsonProperty("deviceId")]
        public Guid DeviceId { get; set; }

        [JsonConverter(typeof(IsoDateTimeConverter))]
        [JsonProperty("date")]
        public DateTime Date { get; set; }

        [JsonProperty("isLast")]
        // True iff this is the last entry for the device.
        public bool IsLast { get; set; }

        [JsonProperty("minutesPerErrorLevel")]
        public IDictionary<DeviceStatusDTO.ErrorLevel, int> MinutesPerErrorLevel { get; set; } = 
            new Dictionary<DeviceStatusDTO.ErrorLevel, int>();

        [JsonProperty("minutesPerStatus")]
        public IDictionary<DevStatus, int> MinutesPerStatus { get; set; } = 
            new Dictionary<DevStatus, int>();
    }
}
