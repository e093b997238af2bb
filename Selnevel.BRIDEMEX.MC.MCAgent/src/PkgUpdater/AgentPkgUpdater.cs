/*
 * Runs the version steps of every package updater registered with InstanceFactory and then records
 * the installed version. For each updater, a missing plugin-version:<PkgName> config entry
 * triggers Init, while a stored version is handed to Updater together with the updater's Updates.
 * Either way, the entry is then overwritten with the currently installed version, or an empty
 * string when the package is not installed.
 */
using System.Linq;
using Selnevel.BRIDEMEX.MC.Commons;
using Selnevel.BRIDEMEX.MC.Commons.Packages;
using Selnevel.BRIDEMEX.MC.Commons.ReflectionUtils;
using Selnevel.BRIDEMEX.MC.MCAgent.Plugins;
using IPkgUpdater = Selnevel.BRIDEMEX.MC.Commons.Packages.IPkgUpdater;

namespace Selnevel.BRIDEMEX.MC.MCAgent.PkgUpdater
{
    public class AgentPkgUpdater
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
            if (updater == null)
                return;

            var finalVersion = Program.ConfigProvider.GetConfig($"plugin-version:{updater.PkgName}");
            if (string.IsNullOrEmpty(finalVersion))
                updater.Init?.Invoke();
            else if (updater.Updates != null)
            {
                var _updater = new Updater(updater.Updates);
                _updater.Update(finalVersion);
            }

            Program.ConfigProvider.SetConfig($"plugin-version:{updater.PkgName}", GetInstalledVersion(updater.PkgName));
        }

        private string GetInstalledVersion(string name)
        {
            // Builds a new PluginsManager, so installed packages are scanned again on each call.
            return new PluginsManager().InstalledPackages.FirstOrDefault(p => p.Name == name)?.Version ?? "";
        }
    }
}
