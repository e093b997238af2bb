/*
 * Answers task configuration queries for the counter reader. The interval is read from the local
 * config store, with a fallback value. The strategies dictionary is loaded from a fixed folder
 * name and returned as JSON.
 */
using Selnevel.BRIDEMEX.MC.LocalConfig;
using Selnevel.BRIDEMEX.MC.ManagerCore.Resource;
using Selnevel.BRIDEMEX.MC.TaskControl;
using Newtonsoft.Json;
using System;

namespace Selnevel.BRIDEMEX.MC.Plugin.PrinterPlugin.Manager.CounterReader
{
    public class PrinterCounterReaderTaskConfiger : TaskConfiger
    {
        private const string s_strategiesFolderName = "Printer.CounterReader";

        private const int DefaultInterval = 4; // A reasonable default value if no interval is present in the local config store

        /// <inheritdoc/>
        public override string GetConfig(Guid instanceId, string name, params string[] args)
        {
            // Names are matched case-insensitively, so "Interval" and "INTERVAL" both reach the
            // first case; any other name returns null.
            switch (name.ToLowerInvariant())
            {
                case "interval":
                    long defaultInterval;
                    using (LocalConfigProvider provider = new LocalConfigProvider())
                    {
                        // This is the same owner and key that CounterReaderSetConfigHooker reacts
                        // to, so both classes read and watch one setting.
                        defaultInterval = provider.GetConfig("CounterRead", "interval", DefaultInterval);
                    }
                    return defaultInterval.ToString();

                case "strategiesdictionary":
                    return JsonConvert.SerializeObject(Strategies.GetStrategies(s_strategiesFolderName));
                default:
                    return null;
            }
        }
    }
}
