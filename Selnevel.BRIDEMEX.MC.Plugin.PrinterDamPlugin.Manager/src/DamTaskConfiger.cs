/*
 * Answers named configuration queries for a task instance. The lowercased name picks one of three
 * sources: an HTTP scheme from local config, a port from application settings, or a fetch, release
 * or clear on this object's subtask limit, keyed by the instance id.
 */
using Selnevel.BRIDEMEX.MC.Commons;
using Selnevel.BRIDEMEX.MC.LocalConfig;
using Selnevel.BRIDEMEX.MC.TaskControl;
using Newtonsoft.Json;
using System;

namespace Selnevel.BRIDEMEX.MC.Plugin.PrinterDamPlugin.Manager
{
    public class DamTaskConfiger : TaskConfiger
    {
        private readonly SubtaskUpperLimit subtaskUpperLimit = new SubtaskUpperLimit();
        /// <summary>
        /// The same value goes to both Fetch and Release, which keeps the two calls matched.
        /// </summary>
        private readonly int coefficient = 1;

        public override string GetConfig(Guid instanceId, string name, params string[] args)
        {
            // Lowercasing makes the lookup case-insensitive, so "HttpPort" and "httpport" reach
            // the same case.
            string configName = name.ToLowerInvariant();
            switch (configName)
            {
                case "httptype":
                    {
                        using (var localConfigProvider = new LocalConfigProvider())
                        {
                            return localConfigProvider.GetConfig("ApplicationManagement", "dam-schema");
                        }
                    }

                case "httpport":
                    return MC.Commons.ConfigUtils.AppSettings.HttpPort;

                case "httpsport":
                    return MC.Commons.ConfigUtils.AppSettings.HttpsPort;

                case "fetch":
                    return JsonConvert.SerializeObject(subtaskUpperLimit.Fetch(instanceId, coefficient));

                case "release":
                    subtaskUpperLimit.Release(instanceId, coefficient);
                    // Release and clear yield no value, so they return an empty string, which
                    // differs from the null returned for unknown names.
                    return string.Empty;

                case "clear":
                    subtaskUpperLimit.Clear(instanceId);
                    return string.Empty;
            }

            return null;
        }
    }
}
