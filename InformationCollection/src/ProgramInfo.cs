/*
 * Gathers diagnostics about the manager and agent services into a destination folder: a text
 * summary of their install state and database provider, copies of their log and plugin files, and
 * an export of matching Application event log entries. GetInstallInfo looks up each service
 * through WmiUtil.ServiceExist and stores its path and folder in static fields. CopyFile and
 * GetDbInfo read those fields afterward, so Get must run before them, as Save arranges. A service
 * that is not found leaves its fields empty, and the steps keyed on them are skipped.
 */
using System.Diagnostics.Eventing.Reader;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml;
using static InformationCollection.WmiUtil;

namespace InformationCollection
{
    public static class ProgramInfo
    {
        private static readonly string RENRILIO_MANAGER_SERVICE_NAME = "Management Console Manager";
        private static readonly string RENRILIO_AGENT_SERVICE_NAME = "Management Console Agent";
        private static readonly string RENRILIO_NOT_INSTALLED = "RENRILIO not installed";
        private static readonly string CONFIG_EXTENSION = ".config";
        private static readonly string SAVE_FILE_NAME = "renrilio.txt";
        /// <summary>
        /// Selects events from either service's provider created within 604800000 ms (seven days)
        /// of the query time; GetEventLog fills {0} and {1} with the two service names.
        /// </summary>
        private static readonly string EVENTLOG_QUERY_STRING = "<QueryList><Query Id=\"0\" Path=\"Application\"><Select Path=\"Application\">*[System[Provider[@Name='{0}' or @Name='{1}'] and TimeCreated[timediff(@SystemTime) &lt;= 604800000]]]</Select></Query></QueryList>";

        /// <summary>
        /// Set by GetInstallInfo to each service's unquoted path, or left empty when the service is
        /// absent.
        /// </summary>
        private static string MANAGER_PATH = string.Empty;
        private static string AGENT_PATH = string.Empty;

        private static string MANAGER_FOLDER_PATH = string.Empty;
        private static string AGENT_FOLDER_PATH = string.Empty;

        private static readonly string SOURCE_LOG_PATH = "\\Log";
        private static readonly string SOURCE_CDS_LOG_PATH = "\\Log\\cds";
        private static readonly string SOURCE_MODULE_PATH = "\\resource\\plugins";

        private static readonly string DEST_MANAGER_LOG_PATH = "\\manager\\log\\";
        private static readonly string DEST_MANAGER_CDS_LOG_PATH = "\\manager\\log\\cds\\";
        private static readonly string DEST_MANAGER_MODULE_PATH = "\\manager\\module\\";

        private static readonly string DEST_AGENT_LOG_PATH = "\\agent\\log\\";
        private static readonly string DEST_AGENT_MODULE_PATH = "\\agent\\module\\";

        /// <summary>
        /// These are compared with lower-cased file extensions, so each entry must itself be lower
        /// case.
        /// </summary>
        private static readonly System.Collections.Generic.List<string> LOG_FILE_EXTENSION = new System.Collections.Generic.List<string>() { ".log", ".usage" };
        private static readonly System.Collections.Generic.List<string> MODULE_FILE_EXTENSION = new System.Collections.Generic.List<string>() { ".json" };

        // Format: service_name: state. Location: path
        private static readonly string INSTALL_INFO = "{0}: {1}. Location: {2}";

        private static readonly string CONFIG_DB_XPATH = "configuration/connectionStrings/add";
        private static readonly string CONFIG_DB_ATTRIBUTE = "providerName";
        /// <summary>
        /// Maps the providerName of the first connection string to a display name; any other
        /// provider causes a lookup error, which GetDbInfo turns into a failure message.
        /// </summary>
        private static readonly System.Collections.Generic.Dictionary<string, string> dictDBName = new System.Collections.Generic.Dictionary<string, string>() { { "System.Data.SQLite", "SQLite" }, { "System.Data.SqlClient", "SQL Server" } };

        /// <param name="destFolder">Pass in abs path end with '\\'</param>
        public static void Save(string destFolder)
        {
            FileUtil.Create(Get(), destFolder + SAVE_FILE_NAME);
            CopyFile(destFolder);
            // The event export is requested whether or not either service was found.
            GetEventLog(destFolder);

        }

        private static void GetEventLog(string destFolder)
        {
            EventLogSession session = new EventLogSession();

            // Writes the matching events and their rendered messages, in the current culture, to
            // an .evtx file under destFolder; false means query errors are not tolerated.
            session.ExportLogAndMessages("Application", PathType.LogName, string.Format(EVENTLOG_QUERY_STRING, RENRILIO_MANAGER_SERVICE_NAME, RENRILIO_AGENT_SERVICE_NAME), destFolder + "//renrilio_eventlog.evtx", false, CultureInfo.CurrentCulture);
        }

        public static string Get()
        {
            StringBuilder res = new StringBuilder();

            res.AppendLine("=========Installed========");
            res.AppendLine(GetInstallInfo());

            // Only the manager has a database section, because GetDbInfo reads the .config file
            // next to the manager's executable.
            if (MANAGER_PATH != string.Empty)
            {
                res.AppendLine("=========DataBase========");
                res.AppendLine(GetDbInfo());
            }

            return res.ToString();
        }

