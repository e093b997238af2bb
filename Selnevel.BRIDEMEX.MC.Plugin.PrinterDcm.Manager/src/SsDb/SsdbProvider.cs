/*
 * Serves a printer device's setting metadata, localized display text and value-to-text conversion
 * from databases under App_Data/dsc that are opened with derived passwords. A static
 * DscStandAloneConfig, read from DscStandAloneConfig.xml and swapped by Reload or Reset, lists
 * supported and convertible devices, and the static helpers answer questions about it. Each
 * instance resolves a device id through that config to a hashed folder plus a firmware subfolder,
 * and derives PBKDF2 passwords for the SSDB and resource databases. Resource text is built once
 * per instance and reused to localize values and to turn raw values into text through aliases or
 * through plain, sub-type or struct converters. SsdbDbAccessorWrapper keeps one accessor open for
 * repeated conversions.
 */
using Selnevel.BRIDEMEX.MC.Commons.ConfigProvider;
using Selnevel.BRIDEMEX.MC.Commons.ReflectionUtils;
using Selnevel.BRIDEMEX.MC.Core;
using Selnevel.BRIDEMEX.MC.ManagerCore;
using Selnevel.BRIDEMEX.MC.PlatformManager;
using Selnevel.BRIDEMEX.MC.Plugin.PrinterDcm.Commons.DcmData.Decrypt.Cipher;
using Selnevel.BRIDEMEX.MC.Plugin.PrinterDcm.Commons.DcmXmlData;
using Selnevel.BRIDEMEX.MC.Plugin.PrinterDcm.Commons.Utils;
using Selnevel.BRIDEMEX.MC.Plugin.PrinterDcm.Manager.SsDb.DbModel;
using Selnevel.BRIDEMEX.MC.Plugin.PrinterDcm.Manager.SsDb.SubConverters;
using Selnevel.BRIDEMEX.MC.Plugin.PrinterDcm.Manager.SsDb.ValueConverters;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using NLog;

namespace Selnevel.BRIDEMEX.MC.Plugin.PrinterDcm.Manager.SsDb
{
    public class SsdbProvider
    {
        private static string DscPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "App_Data", "dsc");
        private static string SsdbPath = Path.Combine(DscPath, "ssdb");
        private static string CommonResourceDbPath = Path.Combine(DscPath, "resourcedb", "common");
        private static string SpecificResourceDbPath = Path.Combine(DscPath, "resourcedb", "device_specific");
        /// <summary>
        /// Region passed to GetResourceReplaces; "eu" when the config has no destination entry.
        /// </summary>
        private static readonly string Destination = new JsonConfigProvider().GetConfig("destination") ?? "eu";
        /// <summary>
        /// Applied in order by Correction. "-\\n" must come before "\\n" so that a hyphen followed
        /// by a literal backslash-n joins the two parts: "Auto-\\nmatic" becomes "Automatic". The
        /// Japanese table then drops any remaining breaks.
        /// </summary>
        private static readonly string[][] Corrections_Ja = new string[][]
            {
                new string[] { "＜", "" },
                new string[] { "＞", "" },
                new string[] { "-\\n", "" },
                new string[] { "\\n", "" },
                new string[] { "！", "R" },
                new string[] { "｜", ">" },
            };
        /// <summary>
        /// Same order as the Japanese table but with ASCII characters, and "\\n" becomes a space,
        /// so "Paper\\nSize" becomes "Paper Size".
        /// </summary>
        private static readonly string[][] Corrections_Latin = new string[][]
            {
                new string[] { "<", "" },
                new string[] { ">", "" },
                new string[] { "-\\n", "" },
                new string[] { "\\n", " " },
                new string[] { "!", "R" },
                new string[] { "|", ">" },
            };

