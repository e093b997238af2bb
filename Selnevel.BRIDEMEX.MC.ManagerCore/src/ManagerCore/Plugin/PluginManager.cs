using Selnevel.BRIDEMEX.MC.Commons.CustomJsonConverter;
using Selnevel.BRIDEMEX.MC.Commons.Packages;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;

namespace Selnevel.BRIDEMEX.MC.ManagerCore.Plugin
{
    /// <summary>
    /// Plugin Management
    /// </summary>
    public class PluginManager : IDisposable
    {
        /// <summary>
        /// Dispose
        /// </summary>
        private bool disposed = false;

        /// <summary>
        /// Resolved against the application base directory, so the working directory does not
        /// matter.
        /// </summary>
        private static readonly string PluginConfigDir = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "resource/plugins");

        /// <summary>
        /// Path to compressed package of agent
        /// </summary>
        private static readonly string AgentPackageDir = Path.Combine(PluginConfigDir, "agents");

        /// <summary>
        /// Lock at GetPlugins()
        /// </summary>
        private static readonly object s_getPluginsLocker = new object();

        /// <summary>
        /// Pluggable functions
        /// </summary>
        private static IEnumerable<Plugin> s_plugins = null;

        /// <summary>
        /// Dispose
        /// </summary>
        /// <remarks>
        /// Should not inherit this instance
        /// </remarks>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Dispose
        /// </summary>
        /// <param name="disposing"></param>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposed)
            {
                disposed = true;    // flag used multiple dispose function
            }
        }

        /// <summary>
        /// Fetch plugins
        /// </summary>
        /// <returns>
        /// The collection of Plugin will be returned
        /// </returns>
        /// <remarks>
        /// The static cache will be used after the first execution  
        /// </remarks>
        public IEnumerable<Plugin> GetPlugins()
        {
            lock (s_getPluginsLocker)
            {
                if (s_plugins == null)
                {
                    // Once set, every instance and thread gets this same collection, and files
                    // added later are not picked up. A null result means the next call reads the
                    // files again.
                    s_plugins = JsonHelper.FromFilesSingle<Plugin>(
                        PluginConfigDir, "*.json");
                }
                return s_plugins;
            }
        }

        /// <summary>
        /// Lock object
        /// </summary>
        private static readonly object s_getAgentPackagesLocker = new object();

        /// <summary>
        /// Unlike s_plugins, this cache is per instance, so each PluginManager builds its own,
        /// while the static lock is shared by all instances.
        /// </summary>
        private IEnumerable<PackageFile> s_agentPackages = null;

        public IEnumerable<PackageFile> GetAgentPackages()
        {
            lock (s_getAgentPackagesLocker)
            {
                if (s_agentPackages == null)
                {
                    // Only the query is stored, not a file list: the folder is listed again each
                    // time the result is enumerated. If the folder is missing on the first call,
                    // the empty list is kept for this instance.
                    s_agentPackages = Directory.Exists(AgentPackageDir) ? Directory.EnumerateFiles(AgentPackageDir, "*.zip")
                                                                                   .Select(zip => new PackageFile(zip)) : new List<PackageFile>();
                }

                return s_agentPackages;
            }
        }
    }
}
