using System;

namespace Selnevel.BRIDEMEX.MC.Node.Model
{
    /// <summary>
    /// Data model for  counter summaries 
    /// </summary>
    public class DeviceCounterSummary
    {
        /// <summary>
        /// Sum of counter C00
        /// </summary>
        public long C00 { get; set; }

        /// <summary>
        /// Sum of counter C03
        /// </summary>
        public long C03 { get; set; }

        /// <summary>
        /// Sum of counter C09
        /// </summary>
        public long C09 { get; set; }

        /// <summary>
        /// Add count to this
        /// </summary>
        /// <param name="counter"></param>
        /// <returns></returns>
        public DeviceCounterSummary Add(DeviceCounterSummary counter)
        {
            // Adds in place and returns this object so calls can be chained. The sums are
            // unchecked by default, so a total past long.MaxValue wraps to a negative number
            // without an error. Example: 100 + 250 gives 350 for C00.
            this.C00 += counter.C00;
            this.C03 += counter.C03;
            this.C09 += counter.C09;
            return this;
        }
    }

    /// <summary>
    /// Counter by time frequency 
    /// </summary>
    public class DeviceCounterSummaryByFreqency : DeviceCounterSummary
    {
        /// <summary>
        /// Empty constructor
        /// </summary>
        public DeviceCounterSummaryByFreqency()
        {
        }

        /// <summary>
        /// Init the start date only
        /// </summary>
        /// <param name="start"></param>
        public DeviceCounterSummaryByFreqency(DateTime start)
        {
            // Only the period start is set. The sums start at zero and grow through Add.
            this.StartDate = start;
        }

        /// <summary>
        /// Start Date of the frequency 
        /// </summary>
        public DateTime StartDate { get; set; }

        /// <summary>
        /// Add counter to this
        /// </summary>
        /// <param name="counter"></param>
        /// <returns></returns>
        public DeviceCounterSummaryByFreqency Add(DeviceCounterSummaryByFreqency counter)
        {
            // StartDate stays as it is on this object and the argument's StartDate is ignored. The
            // caller must merge only counts from the same period.
            base.Add(counter);
            return this;
        }
    }

    /// <summary>
    /// Counter by device
    /// </summary>
    public class DeviceCounterSummaryByDevice : DeviceCounterSummary
    {
        /// <summary>
        /// Empty constructor
        /// </summary>
        public DeviceCounterSummaryByDevice()
        {
        }

        /// <summary>
        /// Constructor that also init deivce
        /// </summary>
        /// <param name="device"></param>
        public DeviceCounterSummaryByDevice(DeviceBase device)
        {
            // Holds a reference to the caller's device, not a copy.
            this.Device = device;
        }

        /// <summary>
        /// Device for this counter
        /// </summary>
        public DeviceBase Device { get; set; }
    }

    /// <summary>
    /// Counter by the key column
    /// </summary>
    public class DeviceCounterSummaryById : DeviceCounterSummary
    {
        /// <summary>
        /// Empty constructor
        /// </summary>
        public DeviceCounterSummaryById()
        {
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="id"></param>
        public DeviceCounterSummaryById(Guid id)
        {
            // Sets the grouping key only. The sums start at zero and grow through the inherited
            // Add.
            this.ForeignKey = id;
        }

        /// <summary>
        /// Key that defines this summary
        /// </summary>
        public Guid ForeignKey { get; set; }
    }
}
