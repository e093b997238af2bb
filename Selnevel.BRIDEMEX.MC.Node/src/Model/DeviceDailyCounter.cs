/*
 * Holds one device's counter values for a single day, with a local date, a UTC date and forty
 * nullable counts, as a JSON-serializable record. The local Date setter drops the time of day, so
 * any value passed to a constructor or the deserializer is stored as midnight of that date.
 */
using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System.Text.RegularExpressions;

namespace Selnevel.BRIDEMEX.MC.Node.Model
{
    public class DeviceDailyCounter
    {
        private DateTime _date;

        /// <summary>
        /// Counts for C00, C01, .. C39
        /// </summary>
        [JsonProperty("counts")]
        public long?[] Counts { get; internal set; } = new long?[40];
        /// <summary>
        /// Accepts names C00 through C39 and captures the two digits, which index the 40-slot
        /// Counts array; for example, "C07" captures "07", which is slot 7.
        /// </summary>
        internal static readonly Regex RegexCounter = new Regex(@"^C([0-3][0-9])$", RegexOptions.Compiled);

        /// <summary>
        /// For deserialize
        /// </summary>
        public DeviceDailyCounter() { }

        public DeviceDailyCounter(Guid id, DateTime date, DateTime utcDate, long?[] counts)
        {
            DeviceId = id;
            Date = date;
            UtcDate = utcDate;
            // The caller's array replaces the default 40-slot array, so Counts has whatever length
            // the caller passed.
            Counts = counts;
        }

        public DeviceDailyCounter(Guid id, DateTime date, DateTime utcDate)
        {
            DeviceId = id;
            Date = date;
            UtcDate = utcDate;
        }

        [JsonProperty("deviceId")]
        public Guid DeviceId { get; internal set; }

        [JsonConverter(typeof(IsoDateTimeConverter))]
        [JsonProperty("date")]
        public DateTime Date
        {
            get { return _date; }
            internal set { _date = value.Date; }
        }

        [JsonConverter(typeof(IsoDateTimeConverter))]
        [JsonProperty("utcDate")]
        public DateTime UtcDate { get; internal set; }
    }
}