        /// <summary>
        /// Minimum BaseVersion for a DSC to count as FIPS-enabled. Such a DSC gets SHA-256 folder
        /// hashes and its config is accepted while FIPS mode is on.
        /// </summary>
        private static Version FipsEnabledDscVersion = new Version("2.0.8");
        /// <summary>
        /// Firmware-specific SSDB folder, or null when the device is unknown or its folder is
        /// absent; IsValid depends only on this field.
        /// </summary>
        private readonly string m_directory;
        private readonly string m_commonResDirectory;
        private readonly string m_specificResDirectory;
        private readonly SupportDeviceInfo m_device;
        private readonly string m_ssdbPassword;
        private readonly string m_resourcePassword;
        private string SsdbDbPath
        {
            get { return (m_directory == null) ? null : Path.Combine(m_directory, "ssdb.db"); }
        }
        /// <summary>
        /// Language codes taken from lang_*.db file names; empty when m_directory is null.
        /// </summary>
        private readonly IList<string> m_languages;
        /// <summary>
        /// Filled by the first GetResources call.
        /// </summary>
        private IDictionary<string, string> m_resources;

        // resources
        private static readonly int DID_CPCAVERSION_CHAR_COUNT = 4;
        private static readonly string PBKDF2_SSDB_DECRYPTKEY_PASSWORD = @"<SSDB_DECRYPTKEY_PASSWORD>";
        private static readonly int PBKDF2_SSDB_DECRYPTKEY_ITERATIONS = 1000;
        private static readonly int PBKDF2_SSDB_DECRYPTKEY_KEYLENGTH = 256;
        private static readonly string PBKDF2_RESOURCEDB_DECRYPTKEY_PASSWORD = @"<RESOURCEDB_DECRYPTKEY_PASSWORD>";
        private static readonly string[] PASSPHRASE_REPLACE_CHAR = {".", "-" };

        /// <summary>
        /// Declared after DscPath and FipsEnabledDscVersion because static initializers run in text
        /// order and GetConfig reads both. Placed above them, it would read them before they are
        /// set.
        /// </summary>
        private static DscStandAloneConfig s_config = GetConfig(Path.Combine(DscPath, "DscStandAloneConfig.xml"));

        public bool IsValid
        {
            get { return m_directory != null; }
        }

        public static void Reload()
        {
            s_config = GetConfig(Path.Combine(DscPath, "DscStandAloneConfig.xml"));
        }

        /// <summary>
        /// Deletes the config file and both database trees, ignoring ones already gone. It then
        /// reloads, so s_config falls back to the empty default built by GetConfig.
        /// </summary>
        public static void Reset()
        {
            try
            {
                // File.Delete does not throw for a missing file; the catch covers I/O errors such
                // as a locked file.
                File.Delete(Path.Combine(DscPath, "DscStandAloneConfig.xml"));
            }
            catch (IOException) { }
            try
            {
                // A missing folder raises DirectoryNotFoundException, which is ignored; any other
                // error propagates.
                Directory.Delete(Path.Combine(DscPath, "ssdb"), true);
            }
            catch (DirectoryNotFoundException) { }
            try
            {
                Directory.Delete(Path.Combine(DscPath, "resourcedb"), true);
            }
            catch (DirectoryNotFoundException) { }

            Reload();
        }

        public static string GetModelDataVersion()
        {
            // The empty default config holds one empty string, so this also returns "" in that
            // case.
            return (s_config != null && s_config.ModelDataVersion != null && s_config.ModelDataVersion.Any()) ?
                s_config.ModelDataVersion[0] :
                "";
        }
        public static string GetSupportRegion()
        {
            return (s_config != null && s_config.SupportRegion != null && s_config.SupportRegion.Any()) ?
                s_config.SupportRegion[0] :
                "";
        }

        public static string[] GetSupportProductNames()
        {
            return s_config.SupportDevice.Select(d => d.Name).ToArray();
        }

        public static string[] GetSupportDeviceIds()
        {
            // Supported ids come first, then every ConvertID from the convert list; duplicates are
            // kept.
            var ids = s_config.SupportDevice.Select(d => d.DeviceID).ToList();
            ids.AddRange(s_config.ConvertDevice.Select(c => c.ConvertID));
            return ids.ToArray();
        }

