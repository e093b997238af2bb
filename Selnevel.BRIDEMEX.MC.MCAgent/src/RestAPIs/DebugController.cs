/*
 * Exposes log maintenance to callers in the CCA role: reading and changing the minimum level of
 * one logger rule in the NLog.config next to the executable, listing and reading files under the
 * Log folder, and running the program's diagnostics. Level changes are written back to the XML
 * file rather than applied to loggers in memory. The listing walks the folder tree and returns
 * paths relative to the Log folder, which is the form GetLogFile accepts.
 */
using System;
using System.IO;
using System.Net.Http.Headers;
using System.Web.Http;
using System.Xml.Linq;
using System.Collections.Generic;
using System.Linq;

namespace Selnevel.BRIDEMEX.MC.MCAgent.RestAPIs
{
    /// <summary>
    /// RestAPI for debugging.
    /// </summary>
    [RoutePrefix("api/v1/debug")]
    public class DebugController : ApiController
    {
        private static readonly string LogFolder = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Log");
        private static readonly string NlogConfig = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "NLog.config");
        /// <summary>
        /// Contains compares these names case-sensitively, so "Debug" is accepted and "debug" is
        /// rejected.
        /// </summary>
        private static string[] ValidLogLevels =
            new string[] { "Error", "Warn", "Info", "Debug", "Trace" };

        /// <summary>
        /// Get log level, returns empty string if invalid
        /// </summary>
        [Authorize(Roles = "CCA")]
        [Route("loglevel")]
        [HttpGet]
        public string GetLogLevel()
        {
            var root = XElement.Load(NlogConfig);
            var xns = root.Name.Namespace;
            // Matches only the logger rule for "Selnevel.BRIDEMEX.MC.*" that writes to "file". A
            // logger element missing either attribute throws here.
            var rule = root.Elements(xns + "rules").Elements(xns + "logger").FirstOrDefault(
                l => l.Attribute("name").Value == "Selnevel.BRIDEMEX.MC.*" && l.Attribute("writeTo").Value == "file");
            if (rule != null)
            {
                // A rule without minlevel, or with a level outside ValidLogLevels such as "Fatal",
                // is reported as an empty string.
                var att = rule.Attribute("minlevel");
                if (att != null)
                {
                    if (ValidLogLevels.Contains(att.Value))
                    {
                        return att.Value;
                    }
                }
            }

            return string.Empty;
        }

        /// <summary>
        /// Set log level, returns empty string if invalid
        /// </summary>
        /// <param name="level">log level name such as "Debug"</param>
        [Authorize(Roles = "CCA")]
        [Route("loglevel/{level}")]
        [HttpPost]
        public string SetLogLevel(string level)
        {
            // Rejecting unknown names first means the file is only ever written with a level that
            // GetLogLevel will report back.
            if (!ValidLogLevels.Contains(level))
            {
                return string.Empty;
            }

            var root = XElement.Load(NlogConfig);
            var xns = root.Name.Namespace;
            var rule = root.Elements(xns + "rules").Elements(xns + "logger").FirstOrDefault(
                l => l.Attribute("name").Value == "Selnevel.BRIDEMEX.MC.*" && l.Attribute("writeTo").Value == "file");
            if (rule != null)
            {
                // Only an existing minlevel attribute is overwritten; if the matched rule has no
                // such attribute, this line throws.
                rule.Attribute("minlevel").Value = level;
                try
                {
                    // A failed save is swallowed and reported as an empty string, the same as an
                    // invalid level, so callers cannot tell the two cases apart.
                    root.Save(NlogConfig);
                    return level;
                }
                catch
                { }
            }

            return string.Empty;
        }

        /// <summary>
        /// Get log file content
        /// </summary>
        /// <param name="file">filename under Log folder</param>
        [Authorize(Roles = "CCA")]
        [Route("logfiles/{*file}")]
        [HttpGet]
        public string GetLogFile(string file)
        {
            // The value comes from a catch-all route segment, so it can name a file in a
            // subfolder, such as "archive/app.log".
            string filepath = Path.Combine(LogFolder, file);
            if (!File.Exists(filepath))
            {
                return string.Empty;
            }

            // The check walks up from the resolved full path. A name that resolves outside
            // LogFolder, for example through "..", returns an empty string instead of the file's
            // contents.
            if (!IsInDir(filepath, LogFolder))
            {
                return string.Empty;
            }

            return File.ReadAllText(filepath);
        }

        private static bool IsInDir(string file, string dir)
        {
            // Example: with LogFolder C:\app\Log and the file sub\a.log, the loop sees
            // C:\app\Log\sub and then C:\app\Log, and returns true. GetDirectoryName returns null
            // above the root, which ends the loop with false.
            string fullpath = (new FileInfo(file)).FullName;
            do
            {
                fullpath = Path.GetDirectoryName(fullpath);
                if (fullpath == dir)
                {
                    return true;
                }
            } while (fullpath != null);

            return false;
        }

        /// <summary>
        /// Get log files information prefixed with "/Log"
        /// </summary>
        [Authorize(Roles = "CCA")]
        [Route("logfiles")]
        [HttpGet]
        public IEnumerable<LogFileInfo> GetLogFiles()
        {
            if (!Directory.Exists(LogFolder))
            {
                return new LogFileInfo[0];
            }

            var files = GetLogFiles(LogFolder);

            return files.Select(l =>
            {
                // Example: C:\app\Log\sub\a.log becomes sub\a.log. The projection is lazy and
                // changes the same objects, so it runs when the result is enumerated for
                // serialization.
                l.Path = l.Path.Substring(LogFolder.Length + 1); // +1 for the path delimiter
                return l;
            });
        }

        /// <summary>
        /// Recurses depth-first: a folder's own files come before its subfolders, and each
        /// subfolder is listed completely before the next one starts.
        /// </summary>
        private IEnumerable<LogFileInfo> GetLogFiles(string folder)
        {
            var files = new List<LogFileInfo>();
            foreach (var name in Directory.GetFiles(folder))
            {
                var f = new FileInfo(Path.Combine(name));
                files.Add(new LogFileInfo
                {
                    Path = f.FullName,
                    Updated = f.LastWriteTimeUtc,
                    Size = f.Length
                });
            }

            foreach (var name in Directory.GetDirectories(folder))
            {
                files.AddRange(GetLogFiles(name));
            }

            return files;
        }

        /// <summary>
        /// Run diagnostics
        /// </summary>
        [Authorize(Roles = "CCA")]
        [Route("diag")]
        [HttpGet]
        public IDictionary<string, bool> Diagnose()
        {
            return Program.Instance.Diagnose();
        }
    }
}
