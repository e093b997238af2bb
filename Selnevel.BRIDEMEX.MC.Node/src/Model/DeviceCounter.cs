using Newtonsoft.Json;
using System;
using System.Text.RegularExpressions;

namespace Selnevel.BRIDEMEX.MC.Node.Model
{
    /// <summary>
    /// device counter report model
    /// </summary>
    public class DeviceCounter : DeviceBase
    {
        /// <summary>
        /// counter values from 0 to 39
        /// </summary>
        [JsonProperty(PropertyName ="counts")]
        public Nullable<long>[] Counts { get; internal set; } = new Nullable<long>[40];

        /// <summary>
        /// date and time in UTC
        /// </summary>
        [JsonConverter(typeof(Newtonsoft.Json.Converters.IsoDateTimeConverter))]
        [JsonProperty(PropertyName = "atUtc")]
        public DateTime AtUtc { get; internal set; }

        /// <summary>
        /// date and time of the device
        /// </summary>
        [JsonConverter(typeof(Newtonsoft.Json.Converters.IsoDateTimeConverter))]
        [JsonProperty(PropertyName = "atLocal")]
        public DateTime AtLocal { get; internal set; }

        /// <summary>
        /// regex to match counter field name
        /// </summary>
        internal static readonly Regex RegexCounter = new Regex(
            @"^C([0-3][0-9])$",
            RegexOptions.Compiled);

        /// <summary>
        /// constructor 
        /// </summary>
        public DeviceCounter()
        {
        }

        /// <summary>
        /// constructor
        /// </summary>
        public DeviceCounter(
            Guid id,
            DateTime utc,
            DateTime local,
            Nullable<long>[] counts)
        {
            // The caller's array is kept as it is, not copied or checked for length. Code that
            // reads Counts by counter index assumes 40 slots.
            DeviceId = id;
            AtUtc = utc;
            AtLocal = local;
            Counts = counts;
        }

        /// <summary>
        /// constructor
        /// </summary>
        public DeviceCounter(
            Guid id,
            DateTime utc,
            DateTime local)
        {
            // Counts keeps its default of 40 null slots, one for each counter from C00 to C39. A
            // null slot means the counter was not reported.
            DeviceId = id;
            AtUtc = utc;
            AtLocal = local;
        }
    }
}