        public static string[] GetSsdbDirs()
        {
            // Relative paths of the form hash/firmware, where the hash is the MD5 or SHA-256 hex
            // of the device id as chosen by GetHashString.
            return s_config.SupportDevice.Select(d => Path.Combine(GetHashString(d.DeviceID), d.FirmVersion)).ToArray();
        }

        /// <summary>
        /// Returns the hash folder names the config expects but that are absent under SsdbPath,
        /// sorted. Only the hash level is compared, not the firmware subfolder. List.Remove drops
        /// one entry per folder found, so if two devices share a hash only one copy is removed.
        /// </summary>
        public static string[] GetMissingSsdbs()
        {
            if (!GetSupportProductNames().Any())
            {
                return new string[0];
            }

            var dirs = Directory.Exists(SsdbPath) ? Directory.GetDirectories(SsdbPath).Select(d => Path.GetFileName(d)) : new string[0];
            var dirs_ = GetSsdbDirs().Select(d => Path.GetDirectoryName(d)).ToList();
            foreach (var dir in dirs)
            {
                dirs_.Remove(dir);
            }

            dirs_.Sort();

            return dirs_.ToArray();
        }

        public static bool ResourceDbExists()
        {
            return s_config.SupportDevice.Any() && Directory.Exists(CommonResourceDbPath);
        }

        /// <summary>
        /// Builds the dictionary only on the first call and returns that same instance afterwards,
        /// so a later call with another lang still gets the first language's text.
        /// </summary>
        public IDictionary<string, string> GetResources(string lang)
        {
            if (m_resources == null)
            {
                m_resources = _GetResources(lang);
            }
            return m_resources;
        }
        /// <summary>
        /// Starts from the SSDB's own texts, corrected as "en". It then overlays the best matching
        /// language database and applies destination-specific replacements. An invalid provider
        /// gets an empty dictionary. ToDictionary throws if the SSDB lists a ResourceIdName twice.
        /// </summary>
        public IDictionary<string, string> _GetResources(string lang)
        {
            if (!IsValid)
            {
                return new Dictionary<string, string>();
            }

            IDictionary<string, string> dict;
            IDictionary<string, string> replaces;
            using (var ssdb = new DbAccessor(SsdbDbPath, m_ssdbPassword))
            {
                dict = ssdb.GetResources().ToDictionary(r => r.ResourceIdName, r => Correction(r.DispMessage, "en"));
                replaces = ssdb.GetResourceReplaces(Destination);
            }

            // Picks the first known code that is a prefix of lang, so "ja-JP" matches "ja". With
            // no match, only the SSDB texts remain.
            string _lang = m_languages.FirstOrDefault(l => lang.StartsWith(l));
            if (_lang != null)
            {
                // The device-specific database, under the hashed id, takes precedence over the
                // common one for the resource DB version.
                var path = Path.Combine(m_specificResDirectory, "lang_" + _lang + ".db");
                if (!File.Exists(path))
                {
                    path = Path.Combine(m_commonResDirectory, "lang_" + _lang + ".db");
                }

                using (var res = new DbAccessor(path, m_resourcePassword))
                {
                    res.GetResources().ToList().ForEach(r => dict[r.ResourceIdName] = Correction(r.DispMessage, _lang));
                }
            }

            // Each replace copies the text of its value id onto its key id; pairs whose ids are
            // not both present are skipped. This runs after the language overlay, so the copied
            // texts are already localized.
            foreach (var replace in replaces)
            {
                if (dict.ContainsKey(replace.Key) && dict.ContainsKey(replace.Value))
                {
                    dict[replace.Key] = dict[replace.Value];
                }
            }

            return dict;
        }

        /// <summary>
        /// For charasters which unable to be parsed in XML
        /// </summary>
        /// <param name="original"></param>
        /// <returns></returns>
        private static string Correction(string original, string lang)
        {
            // Any lang other than exactly "ja" uses the Latin table. _GetResources passes the
            // matched short code, not the caller's full tag.
            var corrections = lang == "ja" ? Corrections_Ja : Corrections_Latin;
            var replaced = original;
            foreach (var cor in corrections)
            {
                replaced = replaced.Replace(cor[0], cor[1]);
            }
            return replaced;
        }

