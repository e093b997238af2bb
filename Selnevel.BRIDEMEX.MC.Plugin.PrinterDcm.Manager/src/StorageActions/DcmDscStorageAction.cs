/*
 * Handles Admin or API uploads for the stand-alone DSC setup, chosen by an exact request path: a
 * config XML, or a zip of ssdb or resourcedb folders. A config upload is checked for its devices,
 * its base version and its model data version, then written to App_Data/dsc between a provider
 * Reset and Reload. A zip upload is copied to a temp file and must contain at least one directory
 * matching the pattern set picked by the installed config's version. It is then extracted with
 * every path confined to the target folder, audited, and followed by a Reload. The caller and
 * client are kept in fields so the helpers can write the audit entry.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Text.RegularExpressions;
using System.Net;
using System.Security.Principal;
using Selnevel.BRIDEMEX.MC.Node.Storage;
using Selnevel.BRIDEMEX.MC.Node.Storage.Model;
using Selnevel.BRIDEMEX.MC.Plugin.PrinterDcm.Manager.Dto;
using Selnevel.BRIDEMEX.MC.Plugin.PrinterDcm.Manager.SsDb;
using Selnevel.BRIDEMEX.MC.Plugin.PrinterDcm.Commons.DcmXmlData;
using Selnevel.BRIDEMEX.MC.Manager.WebApp.Libraries;
using ICSharpCode.SharpZipLib.Zip;
using Selnevel.BRIDEMEX.MC.ManagerCore;

namespace Selnevel.BRIDEMEX.MC.Plugin.PrinterDcm.Manager.StorageActions
{
    /// <summary>
    /// Storage action for DSC.
    /// </summary>
    public class DcmDscStorageAction : StorageActionC
    {
        private readonly string INVALID_DATA = "plugin-setting.component.msg.upload.invalid.data";
        private readonly string INVALID_VERSION = "plugin-setting.component.msg.upload.config.invalid.version";
        /// <summary>
        /// These are compared exactly against the request path, and any other path gets 404.
        /// </summary>
        private const string PathConfig = "dsc/config";
        private const string PathSsdb = "dsc/ssdb";
        private const string PathResourceDb = "dsc/resourcedb";
        /// <summary>
        /// All DSC data sits under App_Data/dsc in the application base directory. The temp folder
        /// holds an uploaded zip only while it is checked and extracted.
        /// </summary>
        private static string DscPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "App_Data", "dsc");
        private static string DscConfigFile = "DscStandAloneConfig.xml";
        private static string DscConfigPath = Path.Combine(DscPath, DscConfigFile);
        private static string DscSsdbPath = Path.Combine(DscPath, "ssdb");
        private static string DscResourceDbPath = Path.Combine(DscPath, "resourcedb");
        private static string DscTempPath = Path.Combine(DscPath, "temp");
        /// <summary>
        /// An ssdb directory is 32 hex digits followed by a four-digit subfolder, for example
        /// &lt;32 hex&gt;\0001. The FIPS pattern needs 64 hex digits. Either separator matches,
        /// although names are turned into backslashes before they are tested.
        /// </summary>
        private static readonly Regex SsdbDirName = new Regex(@"^[0-9a-fA-F]{32}(/|\\)[0-9]{4}$", RegexOptions.Compiled);
        private static readonly Regex SsdbDirNameFips = new Regex(@"^[0-9a-fA-F]{64}(/|\\)[0-9]{4}$", RegexOptions.Compiled);
        /// <summary>
        /// A resource db directory is common\&lt;digits&gt; or device_specific\&lt;32 hex&gt;, or
        /// device_specific\&lt;64 hex&gt; for the FIPS set.
        /// </summary>
        private static readonly Regex ResDbDirNameCommon = new Regex(@"^common(/|\\)[0-9]+$", RegexOptions.Compiled);
        private static readonly Regex ResDbDirNameSpecific = new Regex(@"^device_specific(/|\\)[0-9a-fA-F]{32}$", RegexOptions.Compiled);
        private static readonly Regex ResDbDirNameSpecificFips = new Regex(@"^device_specific(/|\\)[0-9a-fA-F]{64}$", RegexOptions.Compiled);
        /// <summary>
        /// The config's base version must be at least 2.0.7, or 2.0.8 when the host runs in FIPS
        /// mode. Version comparison is numeric, so 2.0.10 is above 2.0.8.
        /// </summary>
        private static Version MinimumDscVersion = new Version("2.0.7");
        private static Version MinimumDscVersionInFipsMode = new Version("2.0.8");
        private IPrincipal m_user;
        private string m_client;
        /// <summary>
        /// Zip entry names may begin with these folders. The prefix is removed after lowercasing
        /// and changing '/' to '\', so a zip of the folder and a zip of its contents are both
        /// accepted.
        /// </summary>
        private const string PrefixSsdb = "ssdb\\";
        private const string PrefixResourceDb = "resourcedb\\";

        /// <summary>
        /// Process the storage action.
        /// </summary>
        /// <param name="save">Save file action.</param>
        /// <param name="path">Path user defined.</param>
        /// <param name="fileName">File name.</param>
        /// <param name="stream">File stream.</param>
        /// <param name="user">User.</param>
        /// <param name="client">Client.</param>
        /// <returns>process result.</returns>
        public override object Process(Func<string, string, Stream, StorageFile> save, string path, string fileName, Stream stream, IPrincipal user, string client)
        {
            // The role check runs before the fields are set, so a refused call leaves the stored
            // user unchanged.
            if (!user.IsInRole("Admin") && !user.IsInRole("API"))
            {
                throw new McWebApiException(HttpStatusCode.Forbidden, "do no have access right.");
            }

            m_user = user;
            m_client = client;

            switch (path)
            {
                case PathConfig:
                    return this.ProcessConfig(stream);
                case PathSsdb:
                    return this.ProcessSsdb(stream);
                case PathResourceDb:
                    return this.ProcessResourceDb(stream);
                default:
                    throw new McWebApiException(HttpStatusCode.NotFound, "");
            }
        }

        private object ProcessConfig(Stream stream)
        {
            DscStandAloneConfig p = SsdbProvider.GetConfig(stream);

            // Only the first BaseVersion entry counts. A config with no SupportDevice entries, or
            // with a missing or unparsable base version, is rejected.
            if (p.SupportDevice == null || !p.SupportDevice.Any() ||
                p.BaseVersion == null || !p.BaseVersion.Any() || !Version.TryParse(p.BaseVersion[0], out Version version))
            {
                throw new ArgumentException("");
            }

            // Example: a 2.0.7 config passes normally but fails in FIPS mode, because 2.0.7 <
            // 2.0.8.
            Version dscVersion = Fips.IsInFipsMode() ? MinimumDscVersionInFipsMode : MinimumDscVersion;
            if (version < dscVersion)
            {
                throw new ArgumentException(INVALID_VERSION);
            }

            if (p.ModelDataVersion == null || !p.ModelDataVersion.Any() || string.IsNullOrEmpty(p.ModelDataVersion[0]))
            {
                throw new ArgumentException("");
            }

            // The file is overwritten between Reset and Reload. GetConfig has already read the
            // stream, so it is rewound before copying, which needs a seekable upload stream.
            SsdbProvider.Reset();
            Directory.CreateDirectory(DscPath);
            stream.Seek(0, SeekOrigin.Begin);
            using (FileStream fileStream = File.Create(DscConfigPath))
            {
                stream.CopyTo(fileStream);
            }
            SsdbProvider.Reload();
            Helper.AddAudit(m_client, m_user, "DeviceConfiguration", "UploadDscConfigFile", "dcm", "dcm-ssdb.audit.upload.config", new List<string> { DscConfigFile });
            return "";
        }

        private object ProcessSsdb(Stream stream)
        {
            return this.ProcessDb(stream, this.VerifySsdbZip, this.UnzipSsdb, "UploadDscSsdbFile", "dcm-ssdb.audit.upload.ssdb");
        }

        private object ProcessResourceDb(Stream stream)
        {
            return this.ProcessDb(stream, this.VerifyResourceDbZip, this.UnzipResourceDb, "UploadDscResourceDbFile", "dcm-ssdb.audit.upload.resourcedb");
        }

        private bool VerifySsdbZip(string zip)
        {
            return this.VerifyDbZip(zip, PrefixSsdb, SsdbDirName.IsMatch, SsdbDirNameFips.IsMatch);
        }

        private bool VerifyResourceDbZip(string zip)
        {
            return this.VerifyDbZip(zip, PrefixResourceDb,
                name => ResDbDirNameCommon.IsMatch(name) || ResDbDirNameSpecific.IsMatch(name),
                name => ResDbDirNameCommon.IsMatch(name) || ResDbDirNameSpecificFips.IsMatch(name));
        }

        private List<string> UnzipSsdb(string zip)
        {
            return this.UnzipDb(zip, PrefixSsdb, DscSsdbPath);
        }

        private List<string> UnzipResourceDb(string zip)
        {
            return this.UnzipDb(zip, PrefixResourceDb, DscResourceDbPath);
        }

        /// <summary>
        /// The GUID file name keeps concurrent uploads apart. The finally block deletes the temp
        /// zip whether verification, extraction or auditing fails. The directory names returned by
        /// the unzipper become the audit details.
        /// </summary>
        private object ProcessDb(Stream stream, Func<string, bool> verifier, Func<string, List<string>> unzipper, string auditaction, string auditkey)
        {
            Directory.CreateDirectory(DscTempPath);
            string tempPath = Path.Combine(DscTempPath, Guid.NewGuid().ToString() + ".zip");
            stream.Seek(0, SeekOrigin.Begin);
            try
            {
                using (FileStream fileStream = File.Create(tempPath))
                {
                    stream.CopyTo(fileStream);                  
                }

                // Checking happens before anything is extracted, so a rejected zip leaves the ssdb
                // and resourcedb folders untouched.
                if (!verifier(tempPath))
                {
                    throw new ArgumentException(this.INVALID_DATA);
                }

                List<string> l = unzipper(tempPath);
                Helper.AddAudit(m_client, m_user, "DeviceConfiguration", auditaction, "dcm", auditkey, l);
                SsdbProvider.Reload();
            }
            finally
            {
                File.Delete(tempPath);
            }

            return null;
        }

        /// <summary>
        /// With no installed config every zip is rejected, so the config has to be uploaded first.
        /// The second name check is used when the installed config's base version is 2.0.8 or
        /// higher, whether or not the host is currently in FIPS mode.
        /// </summary>
        private bool VerifyDbZip(string zip, string prefix, Func<string, bool> nameVerifier1, Func<string, bool> nameVerifier2)
        {
            Func<string, bool> func = nameVerifier1;
            if (!File.Exists(DscConfigPath))
            {
                return false;
            }
            else
            {
                using (FileStream fileStream = File.OpenRead(DscConfigPath))
                {
                    DscStandAloneConfig config = SsdbProvider.GetConfig(fileStream);
                    if (config != null && config.BaseVersion != null && config.BaseVersion.Any() &&
                        Version.TryParse(config.BaseVersion[0], out Version version) && version >= MinimumDscVersionInFipsMode)
                    {
                        func = nameVerifier2;
                    }
                }
            }

            // Any read error, such as an upload that is not a zip, makes the check return false
            // instead of throwing.
            try
            {
                List<string> l = new List<string>();
                using (ZipInputStream s = new ZipInputStream(File.OpenRead(zip)))
                {
                    ZipEntry e;
                    while ((e = s.GetNextEntry()) != null)
                    {
                        // Only directory entries are looked at. A zip that lists files but has no
                        // explicit directory entries therefore fails the check.
                        if (e.IsDirectory)
                        {
                            // Example: "SSDB/<32 hex>/0001/" becomes "ssdb\<32 hex>\0001", loses
                            // the "ssdb\" prefix, and matches as "<32 hex>\0001".
                            string name = e.Name.ToLowerInvariant().Replace('/', '\\').TrimEnd('\\');

                            name = name.StartsWith(prefix) ? name.Substring(prefix.Length) : name;
                            if (func(name))
                            {
                                l.Add(name);
                            }
                        }
                    }
                }

                // One matching directory is enough, and entries that do not match do not cause a
                // rejection.
                return l.Any();
            }
            catch (Exception)
            {
                return false;
            }
        }

        private List<string> UnzipDb(string zip, string prefix, string folder)
        {
            using (ZipInputStream s = new ZipInputStream(File.OpenRead(zip)))
            {
                ZipEntry e;
                List<string> result = new List<string>();
                while ((e = s.GetNextEntry()) != null)
                {
                    // Unlike the check, the trailing separator is kept here. The prefix folder
                    // itself, "ssdb/", therefore becomes an empty name and is skipped.
                    string name = e.Name.ToLowerInvariant().Replace('/', '\\');
                    name = name.StartsWith(prefix) ? name.Substring(prefix.Length) : name;

                    if (name.Length != 0)
                    {
                        if (e.IsDirectory)
                        {
                            Directory.CreateDirectory(this.GetPathInFolder(folder, name));
                            // Only names that match the 32-hex ssdb pattern after trimming go into
                            // the list used for the audit, and they keep their trailing backslash.
                            if (SsdbDirName.IsMatch(name.TrimEnd('\\')))
                            {
                                result.Add(name);
                            }

                        }
                        else if (e.IsFile)
                        {
                            string filePath = this.GetPathInFolder(folder, name);
                            // A zip may list a file without its directory entry, so the parent
                            // folder is created here too.
                            string dirPath = Path.GetDirectoryName(name);
                            if (dirPath.Length > 0)
                            {
                                Directory.CreateDirectory(this.GetPathInFolder(folder, dirPath));
                            }

                            using (FileStream f = File.Create(filePath))
                            {
                                // The current entry is copied in 2 KB chunks, and Read returns 0
                                // at the end of that entry.
                                byte[] data = new byte[2048];
                                int count;
                                while ((count = s.Read(data, 0, data.Length)) > 0)
                                {
                                    f.Write(data, 0, count);
                                }
                            }
                        }
                    }
                }

                return result;
            }
        }

        /// <summary>
        /// Resolves name under folder and rejects any result outside it. For example, folder …\ssdb
        /// with name ..\x resolves to …\x, which does not start with …\ssdb\ and so throws. The
        /// added separator stops a sibling such as ssdb2 from passing the prefix test.
        /// </summary>
        private string GetPathInFolder(string folder, string name)
        {
            string root = Path.GetFullPath(folder).TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
            string target = Path.GetFullPath(Path.Combine(folder, name));
            if (!target.StartsWith(root, StringComparison.OrdinalIgnoreCase))
            {
                throw new ArgumentException(this.INVALID_DATA);
            }

            return target;
        }
    }
}
