/*
 * Brings each package updater the factory knows into line with the installed plugin version. It
 * reads the last recorded version from local config under "base" and "plugin-version:" plus
 * PkgName. With no record it runs Init; otherwise it runs the updater's Updates from that version.
 * Either way it then stores the currently installed version as the new record.
 */
using System.Linq;

using Selnevel.BRIDEMEX.MC.Commons.Packages;
using Selnevel.BRIDEMEX.MC.ManagerCore.Plugin;
using Selnevel.BRIDEMEX.MC.Commons.ReflectionUtils;

namespace Selnevel.BRIDEMEX.MC.Manager.PkgUpdater
{
    public class ManagerPkgUpdater
    {
        private static InstanceFactory<IPkgUpdater> s_factory = new InstanceFactory<IPkgUpdater>();

        public void Update()
        {
            foreach (var name in s_factory.Names)
            {
                Update(s_factory.Create(name));
            }
        }

        private void Update(IPkgUpdater updater)
        {
            string previousVersion;
            using (var plp = new LocalConfig.LocalConfigProvider())
            {
                previousVersion = plp.GetConfig("base", "plugin-version:" + updater.PkgName);
            }

            if (string.IsNullOrEmpty(previousVersion))
            {
                updater.Init?.Invoke();
            }
            else
            {
                if (updater.Updates != null)
                    new Updater(updater.Updates).Update(previousVersion);
            }

            using (var plp = new LocalConfig.LocalConfigProvider())
            {
                plp.SetConfig("base", "plugin-version:" + updater.PkgName, GetInstalledVersion(updater.PkgName));
            }
        }

        /// <summary>
        /// Get installed version of the plugin
        /// </summary>
        /// <param name="name">plugin name</param>
        private string GetInstalledVersion(string name)
        {
            using (var mgr = new PluginManager())
            {
                var plugins = mgr.GetPlugins();
                // A plugin that isn't found by name is recorded with an empty version, so the next
                // run treats it as new and calls Init again.
                return plugins.FirstOrDefault(p => p.Name == name)?.Version ?? "";
            }
        }
    }
}