        public IDictionary<string, ValueWithKeyPath> GetValues(string lang)
        {
            if (!IsValid)
            {
                return new Dictionary<string, ValueWithKeyPath>();
            }

            IDictionary<string, string> dict = GetResources(lang);
            using (var ssdb = new DbAccessor(SsdbDbPath, m_ssdbPassword))
            {
                // Resource id paths are replaced with localized texts; ToDictionary throws on a
                // repeated ConfigmanKeyPath.
                return ssdb.GetValues()
                    .Select(v => v.LocalizeResourceIdNamePath(dict))
                    .ToDictionary(v => v.ConfigmanKeyPath, v => v);
            }
        }

        public ValueWithKeyPath GetValue(string path, string lang)
        {
            if (!IsValid)
            {
                return null;
            }

            IDictionary<string, string> dict = GetResources(lang);
            using (var ssdb = new DbAccessor(SsdbDbPath, m_ssdbPassword))
            {
                // Null when the path is not in the SSDB.
                return ssdb.GetValue(path)?.LocalizeResourceIdNamePath(dict);
            }
        }

        private IDictionary<string, string> GetAliases(string path, string lang, DbAccessor db)
        {
            return GetAliases(path, GetResources(lang), db);
        }

        private IDictionary<string, string> GetAliases(string path, IDictionary<string, string> dict, DbAccessor db)
        {
            // In case of struct, the aliases may not be case consistent.
            return db.GetAliases(path).ToDictionary(a => BinaryKeyToUpper(a.Key), a =>
            {
                string v;
                return dict.TryGetValue(a.Value, out v) ? v : a.Key;
            });
        }

        public static string BinaryKeyToUpper(string key)
        {
            if (!DcmElement.HexStrRegex.IsMatch(key))
            {
                return key;
            }
            return key.ToUpperInvariant();
        }

        private IList<string> GetLanguages()
        {
            // The set holds full paths, so a language present in both folders appears twice in the
            // result; GetResources uses only the first match.
            var files = new HashSet<string>(Directory.Exists(m_commonResDirectory) ? Directory.GetFiles(m_commonResDirectory, "lang_*.db") : new string[0]);
            if (Directory.Exists(m_specificResDirectory))
            {
                foreach (var file in Directory.GetFiles(m_specificResDirectory, "lang_*.db"))
                {
                    files.Add(file);
                }
            }
            return files.Select(f => Path.GetFileNameWithoutExtension(f)).Aggregate(new List<string>(), (l, f) =>
             {
                 // Drops the "lang_" prefix: lang_ja.db yields "ja".
                 l.Add(f.Substring(5));
                 return l;
             });
        }

        /// <summary>
        /// Any read or parse failure, or FIPS mode with a config below FipsEnabledDscVersion,
        /// yields an empty config whose region and model data version are single empty strings.
        /// Callers then see empty lists instead of null.
        /// </summary>
        private static DscStandAloneConfig GetConfig(string path)
        {
            try
            {
                using (var reader = new StreamReader(path))
                {
                    var config = new System.Xml.Serialization.XmlSerializer(typeof(DscStandAloneConfig)).Deserialize(reader) as DscStandAloneConfig;
                    // FIPS on, raw dsc, returns dummy
                    if (config != null && (!Fips.IsInFipsMode() || IsFipsEnabledDsc(config))) return config;
                }
            }
            catch { }

            return new DscStandAloneConfig { SupportDevice = new SupportDeviceInfo[] { }, ConvertDevice = new ConvertDeviceInfo[] { }, SupportRegion = new string[] { "" }, ModelDataVersion = new string[] { "" } };
        }

        public static DscStandAloneConfig GetConfig(Stream stream)
        {
            try
            {
                // Unlike the path overload, this applies no FIPS check.
                return new System.Xml.Serialization.XmlSerializer(typeof(DscStandAloneConfig)).Deserialize(stream) as DscStandAloneConfig;
            }
            catch
            {
                return new DscStandAloneConfig { SupportDevice = new SupportDeviceInfo[] { }, ConvertDevice = new ConvertDeviceInfo[] { }, SupportRegion = new string[] { "" }, ModelDataVersion = new string[] { "" } };
            }
        }

