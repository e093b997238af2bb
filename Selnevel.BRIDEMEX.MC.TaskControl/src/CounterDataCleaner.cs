/*
 * Deletes device daily counter, daily yield and counter records older than a retention period in
 * days, counted back from the current UTC time. Clean works out the cut-off once and passes the
 * same date to all three purges, each run on its own NodeProvider, in a fixed order.
 */
using System;
using Selnevel.BRIDEMEX.MC.LocalConfig;
using Selnevel.BRIDEMEX.MC.Node;
using Selnevel.BRIDEMEX.MC.Node.Storage.Cleanup;

namespace Selnevel.BRIDEMEX.MC.TaskControl
{
    public class CounterDataCleaner : IDataCleaner
    {
        /// <summary>
        /// Retention in days, passed as the default to GetConfig and used directly if reading the
        /// config throws.
        /// </summary>
        private const long s_defaultConservationPeriod = 2000;
        public void Clean()
        {
            var nDaysBefore = GetCutOffDate();

            // An exception from any purge skips the purges after it and does not reach the caller.
            try
            {
                using (var provider = new NodeProvider())
                {
                    // clean DeviceDailyCounter
                    provider.PurgeDeviceDailyCounter(nDaysBefore);
                }

                using (var provider = new NodeProvider())
                {
                    // clean DeviceDailyYields
                    provider.PurgeDeviceDailyYields(nDaysBefore);
                }

                using (var provider = new NodeProvider())
                {
                    // clean DeviceCounter
                    provider.PurgeDeviceCounter(nDaysBefore);
                }
            }
            catch (Exception) { }
        }

        private static DateTime GetCutOffDate()
        {
            DateTime nDaysBefore;
            // Clean up counter data which is older than ConservationPeriod
            try
            {
                using (var localConfigProvider = new LocalConfigProvider())
                {
                    nDaysBefore = DateTime.UtcNow.AddDays(-localConfigProvider.GetConfig("Counter", "ConservationPeriod",
                        s_defaultConservationPeriod));
                }
            }
            catch (Exception)
            {
                nDaysBefore = DateTime.UtcNow.AddDays(-s_defaultConservationPeriod);
            }
            return nDaysBefore;
        }
    }
}
