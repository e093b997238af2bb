/*
 * Answers named configuration requests for firmware-update tasks. It builds service URLs and a
 * scheme string from app settings and the local "FirmwareUpdate" config, and forwards subtask
 * quota calls to a SubtaskUpperLimit. GetConfig resolves the site address first, then picks a case
 * by the lower-cased name. GetSchema supplies the flags that the "lcds" and "schema" cases read.
 */
using System;
using System.Configuration;
using System.Linq;
using Selnevel.BRIDEMEX.MC.CdsService.Provider;
using Selnevel.BRIDEMEX.MC.Commons;
using Selnevel.BRIDEMEX.MC.LocalConfig;
using Selnevel.BRIDEMEX.MC.TaskControl;
using Newtonsoft.Json;

namespace Selnevel.BRIDEMEX.MC.Plugin.PrinterDfu.Manager.FirmwareUpdate
{
    public class FirmwareUpdateTaskConfiger : TaskConfiger
    {
        public const string ConfigWcfHttpsPort = "WcfHttpsPort";
        public const string ConfigWcfHttpPort = "WcfHttpPort";

        /// <summary>
        /// Holds the quota state shared by fetch, release and clear across calls on this instance,
        /// keyed by task instance id.
        /// </summary>
        private readonly SubtaskUpperLimit subtaskUpperLimit = new SubtaskUpperLimit();

        /// <summary>
        /// The same amount of 5 is passed to both Fetch and Release.
        /// </summary>
        private readonly int coefficient = 5;

        public override string GetConfig(Guid instanceId, string name, params string[] args)
        {
            string siteAddress = Commons.ConfigUtils.AppSettings.SiteAddress;
            // A null or loopback site address is replaced with the address from
            // NetUtils.GetMyAddress before any URL is built.
            if (siteAddress == null || siteAddress == "localhost" || siteAddress == "127.0.0.1")
            {
                siteAddress = NetUtils.GetMyAddress().ToString();
            }

            switch (name.ToLowerInvariant())
            {
                case "lcds":
                {
                    bool[] schema = GetSchema();
                    string port = ConfigurationManager.AppSettings[schema[0] ? ConfigWcfHttpsPort : ConfigWcfHttpPort];
                    return $"{(schema[0] ? "https" : "http")}://{siteAddress}:{port}/ws/";
                }

                case "schema":
                {
                    bool[] schema = GetSchema();
                    // Rebuilds the three-part form with missing parts filled in: a stored
                    // "https:1" returns "https:1:0", and an empty setting returns "http:0:0".
                    return $"{(schema[0] ? "https" : "http")}:{(schema[1] ? "1" : "0")}:{(schema[2] ? "1" : "0")}";
                }

                case "lcdswsurls":
                {
                    string httpPort = ConfigurationManager.AppSettings[ConfigWcfHttpPort];
                    string httpsPort = ConfigurationManager.AppSettings[ConfigWcfHttpsPort];
                    string[] urls =
                    {
                        $"http://{siteAddress}:{httpPort}/ws",
                        $"https://{siteAddress}:{httpsPort}/ws"
                    };
                    // Both URLs are returned as a JSON array whatever the scheme setting is.
                    return JsonConvert.SerializeObject(urls);
                }

                case "lcdsurl":
                {
                    using (LocalConfigProvider localConfigProvider = new LocalConfigProvider())
                    {
                        string httpsPort = ConfigurationManager.AppSettings[ConfigWcfHttpsPort];
                        return $"https://{siteAddress}:{httpsPort}";
                    }
                }

                case "fetch":
                    return JsonConvert.SerializeObject(subtaskUpperLimit.Fetch(instanceId, coefficient));

                case "release":
                    subtaskUpperLimit.Release(instanceId, coefficient);
                    return string.Empty;

                case "clear":
                    subtaskUpperLimit.Clear(instanceId);
                    return string.Empty;

                case "status":
                    using (CdsServiceProvider cdsServiceProvider = new CdsServiceProvider())
                    {
                        // The first argument must be a numeric delivery id; with no arguments,
                        // FirstOrDefault gives null and long.Parse throws.
                        long id = long.Parse(args.FirstOrDefault());
                        return JsonConvert.SerializeObject(cdsServiceProvider.GetFirmDeliveryBase(id));
                    }

                default:
                    // Unrecognized names return null, not an empty string.
                    return null;
            }
        }

        /// <summary>
        /// Splits the stored value on ':' into three flags: part one equals "https", and parts two
        /// and three equal "1". Comparisons are exact and case-sensitive, and missing parts are
        /// false.
        /// </summary>
        public bool[] GetSchema()
        {
            using (LocalConfigProvider localConfigProvider = new LocalConfigProvider())
            {
                string value = localConfigProvider.GetConfig("FirmwareUpdate", "lcds-schema");
                if (string.IsNullOrWhiteSpace(value)) return new bool[3];

                string[] config = value.Split(':');
                return new[]
                {
                    config.Length != 0 && config[0] == "https",
                    config.Length > 1 && config[1] == "1",
                    config.Length > 2 && config[2] == "1"
                };
            }
        }
    }
}