        public static bool IsFipsEnabledDsc()
        {
            return IsFipsEnabledDsc(s_config);
        }

        public static bool IsFipsEnabledDsc(DscStandAloneConfig config)
        {
            // Only the first BaseVersion entry counts: "2.0.10" passes, while "2.0.7" or a
            // non-numeric string fails.
            if (config == null || config.BaseVersion == null || !config.BaseVersion.Any()) return false;
            Version ver;
            return Version.TryParse(config.BaseVersion[0], out ver) && ver >= FipsEnabledDscVersion;
        }

        private static string GetHashString(string deviceId, Func<HashAlgorithm> createHashProvider)
        {
            try
            {
                using (var provider = createHashProvider())
                {
                    // Lower-case hex with two characters per byte, giving 32 characters for MD5
                    // and 64 for SHA-256. Any exception, including one from the provider factory,
                    // returns null.
                    return provider.ComputeHash(Encoding.UTF8.GetBytes(deviceId)).Aggregate(new StringBuilder(), (sb, b) => sb.Append(b.ToString("x2"))).ToString();
                }
            }
            catch { return null; }
        }

        private static string GetHashString(string deviceId)
        {
            // Depends on the currently loaded s_config, so folder names change when Reload brings
            // in a config with another BaseVersion.
            return IsFipsEnabledDsc() ? GetHashString(deviceId, () => new SHA256CryptoServiceProvider()) : GetHashString(deviceId, () => new MD5CryptoServiceProvider());
        }

        public static string GetProductName(string deviceId)
        {
            var device = GetSupportDevice(deviceId);
            return (device != null) ? device.Name : "";
        }


        public static string[] GetCompatibleDeviceIds(string deviceId)
        {
            // Adds both ends of each convert pair that touches deviceId, one level deep only, and
            // sorts with the default string comparer. deviceId itself is always included.
            var ids = new HashSet<string> { deviceId };
            if (s_config != null)
            {
                foreach (var convertInfo in s_config.ConvertDevice)
                {
                    if (convertInfo.TargetID == deviceId || convertInfo.ConvertID == deviceId)
                    {
                        ids.Add(convertInfo.TargetID);
                        ids.Add(convertInfo.ConvertID);
                    }
                }
            }
            return ids.OrderBy(s => s).ToArray();
        }

        private static SupportDeviceInfo GetSupportDevice(string deviceId)
        {
            if (s_config == null) return null;

            // A TargetID is redirected once to its ConvertID before the supported-device lookup;
            // ids that are not targets are looked up directly.
            var convertInfo = s_config.ConvertDevice.FirstOrDefault(c => c.TargetID == deviceId);
            var ids = (convertInfo != null) ? convertInfo.ConvertID : deviceId;
            var device = s_config.SupportDevice.FirstOrDefault(d => d.DeviceID == ids);
            return device;
        }

        /// <summary>
        /// An unknown device leaves every field null and IsValid false. A known device whose
        /// firmware folder is missing still gets resource paths and passwords, but IsValid is
        /// false.
        /// </summary>
        public SsdbProvider(string deviceId)
        {
            m_device = GetSupportDevice(deviceId);
            if (m_device != null)
            {
                var hash = GetHashString(m_device.DeviceID);
                var dir = Path.Combine(SsdbPath, hash, m_device.FirmVersion);
                m_directory = Directory.Exists(dir) ? dir : null;

                // The common resource folder is named by ResourceDBVersion without dots and
                // dashes: "1.2-3" becomes "123".
                m_commonResDirectory = Path.Combine(CommonResourceDbPath, RemoveChars(m_device.ResourceDBVersion, PASSPHRASE_REPLACE_CHAR));
                m_specificResDirectory = Path.Combine(SpecificResourceDbPath, hash);

                // Uses the id as passed in, which may be a convert TargetID, not
                // m_device.DeviceID.
                m_ssdbPassword = GetSsdbDecryptKey(deviceId, m_device.SSDBVersion);
                m_resourcePassword = GetResourceDbDecryptKey(m_device.ResourceDBVersion);

                m_languages = (m_directory != null) ? GetLanguages() : new List<string>();
            }
            else
            {
                m_directory = null;
            }
        }


