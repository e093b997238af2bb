using System;
using System.Configuration;
using Selnevel.BRIDEMEX.MC.ManagerCore.Resource;
using Selnevel.BRIDEMEX.MC.TaskControl;
using Newtonsoft.Json;

namespace Selnevel.BRIDEMEX.MC.Plugin.PrinterPlugin.Manager.Discovery
{
    /// <summary>
    /// The printer discovery task configer.
    /// </summary>
    public class PrinterDiscoveryTaskConfiger : TaskConfiger
    {
        #region Constants

        /// <summary>
        /// The strategies directory.
        /// </summary>
        private const string s_strategiesDirectory = "Printer.PrivateMibSetting";

        /// <summary>
        /// The concurrency parameter keys.
        /// </summary>
        private const string KeyPrinterDiscoveryPPS = "PDPPS";
        #endregion

        /// <summary>
        /// The get config.
        /// </summary>
        /// <param name="instanceId">
        /// The instance id.
        /// </param>
        /// <param name="name">
        /// The name.
        /// </param>
        /// <param name="args">
        /// The args.
        /// </param>
        /// <returns>
        /// The System.String.
        /// </returns>
        public override string GetConfig(Guid instanceId, string name, params string[] args)
        {
            // Names are matched without regard to case; any unknown name returns null.
            switch (name.ToLowerInvariant())
            {
                case "privatemibsettings":
                    return JsonConvert.SerializeObject(Strategies.GetStrategies(s_strategiesDirectory));

                case "pps":
                    // The PDPPS app setting is passed through only when it parses as an integer;
                    // if it is missing or not numeric, the value "0" is returned.
                    var str = ConfigurationManager.AppSettings[KeyPrinterDiscoveryPPS];
                    if (!string.IsNullOrWhiteSpace(str) && int.TryParse(str, out var num))
                    {
                        return str;
                    }

                    break;

                default:
                    return null;
            }

            return "0";
        }
    }
}
