using Selnevel.BRIDEMEX.MC.Node.Model;
using NLog;
using System;
using System.Linq;

namespace Selnevel.BRIDEMEX.MC.Node
{
    /// <summary>
    /// this observer handle total, daily counter
    /// as notified by CounterUpdateObservable.
    ///  - total counter : accumulation of all difference between counters
    ///  - daily counter : accumulation of all difference between 2 counters in the same day.
    /// </summary>
    public class CounterUpdateDailyCounterObserver : System.IObserver<CounterUpdate>
    {
        private static Logger s_logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// method for handle total, daily counter.
        /// </summary>
        /// <param name="value"></param>
        public void OnNext(CounterUpdate value)
        {
            // With no previous reading there is no difference to add, so the first reading creates
            // no daily counter.
            if (value.PrevCounter == null) return;

            // current total & daily value
            var totalToUpdate = value.NewCounter.Counts.Zip(value.PrevCounter.Counts,
                (fst, sec) => (fst == null || sec == null) ? null : fst - sec);

            // if same day then do accumulation
            if (value.PrevCounter.AtLocal.Date == value.NewCounter.AtLocal.Date)
            {
                // read db for DDC existing.
                using (NodeProvider np = new NodeProvider())
                {
                    DeviceDailyCounter dxc = np.GetDeviceDailyCounter(value.NewCounter.DeviceId,
                        new System.DateTime(value.NewCounter.AtLocal.Year, value.NewCounter.AtLocal.Month,
                        value.NewCounter.AtLocal.Day));
                    if (dxc != null)
                    {
                        // A null slot in the stored daily counter turns that slot null for the
                        // rest of the day.
                        totalToUpdate = totalToUpdate.Zip(dxc.Counts, (fst, sec) => (fst == null || sec == null) ? null : fst + sec);
                    }
                }
            }

            // save total and daily counter
            var newDailyCounter = new DeviceDailyCounter()
            {
                DeviceId = value.NewCounter.DeviceId,
                Date = new System.DateTime(value.NewCounter.AtLocal.Year,
                    value.NewCounter.AtLocal.Month, value.NewCounter.AtLocal.Day),
                UtcDate = value.NewCounter.AtUtc,
                Counts = totalToUpdate.ToArray()
            };

            using (NodeProvider np = new NodeProvider())
            {
                np.SetDeviceDailyCounter(newDailyCounter);
            }

            // Throws if Counts is empty; the observable catches and logs it after the save.
            s_logger.Debug("{0}: daily total = {1}", newDailyCounter.DeviceId, newDailyCounter.Counts[0]);
        }


        /// <summary>
        /// unused member
        /// </summary>
        public void OnCompleted()
        {
        }

        /// <summary>
        /// unused member
        /// </summary>
        /// <param name="error"></param>
        public void OnError(Exception error)
        {
        }
    }
}
