/*
 * Answers install questions against the packages that PackageManager finds under resource/plugins
 * in the agent directory. HasPackageInstalled decides whether a server package must be downloaded.
 * GetPackagesNeedToRemove picks installed packages the server no longer lists.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Selnevel.BRIDEMEX.MC.Commons.Packages;
using System.Linq;

namespace Selnevel.BRIDEMEX.MC.MCAgent.Plugins
{
    internal class PluginsManager
    {
        private static readonly string BaseDir = AppDomain.CurrentDomain.BaseDirectory;
        private static readonly string PluginsDir = Path.Combine(BaseDir, @"resource/plugins");

        public PluginsManager()
        {
            var packageManager = new PackageManager(PluginsDir, BaseDir);
            InstalledPackages = packageManager.InstalledPackages;
        }

        internal ICollection<Package> InstalledPackages { get; }

        public bool HasPackageInstalled(string name, string version)
        {
            // System.Version compares numerically: installed 1.10 satisfies 1.9, but installed 1.2
            // does not satisfy 1.10. Either string failing to parse throws.
            var isInstalled = InstalledPackages.Any(installed => installed.Name == name && new Version(installed.Version) >= new Version(version));
            if (isInstalled)
                return true;
            return false;
        }

        public IEnumerable<string> GetPackagesNeedToRemove(IEnumerable<string> name)
        {
            // Packages with no files are never reported, and the result is a lazy query over the
            // name list.
            return InstalledPackages.Where(installed => !name.Contains(installed.Name) && installed.Files.Count > 0).Select(x => x.Name);
        }
    }
}
