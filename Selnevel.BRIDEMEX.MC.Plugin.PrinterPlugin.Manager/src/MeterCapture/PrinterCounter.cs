/*
 * Wraps a DeviceCounter with two derived arrays for the meter capture export. It copies the
 * identity fields of the given counter. It then rearranges its Counts into a fixed 25-slot
 * service-mode layout. Finally it reads the device's stored extra counters to produce one value
 * per requested extra key.
 */
using System.Collections.Generic;
using System.Linq;
using Selnevel.BRIDEMEX.MC.Node;
using Selnevel.BRIDEMEX.MC.Node.Model;
using Newtonsoft.Json;

namespace Selnevel.BRIDEMEX.MC.Plugin.PrinterPlugin.Manager.MeterCapture
{
    /// <summary>
    /// To expand ext counter.
    /// </summary>
    public class PrinterCounter : DeviceCounter
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="PrinterCounter"/> class.
        /// </summary>
        /// <param name="c">The <see cref="DeviceCounter"/>.</param>
        /// <param name="extras">The extra counter list, which defined by preference.</param>
        public PrinterCounter(DeviceCounter c, IEnumerable<int> extras)
            : base(c.DeviceId, c.AtUtc, c.AtLocal, c.Counts)
        {
            // The base constructor takes only id, times and counts, so the descriptive fields are
            // copied here one by one.
            DeviceName = c.DeviceName;
            ProductName = c.ProductName;
            SerialNumber = c.SerialNumber;
            Manufacturer = c.Manufacturer;
            IPv4Address = c.IPv4Address;
            IPv6Address = c.IPv6Address;
            PhysicalAddress = c.PhysicalAddress;
            Location = c.Location;

            // Runs after the base constructor has set Counts, which this method reads.
            ServiceModeCounts = CounterTableToServiceModeCounts();

            IDictionary<int, int> mapOfExtras = new Dictionary<int, int>();
            // The stored extras are a JSON map from counter key to value; a null or empty string
            // leaves the map empty.
            using (var provider = new NodeProvider())
            {
                var extracounterJson = provider.GetDeviceCounterExtra(c.DeviceId);
                if (!string.IsNullOrEmpty(extracounterJson))
                {
                    mapOfExtras = JsonConvert.DeserializeObject<IDictionary<int, int>>(extracounterJson);
                }
            }

            // One entry per requested key, in the order given, with null where the device has no
            // value. For example, keys [5, 7] and stored {5: 12} give [12, null].
            ExtraCounters = extras.Select(key =>
            {
                return mapOfExtras.TryGetValue(key, out var val)
                    ? (long?)val
                    : null;
            }).ToArray();
        }

        /// <summary>
        /// Gets or sets the service mode counts.
        /// </summary>
        /// <value>
        /// The service mode counts.
        /// </value>
        public long?[] ServiceModeCounts { get; set; }

        /// <summary>
        /// Gets or sets the extra counters.
        /// </summary>
        /// <value>
        /// The extra counters.
        /// </value>
        public long?[] ExtraCounters { get; set; }

        public long TEST_DATA
        {
            get { return 1234L; }
        }

        /// <summary>
        /// Counters the table to service mode counts.
        /// </summary>
        internal long?[] CounterTableToServiceModeCounts()
        {
            // Each of the 25 slots copies one entry of Counts by a fixed index table. The one
            // exception is slot 1, which holds Counts[0] + Counts[2]: 100 and 40 give 140. The
            // highest index read is 39, so Counts must have at least 40 entries.
            var serviceModeCounts = new long?[25];

            serviceModeCounts[0] = Counts[0];
            serviceModeCounts[1] = Counts[0] + Counts[2];
            serviceModeCounts[2] = Counts[2];
            serviceModeCounts[3] = Counts[1];
            serviceModeCounts[4] = Counts[3];
            serviceModeCounts[5] = Counts[5];
            serviceModeCounts[6] = Counts[4];
            serviceModeCounts[7] = Counts[9];
            serviceModeCounts[8] = Counts[8];
            serviceModeCounts[9] = Counts[7];
            serviceModeCounts[10] = Counts[19];
            serviceModeCounts[11] = Counts[21];
            serviceModeCounts[12] = Counts[27];
            serviceModeCounts[13] = Counts[26];
            serviceModeCounts[14] = Counts[25];
            serviceModeCounts[15] = Counts[10];
            serviceModeCounts[16] = Counts[18];
            serviceModeCounts[17] = Counts[17];
            serviceModeCounts[18] = Counts[16];
            serviceModeCounts[19] = Counts[39];
            serviceModeCounts[20] = Counts[28];
            serviceModeCounts[21] = Counts[36];
            serviceModeCounts[22] = Counts[35];
            serviceModeCounts[23] = Counts[33];
            serviceModeCounts[24] = Counts[32];

            return serviceModeCounts;
        }
    }
}
