/*
 * Deletes stored task instances and direct subtask instances that are older than a retention
 * period. The period in days comes from local configuration with 100 as the default, and a failure
 * to read it also falls back to 100 days. A failed deletion is logged and not rethrown.
 */
using System;
using Selnevel.BRIDEMEX.MC.LocalConfig;
using Selnevel.BRIDEMEX.MC.Node.Storage.Cleanup;
using NLog;

namespace Selnevel.BRIDEMEX.MC.TaskControl
{
    public class TaskLogCleaner : IDataCleaner
    {
        private static readonly ILogger s_logger = LogManager.GetCurrentClassLogger();

        //default as 100 days
        private const long s_defaultConservationPeriod = 100;

        public void Clean()
        {
            DateTime conservateBefore;
            try
            {
                using (LocalConfigProvider configProvider = new LocalConfigProvider())
                {
                    // The cutoff is the current UTC time minus the period; with the default, that
                    // is 100 days ago, and instances from before it are removed.
                    conservateBefore =
                        DateTime.UtcNow.AddDays(
                            -1*configProvider.GetConfig("base",
                                "taskconsv$$", s_defaultConservationPeriod));
                }
            }
            catch (Exception ex)
            {
                s_logger.Warn(ex, "failed to get task log conservation period");
                conservateBefore = DateTime.UtcNow.AddDays(-1*s_defaultConservationPeriod);
            }
            try
            {
                using (TaskControlProvider provider = new TaskControlProvider())
                {
                    provider.DeleteOldTaskInstances(conservateBefore);

                    // Both deletions use the same cutoff; task instances are deleted first.
                    provider.DeleteOldDirectSubtaskInstances(conservateBefore);
                }
            }
            catch (Exception ex)
            {
                s_logger.Warn(ex, "failed to delete old task");
            }
        }

    }
}
