/*
 * Collects printer usage figures and writes them as one JSON record. The record holds the number
 * of PrinterStatusMonitor notification rules, plus the status and counter-read intervals from
 * local configuration.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Selnevel.BRIDEMEX.MC.LocalConfig;
using Selnevel.BRIDEMEX.MC.Manager.Notice;
using Selnevel.BRIDEMEX.MC.Manager.Usage;
using Newtonsoft.Json;
using CompilerServices = System.Runtime.CompilerServices;

namespace Selnevel.BRIDEMEX.MC.Plugin.PrinterPlugin.Manager.Usage
{
    public class PrinterUsageLogger : UsageLogger
    {
        /// <summary>
        /// Public usage probe entry point. Delegates to other methods in the class as necessary
        /// </summary>
        public override void Log()
        {
            Printer();
        }

        /// <summary>
        /// Log configuration items related to Printers
        /// 
        /// </summary>
        [CompilerServices.MethodImpl(CompilerServices.MethodImplOptions.NoInlining)]
        private void Printer()
        {
            var printerData = new Dictionary<string, int>();
            // Each provider is disposed before the next one is opened.
            using (var provider = new NotificationRuleProvider())
            {
                printerData["statusMonitor"] = provider
                    .GetNotifications("PrinterStatusMonitor")
                    .Count();
            }
            using (var provider = new LocalConfigProvider())
            {
                // -1 is recorded when an interval setting is absent.
                printerData["statusInterval"] = (int)provider.GetConfig("PrinterStatus", "interval", -1);
                printerData["counterInterval"] = (int)provider.GetConfig("CounterRead", "interval", -1);
            }
            // Serializes to text such as
            // {"statusMonitor":2,"statusInterval":300,"counterInterval":-1}. The category string
            // Pritner is passed exactly as spelled.
            Write("Pritner", JsonConvert.SerializeObject(printerData));
        }
    }
}
