/*
 * Implements IDataCleaner by purging Dcm monitor logs and SecurityPolicy logs older than a
 * configured number of days. Clean reads LogConservationPeriod from the dcm section of local
 * config, turns it into a UTC cutoff, then asks PrinterDcmProvider to purge both log kinds.
 * Failures in either phase are logged as warnings and never escape.
 */
namespace Selnevel.BRIDEMEX.MC.Plugin.PrinterDcm.Manager
{
    using System;
    using Selnevel.BRIDEMEX.MC.LocalConfig;
    using Selnevel.BRIDEMEX.MC.Node.Storage.Cleanup;
    using NLog;

    /// <summary>
    /// Dcm monitor log data cleaner.
    /// Clean monitor logs in the purge period.
    /// </summary>
    public class DcmMonitorLogDataCleaner : IDataCleaner
    {
        /// <summary>
        /// Because the default is 0 days, Clean purges nothing unless the setting is present and
        /// positive.
        /// </summary>
        private const long s_defaultConservationPeriod = 0;

        private static Logger s_logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Clean monitor logs older than the conservation period.
        /// </summary>
        public void Clean()
        {
            DateTime purgePeriod;
            try
            {
                using (LocalConfigProvider providerConfig = new LocalConfigProvider())
                {
                    var conservationPeriod = providerConfig.GetConfig("dcm", "LogConservationPeriod", s_defaultConservationPeriod);
                    // Zero or negative disables cleanup. For example, a value of 30 gives a cutoff
                    // 30 days before the current UTC time.
                    if (conservationPeriod <= 0)
                    {
                        return;
                    }

                    purgePeriod = DateTime.UtcNow.AddDays(-conservationPeriod);
                }
            }
            catch (Exception ex)
            {
                s_logger.Warn(ex, "failed to get dcm log conservation period");
                return;
            }

            try
            {
                using (var provider = new PrinterDcmProvider())
                {
                    // Both purges share one try block, so if the first throws, the second is
                    // skipped for this run.
                    provider.PurgeDscMonitorLogs(purgePeriod);
                    provider.PurgeSecurityPolicyLog(purgePeriod);
                }
            }
            catch (Exception ex)
            {
                s_logger.Warn(ex, "failed to delete old dcm log.");
            }
        }
    }
}
