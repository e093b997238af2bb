/*
 * Migrates stored printer plugin data across plugin versions and purges old daily yield records.
 * The updater offers a chain of version steps under the package name plugin-printer. Two steps do
 * real work: one deletes every stored device yield, and one rewrites WasteToner conditions in
 * printer status notification rules. The other steps only advance the version. PrinterDataCleaner
 * works on its own and removes daily yields older than a fixed age.
 */
using System;
using System.Linq;

using NLog;
using Selnevel.BRIDEMEX.MC.Commons.Packages;
using Selnevel.BRIDEMEX.MC.Manager.Notice.Model;
using Selnevel.BRIDEMEX.MC.ManagerCore;
using Selnevel.BRIDEMEX.MC.Manager.Notice;
using Selnevel.BRIDEMEX.MC.Plugin.PrinterPlugin.Manager.StatusMonitor;
using Selnevel.BRIDEMEX.MC.LocalConfig;
using Selnevel.BRIDEMEX.MC.DTO.MA;
using Selnevel.BRIDEMEX.MC.Node;
using Selnevel.BRIDEMEX.MC.Node.Storage.Cleanup;

namespace Selnevel.BRIDEMEX.MC.Plugin.PrinterPlugin.Manager
{
    public class ManagerPrinterPkgUpdater : IPkgUpdater
    {
        private static NLog.Logger s_logger = NLog.LogManager.GetCurrentClassLogger();

        private const string CachePublicFilesEnabled = "CachePublicFilesEnabled";
        private const string MaxRxLength = "httpMaxRxLength";
        private const long MaxRxLength_2GB_MINUS_ONE = 2004318071L;

        /// <summary>
        /// Each step's target version is the next step's source, so the steps form one unbroken
        /// chain from 4.0.0 to 4.1.4. A new step must start at 4.1.4 to keep the chain contiguous.
        /// </summary>
        private static UpdateDef[] s_updates = new UpdateDef[]
        {
            // Printer Plugin 4.0.0
            new UpdateDef("4.0.0", "4.0.1", delegate() {}),

            // Printer Plugin 4.1.0
            new UpdateDef("4.0.1", "4.1.0", From_4_0_1_To_4_1_0),

            // Printer Plugin 4.1.1
            new UpdateDef("4.1.0", "4.1.1", delegate() { }),

            // Printer Plugin 4.1.2
            new UpdateDef("4.1.1", "4.1.2", From_4_1_1_To_4_1_2),

			// Printer Plugin 4.1.3
			new UpdateDef("4.1.2", "4.1.3", delegate() { }),

			// Printer Plugin 4.1.4
			new UpdateDef("4.1.3", "4.1.4", delegate() { })
        };

        public String PkgName { get { return "plugin-printer"; } }
        public UpdateDef[] Updates { get { return s_updates; } }
        /// <summary>
        /// Returns a new empty delegate on each read, so the package does nothing at
        /// initialization.
        /// </summary>
        public Action Init { get { return delegate () {  /* Nothing */  }; } }

        private static void From_4_0_1_To_4_1_0()
        {
            s_logger.Info("enter");
            RemoveDeviceYields();
        }

        private static void From_4_1_1_To_4_1_2()
        {
            s_logger.Info("enter");
            ModifyWasteTonerNotificationRule();
        }

        private static void RemoveDeviceYields()
        {
            using (NodeProvider node = new NodeProvider())
            {
                // Deletes yields one at a time through a single provider, which is disposed after
                // the last delete.
                foreach (var deviceYield in node.GetDeviceYields())
                {
                    node.DeleteDeviceYield(deviceYield);
                }
            }
        }

        public static void ModifyWasteTonerNotificationRule()
        {
            using (var provider = new NotificationRuleProvider())
            {
                // Only rules of the PrinterStatusMonitor type are read, and records that
                // CreateFrom turns into null are dropped.
                var rules = provider.GetNotifications("PrinterStatusMonitor").
                    Select(x => PrinterUiNotificationRule.CreateFrom(x)).
                    Where(x => x != null).ToList();

                foreach (var rule in rules)
                {
                    var ruleUpdate = false;

                    if (rule.UiConditions != null && rule.UiConditions.Any())
                    {
                        // Condition groups with no conditions are skipped.
                        foreach (var uiCondition in rule.UiConditions.Where(u => u.Conditions.Any()))
                        {
                            foreach (var condition in uiCondition.Conditions)
                            {
                                if (condition.Name == "WasteToner")
                                {
                                    condition.Operation = "LessThanOrEqual";
                                    // Replaces the threshold with its complement to 100, so a
                                    // value of 20 becomes 80 under LessThanOrEqual. Only the first
                                    // value is kept. An empty Values or a non-numeric first value
                                    // throws and stops the step.
                                    var value = Int32.Parse(condition.Values.ElementAt(0));
                                    condition.Values = new[] { (100 - value).ToString() };
                                    ruleUpdate = true;
                                }
                            }
                        }
                    }

                    // Rules without a WasteToner condition are not written back.
                    if (ruleUpdate)
                    {
                        provider.SetNotification(rule.ToNotificationRule());
                    }
                }
            }
        }
    }

    public class PrinterDataCleaner : IDataCleaner
    {
        private const int DaysPurgeDeviceDailyYields = 91;

        public void Clean()
        {
            CleanDailyYields();
        }

        private void CleanDailyYields()
        {
            using (NodeProvider node = new NodeProvider())
            {
                // The cutoff is the current UTC time minus 91 days, so a run at noon UTC gives a
                // cutoff at noon UTC 91 days earlier.
                node.PurgeDeviceDailyYields(DateTime.UtcNow.AddDays(-DaysPurgeDeviceDailyYields));
            }
        }
    }
}
