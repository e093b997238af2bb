/*
 * Provides a device-and-total base plus helpers that add nullable minute counts and keep null only
 * when every input is null.
 */
using Selnevel.BRIDEMEX.MC.Node.Model;
using Newtonsoft.Json;
using System;
using static System.Linq.Enumerable;

namespace Selnevel.BRIDEMEX.MC.Node.Model
{
    public class SummariesPerDeviceAndFrequencyBase
    {
        public SummariesPerDeviceAndFrequencyBase() { }

        public SummariesPerDeviceAndFrequencyBase(DeviceBase device)
        {
            Device = device;
        }

        [JsonProperty("device")]
        public DeviceBase Device { get; set; }

        [JsonProperty("totalMinutesInPeriod")]
        public int TotalMinutesInPeriod { get; set; }

        /// <summary>
        /// Treats null as zero unless both sides are null. For example, (null, 5) gives 5 and
        /// (null, null) gives null.
        /// </summary>
        public static readonly Func<int?, int?, int?> NullableIntAdder = (int? a, int? b) =>
        {
            if (!(a.HasValue || b.HasValue))
                return null;
            return (a.HasValue ? a.Value : 0) + (b.HasValue ? b.Value : 0);
        };

        public static int? SumReturnNullIfAllNull(params int?[] ints)
        {
            // Seeding with null makes an empty argument list return null. For example, (null, 3,
            // null, 4) goes null, 3, 3, 7 and returns 7.
            return ints.Aggregate(default(int?), (sum, i) => NullableIntAdder(sum, i));
        }
    }
}
