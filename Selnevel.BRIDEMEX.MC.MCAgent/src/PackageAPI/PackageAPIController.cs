/*
 * Keeps the agent's installed plugin packages in step with the list the server publishes for this
 * agent. UpdatePackage fetches that list and compares it with what PluginsManager reports as
 * installed. Each package that is missing or newer is downloaded into app_data\tmp, checked
 * against an HMAC-SHA256 hash the server returns, and used to refresh the bundled updater. The
 * external updater is then started with install and uninstall arguments. All HTTP goes through a
 * pool holding one client, and a static lock stops whole update runs from overlapping.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using Selnevel.BRIDEMEX.MC.Agent.Router;
using Selnevel.BRIDEMEX.MC.Commons.Packages;
using Selnevel.BRIDEMEX.MC.Commons.Pooling;
using Selnevel.BRIDEMEX.MC.Commons.ReflectionUtils;
using Selnevel.BRIDEMEX.MC.MCAgent.Plugins;
using NLog;

namespace Selnevel.BRIDEMEX.MC.MCAgent.PackageAPI
{
    public class PackageApiController : AgentController
    {
        private const int ClientPoolSize = 1;
        private static readonly Logger s_logger = LogManager.GetCurrentClassLogger();
        private static readonly string BaseDir = AppDomain.CurrentDomain.BaseDirectory;
        /// <summary>
        /// Downloaded packages land here, and the same folder is passed to the updater as its
        /// install source.
        /// </summary>
        private readonly string PackagesRootDir = Path.Combine(BaseDir, @"app_data\tmp");
        private readonly string APIPath = "v1/plugins";
        /// <summary>
        /// Installed packages are read when this field is initialised, in the PluginsManager
        /// constructor, and UpdatePackage compares against that set.
        /// </summary>
        private readonly PluginsManager PluginManager = new PluginsManager();
        private static readonly Pool<MaHttpClient> s_clientPool = new Pool<MaHttpClient>(ClientPoolSize, () => new MaHttpClient());
        /// <summary>
        /// Static, so update runs from every controller instance exclude each other.
        /// </summary>
        private static readonly object s_updateLocker = new object();

        /// <summary>
        /// Routed entry point that does not update now: it hands UpdatePackageCallBack to the Task
        /// controller's RegisterCallBackWhenOnlyAutoTasks action, and the update runs when that
        /// callback is invoked.
        /// </summary>
        [Routable]
        public void UpdatePackage()
        {
            ((Routing<AgentController>)Routing.Instance).ActionCall<Action>("Task", "RegisterCallBackWhenOnlyAutoTasks", (Action)UpdatePackageCallBack);
        }

        private void UpdatePackageCallBack()
        {
            ((Routing<AgentController>)Routing.Instance).ActionCall<Action>("Task", "RegisterCallBackWhenOnlyAutoTasks", null);
            UpdatePackage(true);
        }

        /// <summary>
        /// Returns true only when agentRunning is false and something needs installing or removing,
        /// and in that case no updater is started. Returns false when the package list is null,
        /// when nothing differs, when a download fails its hash check, or after the updater has
        /// run.
        /// </summary>
        public bool UpdatePackage(bool agentRunning)
        {
            lock (s_updateLocker)
            {
                var packages = GetAgentPackages();
                if (packages == null)
                    return false;

                if (!Directory.Exists(PackagesRootDir))
                    Directory.CreateDirectory(PackagesRootDir);

                // This is a lazy query, evaluated again by each Any and foreach below. For
                // example, server version 2.1 against installed 2.0 selects the package.
                var downloadFiles = packages.Where(p => !PluginManager.HasPackageInstalled(p.Name, p.Version));
                // Installed packages that have files but whose names are missing from the server
                // list.
                var packagesNeedToRemove = PluginManager.GetPackagesNeedToRemove(packages.Select(x => x.Name));

                if (!downloadFiles.Any() && !packagesNeedToRemove.Any())
                    return false;

                var installArg = "";
                // Each download blocks on .Result inside the lock. One failed hash check ends the
                // run before the updater is called, and files downloaded earlier stay in the
                // folder.
                foreach (var package in downloadFiles)
                {
                    string relativeFilePath = DownloadAgentUpdatePackage(package.Name, package.Version).Result;
                    if (relativeFilePath == null)
                        return false;

                    // If the package carries an updater.zip, the updater folder is replaced here,
                    // before CallUpdater uses it.
                    PluginInstaller.TryUpdateUpdator(BaseDir, relativeFilePath);                    
                }

                if (downloadFiles.Any())
                {
                    if (!agentRunning)
                    {
                        return true;
                    }
                    // The argument is quoted so the folder path survives spaces. The updater
                    // receives the whole folder, not individual files.
                    installArg += $"\"--Install={PackagesRootDir}\"";
                }

                if (packagesNeedToRemove.Any())
                {
                    if (!agentRunning)
                        return true;
                    var names = string.Join(",", packagesNeedToRemove);
                    // With downloads and removals a and b, the result is the quoted
                    // --Install=<root> followed by --Uninstall=a,b.
                    installArg += $" --Uninstall={names}";
                }

                // Blocks until the updater process exits.
                PluginInstaller.CallUpdater(BaseDir, installArg);

                return false;
            }
        }

        public ICollection<Package> GetAgentPackages()
        {
            // The pool holds one client, so package calls are serialised across all controllers.
            // The client is returned to the pool even if the request throws.
            var client = s_clientPool.Acquire();

            try
            {
                string relativeUrl = APIPath + "/agent/packages";
                var packages = client.GetObjectOf<ICollection<Package>>(relativeUrl);
                return packages;
            }
            finally
            {
                s_clientPool.Release(client);
            }
        }

        /// <summary>
        /// Saves the package, then fetches the server's hash for this agent from the same path
        /// extended with the agent id, and compares it with an HMAC of the saved bytes. Returns the
        /// full saved path, or null on mismatch. A non-success status is logged and then thrown by
        /// EnsureSuccessStatusCode.
        /// </summary>
        private async Task<string>DownloadAgentUpdatePackage(string name, string version)
        {
            var client = s_clientPool.Acquire();

            var relativeUrl = APIPath + "/agent/update/package/{0}/{1}";
            
            try
            {
                var response = await client.GetAsync(string.Format(relativeUrl, name, version), null, HttpCompletionOption.ResponseContentRead);
                if (!response.IsSuccessStatusCode)
                {
                    s_logger.Warn("failed to access url {0}, status code {1}", string.Format(relativeUrl, name, version), response.StatusCode);
                }
                response.EnsureSuccessStatusCode();
                var fileName = GetPackageFileName(response.Content.Headers.ContentDisposition?.FileName);
                var filePath = Path.Combine(PackagesRootDir, fileName);
                // An earlier file with the same name is replaced.
                if (File.Exists(filePath))
                    File.Delete(filePath);
                using (var stream = File.Create(filePath))
                {
                    await response.Content.CopyToAsync(stream);
                    stream.Close();
                }
                relativeUrl = APIPath + "/agent/update/package/" + name + "/" + version + "/" + GetAgentId();
                response = await client.GetAsync(relativeUrl, null, HttpCompletionOption.ResponseContentRead);
                if (!response.IsSuccessStatusCode)
                {
                    s_logger.Warn("failed to access url {0}, status code {1}", string.Format(relativeUrl, name, version), response.StatusCode);
                }
                response.EnsureSuccessStatusCode();

                var remoteHash = response.Content.ReadAsByteArrayAsync().Result;
                var localHash = ComputeHash(File.ReadAllBytes(filePath));
                // The comparison is byte for byte. A mismatched file is deleted, so it is not
                // handed to the installer.
                if (!remoteHash.SequenceEqual(localHash))
                {
                    s_logger.Error("hash mismatch, may be man in the middle attack.");
                    File.Delete(filePath);
                    filePath = null;
                }
                return filePath;
            }
            finally
            {
                s_clientPool.Release(client);
            }
        }

        /// <summary>
        /// A quoted "pkg.zip" gives pkg.zip, and a name with directory parts keeps only its last
        /// segment, so the file stays in PackagesRootDir. Null, blank, "." or ".." fall back to a
        /// new GUID string.
        /// </summary>
        private static string GetPackageFileName(string headerFileName)
        {
            var fileName = headerFileName == null ? null : Path.GetFileName(headerFileName.Trim('"'));
            if (string.IsNullOrWhiteSpace(fileName) || fileName == "." || fileName == "..")
                return Guid.NewGuid().ToString();
            return fileName;
        }

        private static byte[] GetSharedKey()
        {
            // The $SharedKey value must be Base64, otherwise Convert.FromBase64String throws
            // FormatException.
            var shared = Program.ConfigProvider.GetConfig("$SharedKey");
            return Convert.FromBase64String(shared);
        }

        private static string GetAgentId()
        {
            return Program.ConfigProvider.GetConfig("AgentId");
        }

        /// <summary>
        /// The key comes from config, so this hash matches the server's only when both sides hold
        /// the same key.
        /// </summary>
        public byte[] ComputeHash(byte[] bytes)
        {
            using (var hmac = new System.Security.Cryptography.HMACSHA256(GetSharedKey()))
            {
                return hmac.ComputeHash(bytes);
            }
        }
    }
}