        #region decrypt key
        #region ssdb
        public static string GetSsdbDecryptKey(string deviceId, string ssdbVer)
        {
            // A trailing dash plus four hex digits marks a suffix. Only the four digits are cut,
            // and CreateSalt later strips the dash: "1234-ABCD-0102" becomes "1234-ABCD-", then
            // "1234ABCD" in the salt.
            var did = Regex.Match(deviceId, "-[0-9A-Fa-f]{4}$").Success ?
                deviceId.Substring(0, deviceId.Length - DID_CPCAVERSION_CHAR_COUNT) :
                deviceId;
            return GetDbDecryptKey(
                PBKDF2_SSDB_DECRYPTKEY_PASSWORD,
                CreateSalt(did, ssdbVer)
                );
        }
        #endregion

        #region resource
        public static string GetResourceDbDecryptKey(string resdbver)
        {
            // The salt pairs the SSDB password constant with the resource DB version, so this key
            // depends only on that version.
            return GetDbDecryptKey(
                PBKDF2_RESOURCEDB_DECRYPTKEY_PASSWORD,
                CreateSalt(PBKDF2_SSDB_DECRYPTKEY_PASSWORD, resdbver)
                );
        }
        #endregion

        private static string GetDbDecryptKey(string password, byte[] salt)
        {
            // get key
            var keyBytes = PBKDF2.GetBytes(password, salt, PBKDF2_SSDB_DECRYPTKEY_ITERATIONS, PBKDF2_SSDB_DECRYPTKEY_KEYLENGTH);

            // upper string format
            return keyBytes.Aggregate(new StringBuilder(), (sb, key) =>
                sb.Append(key.ToString("X2"))).ToString();
        }

        /// <summary>
        /// Builds hex text and parses it into bytes: each version digit becomes two hex digits,
        /// then the device id is appended as hex. Version "1.2" with id "AB-CD" gives "0102ABCD",
        /// which is bytes 01 02 AB CD. A non-digit version character makes int.Parse throw. An id
        /// leaving odd length or non-hex characters makes Substring or Convert.ToByte throw.
        /// </summary>
        private static byte[] CreateSalt(string deviceId, string dbVersion)
        {
            dbVersion = RemoveChars(dbVersion, PASSPHRASE_REPLACE_CHAR);
            deviceId = RemoveChars(deviceId, PASSPHRASE_REPLACE_CHAR);

            var sb = new StringBuilder();
            foreach (var i in dbVersion)
            {
                sb.Append(int.Parse(i.ToString()).ToString("X2"));
            }
            sb.Append(deviceId);

            var hex = sb.ToString();
            return Enumerable.Range(0, hex.Length).Where(x => x % 2 == 0).Select(x => Convert.ToByte(hex.Substring(x, 2), 16)).ToArray();
        }

        private static string RemoveChars(string s, string[] chars)
        {
            foreach (var c in chars)
            {
                s = s.Replace(c, string.Empty);
            }

            return s;
        }
        #endregion


        #region converter
        /// <summary>
        /// Opens a DbAccessor for one conversion; changes that struct handling makes to value are
        /// discarded.
        /// </summary>
        public string GetValueString(string path, string value, string lang)
        {
            using (var ssdb = new DbAccessor(SsdbDbPath, m_ssdbPassword))
            {
                return GetValueString(path, ref value, lang, ssdb);
            }
        }

