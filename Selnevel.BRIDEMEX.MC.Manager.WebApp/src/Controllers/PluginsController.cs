/*
 * Exposes plugin administration endpoints and agent package downloads. Installing a plugin and
 * reading its licenses both start from an uploaded package. StorageManager resolves that package
 * from a logical path to a file under its storage root. Install and uninstall pass the application
 * base directory and the request host to PlugginInstaller, and a failed result becomes a 400 that
 * carries its message and data. Agent packages are listed by PluginManager and matched on exact
 * name and version. A match is then returned either as the raw file or as a digest computed by the
 * requesting agent's record.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Web.Http;
using Selnevel.BRIDEMEX.MC.Commons;
using Selnevel.BRIDEMEX.MC.Commons.FileUtils;
using Selnevel.BRIDEMEX.MC.Commons.Packages;
using Selnevel.BRIDEMEX.MC.Installer;
using Selnevel.BRIDEMEX.MC.Manager.WebApp.Libraries;
using Selnevel.BRIDEMEX.MC.Manager.WebApp.Models.Plugin;
using Selnevel.BRIDEMEX.MC.ManagerCore.Model;
using Selnevel.BRIDEMEX.MC.ManagerCore.Plugin;
using Selnevel.BRIDEMEX.MC.Node;
using Selnevel.BRIDEMEX.MC.Node.Storage;

namespace Selnevel.BRIDEMEX.MC.Manager.WebApp.Controllers
{    
    [RoutePrefix("api/v1/plugins")]
    [McWebApiHandleError]
    public class PluginsController : ApiController
    {
        [Authorize(Roles="Admin, API")]
        [HttpGet]
        [Route("")]
        public ICollection<PluginUI> GetPlugins()
        {
            // Plugins whose Function is in the disabled list are hidden, and plugins with no
            // Function are always listed. The list is sorted by Name, and each display name is
            // localized to the request language.
            string lang = NetUtils.GetUserLang(Request);
            string[] maskFunctions = Helper.DisabledFunctions();
            using (PluginManager pMgr = new PluginManager()) {
                return (from p in pMgr.GetPlugins() where p.Function == null || !maskFunctions.Contains(p.Function) orderby p.Name select new PluginUI {Name = p.Name, Version = p.Version, Configurable = p.Configurable, UnInstallable = p.Uninstallable, DisplayName = p.GetL10nName(lang)}).ToList();
            }

        }

        [Authorize(Roles = "Admin, API")]
        [HttpPost]
        [Route("install/{*logicalPath}")]
        public HttpResponseMessage InstallPlugin(string logicalPath)
        {
            // The installer fills opMessage and data. When installation fails, the two are joined
            // by a newline in the error body.
            string opMessage = null;
            string data = null;

            string appBaseDir = AppDomain.CurrentDomain.BaseDirectory;
            var tempDir = StorageManager.StorageRootDir;

            StorageManager storageManager = new StorageManager();
            // The fragment's physical path is combined with StorageRootDir to locate the package
            // file on disk.
            var fragment = storageManager.Get(logicalPath, true);
            string pluginPkg = Path.Combine(tempDir, fragment.PhysicalPath); // get upload file physical path
            string host = Request.RequestUri.Authority;

            bool succeeded = PlugginInstaller.InstallPlugin(appBaseDir, pluginPkg, host, out opMessage, out data);
            
            if (!succeeded)
            {
                throw new McWebApiException(HttpStatusCode.BadRequest, opMessage + "\n" + data);
            }

            return new HttpResponseMessage(HttpStatusCode.OK);
        }

        [Authorize(Roles = "Admin, API")]
        [HttpGet]
        [Route("license/{*logicalPath}")]
        public IEnumerable<EulaData> GetLicense(string logicalPath)
        {
            var tempDir = StorageManager.StorageRootDir;

            StorageManager storageManager = new StorageManager();
            var fragment = storageManager.Get(logicalPath, true);
            string zipFile = Path.Combine(tempDir, fragment.PhysicalPath);
            try
            {
                using (ZipArchive archive = ZipFile.OpenRead(zipFile))
                {
                    // Only root-level entries named like License.txt or License.<culture>.txt
                    // qualify. An entry in a subfolder resolves to a full path outside the one for
                    // "License.", so it is skipped.
                    var licenses = from e in archive.Entries
                        where Path.GetFullPath(e.FullName).StartsWith(Path.GetFullPath("License.")) && e.FullName.EndsWith(".txt")
                        select e.FullName;
                    // The query captures index, so FileIndex numbers the licenses 1, 2, 3 and so
                    // on, in the order ToList evaluates the entries.
                    int index = 1;

                    return (from license in licenses
                        let lang = GetLang(license)
                        select new EulaData { 
                            Culture = lang, 
                            FileIndex = index++, 
                            DefaultName = System.Globalization.CultureInfo.GetCultureInfo(lang).EnglishName, 
                            Eula = ZipUtils.ReadFile(zipFile, license) 
                        }).ToList();

                }
            }
            catch
            {
                // ignore this exception
            }

            // Any failure ends here with an empty list. Examples are a missing or unreadable
            // archive, or a culture name that GetCultureInfo rejects.
            return Array.Empty<EulaData>();
        }

        /// <summary>
        /// Takes the text between the last "License" and the final four characters, then drops its
        /// first character. For example, "License.fr.txt" gives ".fr" and so "fr". "License.txt"
        /// gives an empty middle and falls back to "en".
        /// </summary>
        public static string GetLang(string license)
        {
            var txtLength = ".txt".Length;
            var pos = license.LastIndexOf("License") + "License".Length;
            var pos2 = license.Length - pos - txtLength;
            var substr = license.Substring(pos, pos2);            
            return substr.Length > 0 ? substr.Substring(1) : "en";
        }

        [Authorize(Roles = "Admin, API")]
        [HttpGet]
        [Route("uninstall/{name}")]
        public HttpResponseMessage UninstallPlugin(string name)
        {
            string opMessage = null;
            string data = null;

            string appBaseDir = AppDomain.CurrentDomain.BaseDirectory;
                        
            // Uninstalling needs only the plugin name and the host, with no uploaded file.
            bool succeeded = PlugginInstaller.UninstallPlugin(appBaseDir, name, Request.RequestUri.Authority, out opMessage, out data);

            if (!succeeded)
            {
                throw new McWebApiException(HttpStatusCode.BadRequest, opMessage + "\n" + data);
            }

            return new HttpResponseMessage(HttpStatusCode.OK);
        }

        /// <summary>
        /// The CCA role can list agent packages here, and it is the only role allowed on the two
        /// download endpoints below.
        /// </summary>
        [Authorize(Roles = "Admin, API, CCA")]
        [HttpGet]
        [Route("agent/packages")]
        public ICollection<Package> GetAgentPackages()
        {
            using (PluginManager pMgr = new PluginManager())
            {
                return (from p in pMgr.GetAgentPackages() select p.Package).ToList();
            }
        }
        
        [Authorize(Roles="CCA")]
        [HttpGet]
        [Route("agent/update/package/{name}/{version}")]
        public HttpResponseMessage DownloadAgentUpdatePackage(string name, string version)
        {
            IEnumerable<PackageFile> packages;
            using (PluginManager pMgr = new PluginManager())
            {
                packages = pMgr.GetAgentPackages();
            }
            
            // Both name and version must match exactly. An unknown pair gets a 404 with an empty
            // message.
            var selected = packages.FirstOrDefault(p => p.Package.Name == name && p.Package.Version == version);
            if (selected == null)
            {
                throw new McWebApiException(HttpStatusCode.NotFound, "");                
            }
            
            var resMsg = new HttpResponseMessage(HttpStatusCode.OK);
            // The stream is handed to StreamContent and not disposed here, because it must stay
            // open while the response body is sent.
            Stream packageFile = new FileStream(selected.FilePath, FileMode.Open, FileAccess.Read);
            resMsg.Content = new StreamContent(packageFile);
            resMsg.Content.Headers.ContentDisposition = new ContentDispositionHeaderValue("attachment") { FileName = Path.GetFileName(selected.FilePath) };
            resMsg.Content.Headers.ContentType = new MediaTypeHeaderValue("application/octet-stream");
            resMsg.Content.Headers.ContentLength = packageFile.Length;
            return resMsg;
        }

        [Authorize(Roles = "CCA")]
        [HttpGet]
        [Route("agent/update/package/{name}/{version}/{agentId}")]
        public HttpResponseMessage HmacAgentUpdatePackage(string name, string version, Guid agentId)
        {
            IEnumerable<PackageFile> packages;
            using (PluginManager pMgr = new PluginManager())
            {
                packages = pMgr.GetAgentPackages();
            }
            
            var selected = packages.FirstOrDefault(p => p.Package.Name == name && p.Package.Version == version);
            if (selected == null)
            {
                throw new McWebApiException(HttpStatusCode.NotFound, "");                
            }
            
            var resMsg = new HttpResponseMessage(HttpStatusCode.OK);
            // The whole package is read into memory because the digest covers all of its bytes.
            byte[] packageContent = File.ReadAllBytes(selected.FilePath);
            using (var nodeProvider = new NodeProvider())
            {
                var agent = nodeProvider.GetAgent(agentId);
                
                // The response body holds only the digest from the agent's ComputeHash, not the
                // package itself.
                var digest = agent.ComputeHash(packageContent);
                
                resMsg.Content = new ByteArrayContent(digest);
                resMsg.Content.Headers.ContentLength = digest.Length;
            }
            
            resMsg.Content.Headers.ContentType = new MediaTypeHeaderValue("application/octet-stream");
            return resMsg;
        }
    }
}