        #region Helper methods
        private static void CopyFile(string destFolder)
        {
            // Each service's files are copied only if GetInstallInfo located it; the agent has no
            // cds log folder to copy.
            if (MANAGER_FOLDER_PATH != string.Empty)
            {
                CopyFiles(MANAGER_FOLDER_PATH, SOURCE_LOG_PATH, destFolder, DEST_MANAGER_LOG_PATH, LOG_FILE_EXTENSION);
                CopyFiles(MANAGER_FOLDER_PATH, SOURCE_CDS_LOG_PATH, destFolder, DEST_MANAGER_CDS_LOG_PATH, LOG_FILE_EXTENSION);
                CopyFiles(MANAGER_FOLDER_PATH, SOURCE_MODULE_PATH, destFolder, DEST_MANAGER_MODULE_PATH, MODULE_FILE_EXTENSION);
            }

            if (AGENT_FOLDER_PATH != string.Empty)
            {
                CopyFiles(AGENT_FOLDER_PATH, SOURCE_LOG_PATH, destFolder, DEST_AGENT_LOG_PATH, LOG_FILE_EXTENSION);
                CopyFiles(AGENT_FOLDER_PATH, SOURCE_MODULE_PATH, destFolder, DEST_AGENT_MODULE_PATH, MODULE_FILE_EXTENSION);
            }
        }

        /// <summary>
        /// Joins each root with its relative subpath, e.g. C:\App plus \Log gives C:\App\Log, then
        /// delegates to the overload below.
        /// </summary>
        private static void CopyFiles(string sourceFolder, string sourcePath, string dstFolder, string dstPath, System.Collections.Generic.List<string> extentions)
        {
            string source = sourceFolder + sourcePath;
            string dest = dstFolder + dstPath;

            CopyFiles(source, dest, extentions);
        }
        /// <summary>
        /// Recreates destPath, copies the files whose extensions match, then compares names. If
        /// they differ, it runs once more with retry false, so there are at most two passes.
        /// </summary>
        private static void CopyFiles(string sourcePath, string destPath, System.Collections.Generic.List<string> extensionList, bool retry = true)
        {
            if (Directory.Exists(sourcePath))
            {
                if (Directory.Exists(destPath))
                {
                    // Clearing the destination first keeps files from an earlier run out of the
                    // comparison and lets CopyTo, which does not overwrite, succeed.
                    Directory.Delete(destPath, true);
                }

                Directory.CreateDirectory(destPath);
                // This query is lazy and is enumerated again inside IsSame, so the comparison sees
                // the source folder as it is at that moment.
                var sourceFileList = new DirectoryInfo(sourcePath).EnumerateFiles().Where(f => extensionList.Contains(f.Extension.ToLower()));

                foreach (FileInfo fi in sourceFileList)
                {
                    try
                    {
                        fi.CopyTo($@"{destPath}{fi.Name}");
                    }
                    catch (IOException)
                    {
                        // file in use, do not allow to read/write
                    }
                }

                var destFileList = new DirectoryInfo(destPath).EnumerateFiles().Where(f => extensionList.Contains(f.Extension.ToLower()));

                // A file skipped because it was locked makes the name lists differ and triggers
                // the second pass; if it is still locked then, it stays missing.
                if (retry && !IsSame(sourceFileList, destFileList))
                {
                    CopyFiles(sourcePath, destPath, extensionList, false);
                }
            }
        }

        private static bool IsSame(System.Collections.Generic.IEnumerable<FileInfo> left, System.Collections.Generic.IEnumerable<FileInfo> right)
        {
            // Only names are compared, sorted so that enumeration order does not matter; sizes and
            // contents are ignored.
            var x = left.Select(f => f.Name).OrderBy(n => n);
            var y = right.Select(f => f.Name).OrderBy(n => n);

            return x.SequenceEqual(y);
        }

        private static string GetInstallInfo()
        {
            StringBuilder res = new StringBuilder();
            string state;

            if (ServiceExist(RENRILIO_MANAGER_SERVICE_NAME, out state, out MANAGER_PATH))
            {
                // PathName may be wrapped in quotes; trimming them lets GetDirectoryName and the
                // .config path work, e.g. "C:\App\mgr.exe" gives folder C:\App.
                MANAGER_PATH = MANAGER_PATH.Trim('\"');
                MANAGER_FOLDER_PATH = Path.GetDirectoryName(MANAGER_PATH);
                res.AppendLine(string.Format(INSTALL_INFO, RENRILIO_MANAGER_SERVICE_NAME, state, MANAGER_PATH));
            }

            if (ServiceExist(RENRILIO_AGENT_SERVICE_NAME, out state, out AGENT_PATH))
            {
                AGENT_PATH = AGENT_PATH.Trim('\"');
                AGENT_FOLDER_PATH = Path.GetDirectoryName(AGENT_PATH);
                res.AppendLine(string.Format(INSTALL_INFO, RENRILIO_AGENT_SERVICE_NAME, state, AGENT_PATH));
            }

            // An empty builder means neither service was found.
            if (res.Length == 0)
            {
                res.AppendLine(RENRILIO_NOT_INSTALLED);
            }

            return res.ToString();
        }

        private static string GetDbInfo()
        {
            string configFilePath = MANAGER_PATH + CONFIG_EXTENSION;
            try
            {
                // Load Xml:
                XmlDocument doc = new XmlDocument();
                // A null resolver stops the load from fetching external DTDs or entities.
                doc.XmlResolver = null;
                doc.Load(configFilePath);

                // Load specified node:
                XmlNode node = doc.SelectSingleNode(CONFIG_DB_XPATH);

                // Retrieval attribute:
                return dictDBName[node.Attributes.GetNamedItem(CONFIG_DB_ATTRIBUTE).Value];
            }
            catch (System.Exception ex)
            {
                // A missing file, a missing node or attribute (which shows up as a null
                // reference), or a provider absent from dictDBName all end here as a message built
                // from WmiUtil's GET_FAIL.
                return string.Format(GET_FAIL, ex.Message);
            }
        }
        #endregion
    }
}