        /// <summary>
        /// Value aliases take priority: when a path has any, the aliased label is returned, or the
        /// raw value unchanged if it is not listed. Otherwise the SSDB value's types select a
        /// converter, and unknown paths give null. value is passed by ref because struct conversion
        /// rewrites it.
        /// </summary>
        internal string GetValueString(string path, ref string value, string lang, DbAccessor db)
        {
            var valueLabels = GetAliases(path, lang, db);
            if (valueLabels.Any())
            {
                string sv;
                if (valueLabels.TryGetValue(BinaryKeyToUpper(value), out sv))
                {
                    return sv;
                }
                return value;
            }
            else
            {
                var ssdbValue = db.GetValue(path);
                if (ssdbValue == null)
                {
                    return null;
                }
                else if (string.IsNullOrEmpty(ssdbValue.SubValueType))
                {
                    return ValueConverter.GetConverter(ssdbValue.ValueType).Convert(value);
                }
                else if (ssdbValue.SubValueType == "struct" || (ssdbValue.SubValueType == "bit" && ssdbValue.StructID != 0))
                {
                    return ConvertStructure(ref value, lang, db, ssdbValue);
                }
                else
                {
                    return SubValueConverter.GetConverter(ssdbValue.SubValueType).Convert(value);
                }
            }
        }

        /// <summary>
        /// Returns null when the hooker's PreHook drops the value or the struct yields no items.
        /// Otherwise the items are joined with a literal backslash-n, the same two-character break
        /// that Correction handles.
        /// </summary>
        private string ConvertStructure(ref string value, string lang, DbAccessor db, ValueWithKeyPath ssdbValue)
        {
            // uRange must be rebuilt the odd byte.
            if (ssdbValue.ValueType == "uRange")
            {
                // Decimal text becomes the ushort's bytes in BitConverter's order, rendered by
                // StructConverter.ToHexString; "258" gives bytes 02 01 on a little-endian machine.
                // DefaultInitValue on this fetched ssdbValue is rewritten the same way.
                value = StructConverter.ToHexString(BitConverter.GetBytes(ushort.Parse(value)));
                if (!String.IsNullOrEmpty(ssdbValue.DefaultInitValue))
                {
                    ssdbValue.DefaultInitValue = StructConverter.ToHexString(BitConverter.GetBytes(ushort.Parse(ssdbValue.DefaultInitValue)));
                }
            }
            var structConverter = new StructConverter();
            // The hooker is chosen by StructID and wraps the generic StructConverter with steps
            // before and after it.
            var hooker = StructDetailHooker.GetConverter(ssdbValue.StructID);
            value = hooker.PreHook(value);
            if (value == null)
            {
                return null;
            }
            var converted = hooker.PostHook(structConverter.Convert(value, ssdbValue.StructID, db, GetResources(lang)));
            if (converted == null || !converted.Any())
            {
                return null;
            }
            return string.Join("\\n", converted.Select(v => v.ToString()));
        }
        #endregion

        private DbAccessor CreateDbAccessor()
        {
            return new DbAccessor(SsdbDbPath, m_ssdbPassword);
        }

        /// <summary>
        /// Keeps one DbAccessor open so that many GetValueString calls share it; disposing the
        /// wrapper closes it. For a provider that is not valid both fields stay null, so callers
        /// must check IsValid before converting.
        /// </summary>
        public class SsdbDbAccessorWrapper : IDisposable
        {
            readonly SsdbProvider m_provider;
            readonly DbAccessor m_ssdb;

            public SsdbDbAccessorWrapper(SsdbProvider provider)
            {
                if (provider.IsValid)
                {
                    m_provider = provider;
                    m_ssdb = provider.CreateDbAccessor();
                }
            }


            #region converter
            public string GetValueString(string path, string value, string lang)
            {
                return m_provider.GetValueString(path, ref value, lang, m_ssdb);
            }
            #endregion

            #region IDisposable Support
            private bool disposedValue = false;

            /// <summary>
            /// disposedValue makes repeated Dispose calls do nothing.
            /// </summary>
            protected virtual void Dispose(bool disposing)
            {
                if (!disposedValue)
                {
                    if (disposing)
                    {
                        m_ssdb?.Dispose();
                    }

                    disposedValue = true;
                }
            }

            public void Dispose()
            {
                Dispose(true);
                GC.SuppressFinalize(this);
            }
            #endregion
        }
    }
}
