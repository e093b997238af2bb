using System;
using Selnevel.BRIDEMEX.MC.Commons.CustomJsonConverter;
using Newtonsoft.Json;
using NLog;

namespace Selnevel.BRIDEMEX.MC.Node.Model
{
    /// <summary>
    ///     Class DeviceYield represents a cartridge.
    /// </summary>
    public class DeviceYield
    {
        /// <summary>
        ///     Initializes a new instance of the <see cref="DeviceYield" /> class.
        /// </summary>
        /// <param name="deviceId">The device identifier.</param>
        /// <param name="type">The type.</param>
        /// <param name="name">The name.</param>
        /// <param name="index">The index.</param>
        /// <param name="isConsumed">if set to <c>true</c> [is consumed].</param>
        public DeviceYield(Guid deviceId, string type, string name, string index, bool isConsumed)
        {
            // Fixes the identity of the cartridge; these setters are internal so outside callers
            // cannot change it later.
            DeviceId = deviceId;
            Type = type;
            Name = name;
            Index = index;
            IsConsumed = isConsumed;
        }

        /// <summary>
        ///     Initializes a new instance of the <see cref="DeviceYield" /> class.
        /// </summary>
        public DeviceYield()
        {
        }

        /// <summary>
        /// Samples counts the first reading, which has no interval, so N is the number of usable
        /// intervals. Example: 4 readings give N = 3.
        /// </summary>
        [JsonProperty(PropertyName = "n")]
        public long N => Samples - 1;

        /// <summary>
        ///     Mean
        /// </summary>
        /// <returns>System.Double.</returns>
        /// <exception cref="System.InvalidOperationException">not enough samples.</exception>
        public double Mean()
        {
            // No measured level change yet, so the division would be undefined.
            if (LevelTotal == 0)
            {
                throw new InvalidOperationException("not enough samples.");
            }
            // Average count per unit of level. Example: CountTotal 5000 over LevelTotal 250 gives
            // 20.
            return (double) CountTotal/LevelTotal;
        }

        /// <summary>
        ///     Variance
        /// </summary>
        /// <returns>System.Double.</returns>
        /// <exception cref="System.InvalidOperationException">not enough samples.</exception>
        public double Variance()
        {
            // A variance needs at least one interval beyond the first reading.
            if (N < 1)
            {
                throw new InvalidOperationException("not enough samples.");
            }
            return M2/(LevelTotal - 1);
        }

        /// <summary>
        ///     This method has to be called to add new samples to reflect the current
        ///     cartridge values.
        /// </summary>
        /// <param name="level">The level.</param>
        /// <param name="count">The count.</param>
        /// <param name="permille">The permille.</param>
        public void AddSample(long level, long count, int permille)
        {
            // The first reading only sets the baseline; no interval exists yet to add to the
            // totals.
            if (Samples == 0)
            {
                Samples++;
                UpdateCurrents(level, count, permille);
                return;
            }
            // An unchanged level gives no interval to measure, and updating Count here would
            // shrink the next dcount.
            if (level == Level)
            {
                return;
            }
            // A level change against the expected direction (a rise while consumed, a drop while
            // collected) resets the baseline without adding to the totals.
            if (IsConsumed != level < Level)
            {
                UpdateCurrents(level, count, permille);
                return; // level (gradient) changed in either consumed as collected, (or vice verse)
            }
            // Measures the level change in the expected direction so dlevel is always positive
            // here. Example: consumed, Level 800, level 750 gives 50.
            var dlevel = IsConsumed ? Level - level : level - Level;
            var dcount = count - Count;
            // Samples grows only for intervals that are added to the totals.
            Samples++;
            M2 = CalculateM2((double) dcount/dlevel, dlevel);
            LevelTotal += dlevel;
            CountTotal += dcount;

            // save values as current
            UpdateCurrents(level, count, permille);
        }

        /// <summary>
        /// Saves the latest reading as the baseline for the next interval and stamps the time in
        /// UTC.
        /// </summary>
        private void UpdateCurrents(long level, long count, int permille)
        {
            Level = level;
            Count = count;
            At = DateTime.UtcNow;
            PerMille = permille;
        }

        private double CalculateM2(double x, long weight)
        {
            return 0;
        }

        /// <summary>
        ///     Gets or sets the device identifier.
        /// </summary>
        /// <value>The device identifier.</value>
        [JsonProperty(PropertyName = "deviceId")]
        public Guid DeviceId { get; internal set; }

        /// <summary>
        ///     Gets or sets the type.
        /// </summary>
        /// <value>The type.</value>
        [JsonProperty(PropertyName = "type")]
        public string Type { get; internal set; }

        /// <summary>
        ///     Gets or sets the name.
        /// </summary>
        /// <value>The name.</value>
        [JsonProperty(PropertyName = "name")]
        public string Name { get; set; }

        /// <summary>
        ///     Gets or sets the index.
        /// </summary>
        /// <value>The index.</value>
        [JsonProperty(PropertyName = "index")]
        public string Index { get; internal set; }

        /// <summary>
        ///     Gets or sets a value indicating whether this instance is consumed.
        /// </summary>
        /// <value><c>true</c> if this instance is consumed; otherwise, <c>false</c>.</value>
        [JsonProperty(PropertyName = "isConsumed")]
        public bool IsConsumed { get; internal set; }

        /// <summary>
        ///     Gets or sets at.
        /// </summary>
        /// <value>
        ///     At
        /// </value>
        [JsonProperty(PropertyName = "at")]
        public DateTime At { get; internal set; }

        /// <summary>
        ///     Gets or sets the level.
        /// </summary>
        /// <value>The level.</value>
        [JsonProperty(PropertyName = "level")]
        public long Level { get; internal set; }

        /// <summary>
        ///     Gets or sets the permille.
        /// </summary>
        /// <value>The permille.</value>
        [JsonProperty(PropertyName = "permille")]
        public int PerMille { get; internal set; }

        /// <summary>
        ///     Gets or sets the level total.
        /// </summary>
        /// <value>The level total.</value>
        [JsonProperty(PropertyName = "levelTotal")]
        public long LevelTotal { get; internal set; }

        /// <summary>
        ///     Gets or sets the count.
        /// </summary>
        /// <value>The count.</value>
        [JsonProperty(PropertyName = "count")]
        public long Count { get; internal set; }

        /// <summary>
        ///     Gets or sets the count total.
        /// </summary>
        /// <value>The count total.</value>
        [JsonProperty(PropertyName = "countTotal")]
        public long CountTotal { get; internal set; }

        /// <summary>
        ///     Gets or sets the samples.
        /// </summary>
        /// <value>The samples.</value>
        internal long Samples { get; set; }

        /// <summary>
        ///     Gets or sets the M2.
        /// </summary>
        /// <value>The M2.</value>
        [JsonProperty(PropertyName = "m2")]
        public double M2 { get; internal set; }

        /// <summary>
        ///     Gets or sets the maximum.
        /// </summary>
        /// <value>The maximum.</value>
        [JsonProperty(PropertyName = "max")]
        public long Max { get; set; }

        /// <summary>
        ///     Gets or sets the last modified.
        /// </summary>
        /// <value>The last modified.</value>
        [JsonProperty(PropertyName = "lastModified")]
        public DateTime LastModified { get; set; }

        /// <summary>
        ///     Gets or sets the runout.
        /// </summary>
        /// <value>The runout.</value>
        [JsonProperty(PropertyName = "runout")]
        public DateTime Runout { get; set; } = new DateTime(9999, 11, 11);
    }
}
