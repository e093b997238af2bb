/*
 * Supplies configuration values for the printer status monitoring task by name, compared
 * case-insensitively. "interval" comes from the local config entry PrinterStatus/interval and
 * defaults to 10. "pps" comes from the application setting PSMPPS and is returned as written only
 * if it parses as an integer, otherwise "0" is returned. Any other name yields null.
 */
using System;
using System.Configuration;
using Selnevel.BRIDEMEX.MC.LocalConfig;
using Selnevel.BRIDEMEX.MC.TaskControl;

namespace Selnevel.BRIDEMEX.MC.Plugin.PrinterPlugin.Manager.StatusMonitor
{
    public class PrinterStatusTaskConfiger : TaskConfiger
    {
        private const int DefaultInterval = 10;
        private const string KeyPrinterStatusMonitorPPS = "PSMPPS";

        public override string GetConfig(Guid instanceId, string name, params string[] args)
        {
            switch (name.ToLowerInvariant())
            {
                case "interval":
                    using (var localConfigProvider = new LocalConfigProvider())
                    {
                        var interval = localConfigProvider.GetConfig("PrinterStatus", "interval", (long)DefaultInterval);
                        return interval.ToString();
                    }
                case "pps":
                {
                    var strPps = ConfigurationManager.AppSettings[KeyPrinterStatusMonitorPPS];
                    if(!string.IsNullOrWhiteSpace(strPps)&&int.TryParse(strPps, out var iPps))
                    {
                            return strPps;
                    }
                }
                    break;
                default:
                    return null;
            }
            return "0";
        }
    }
}
