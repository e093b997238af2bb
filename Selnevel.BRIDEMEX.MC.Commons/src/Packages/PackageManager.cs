using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Selnevel.BRIDEMEX.MC.Commons.CustomJsonConverter;

namespace Selnevel.BRIDEMEX.MC.Commons.Packages
{
    /// <summary>
    /// The packages installed in an application: one manifest (*.json) each in its plugin folder.
    /// </summary>
    public class PackageManager
    {
        /// <summary>
        /// i_resourceDir is the plugin folder, relative to i_baseDir (the application folder)
        /// unless absolute.
        /// </summary>
        public PackageManager(string i_resourceDir, string i_baseDir)
        {
            InstalledPackages = JsonHelper.FromFilesSingle<Package>(Path.Combine(i_baseDir, i_resourceDir), "*.json");
        }

        public ICollection<Package> InstalledPackages { get; }

        /// <summary>
        /// False when one of the packages is older than the installed package of the same name.
        /// </summary>
        public bool CanInstallPackages(IEnumerable<Package> i_packages)
        {
            return i_packages.All(p => p != null && !InstalledPackages.Any(
                installed => installed.Name == p.Name && new Version(installed.Version) > new Version(p.Version)));
        }
    }
}
