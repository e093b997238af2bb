/*
 * Reads the command catalog from resource/dcm_commands.json once per process and analyzes a loaded
 * DCM XML document against it. CreateAnalyzer classifies the document with GetDeviceType and
 * returns the matching platform subclass. AnalyseDCMFile then lets that subclass read
 * target_groups and turn the listed names into CommandId, which FileCommandIDs exposes and which
 * stays 0 when nothing matched. CheckPassword and GetDeviceSpecId read the same document directly,
 * and all static members share the catalog in CommandsConfig.
 */
using System;
using Selnevel.BRIDEMEX.MC.Plugin.PrinterDcm.DTO.MA;
using Newtonsoft.Json;
using System.IO;
using System.Linq;
using System.Xml;
using Selnevel.BRIDEMEX.MC.Plugin.PrinterDcm.Commons.DcmData;
using Selnevel.BRIDEMEX.MC.Plugin.PrinterDcm.Commons.DcmData.Decrypt;
using System.Collections.Generic;

namespace Selnevel.BRIDEMEX.MC.Plugin.PrinterDcm.Commons.DcmXmlData
{
    /// <summary>
    /// Shape of dcm_commands.json. Commands maps a platform name, and also the key "Base", to a
    /// table of command names and their numeric values.
    /// </summary>
    public class DcmCommandConfig
    {
        [JsonProperty(PropertyName = "backupCommands")]
        public ICollection<string> BackupCommands { get; set; }

        [JsonProperty(PropertyName = "integrations")]
        public IDictionary<string, string[]> Integrations { get; set; }

        [JsonProperty(PropertyName = "commands")]
        public IDictionary<string, IDictionary<string, long>> Commands { get; set; }
    }

    /// <summary>
    /// ファイルの導入クラス 
    /// </summary>
    public abstract class DcmXmlDataAnalyzerBase
    {
        #region properties
        protected const string TAG_COMPACT = "compact";
        protected const string TAG_SFP = "sfp";

        public abstract string Platform { get; }
        #endregion

        #region properties and data
        /// <summary>
        /// Any failure to read or parse the file, including a missing file, is swallowed. The
        /// result is then a config whose three properties are all null, so callers must expect null
        /// collections.
        /// </summary>
        private static DcmCommandConfig FromFile(string path)
        {
            DcmCommandConfig config;
            try
            {
                var rslt = File.ReadAllText(path);
                config = JsonConvert.DeserializeObject<DcmCommandConfig>(rslt);
            }
            catch
            {
                config = new DcmCommandConfig();
            }
            return config;
        }

        /// <summary>
        /// Returns the list as loaded, which is null when the file could not be read or has no
        /// backupCommands entry.
        /// </summary>
        public static ICollection<string> BackupCommands()
        {
            return CommandsConfig.BackupCommands;
        }

        /// <summary>
        /// Inverts the Base table so each numeric value maps back to its command name; for example
        /// {"a": 2} becomes {2: "a"}. Two names with the same value make ToDictionary throw
        /// ArgumentException, and a config without a Base entry throws KeyNotFoundException.
        /// </summary>
        private static Dictionary<long, string> DCMAllCommandDic()
        {
            if (CommandsConfig.Commands == null)
            {
                return new Dictionary<long, string>();
            }

            return CommandsConfig.Commands["Base"].
                ToDictionary(pair => pair.Value, pair => pair.Key);
        }

        protected const string TAGTARGETGROUPS = "target_groups";
        protected const string TAGDCMSETTINGS = "dcm_settings";
        protected const string TAGDEVICEID = "device_id";
        
        /// <summary>
        /// 解析の状態を示す識別番号
        /// 内容は下記連結 
        /// シリアライズタイプ - ファイル種別 - デバイス種別 - バックアップ対象設定 
        /// </summary>
        /// <returns></returns>
        public long FileCommandIDs { get { return CommandId; } }

        /// <summary>
        /// 端末でサポートされているデバイス種別を取得する
        /// </summary>
        /// <returns>DcmDataFormat</returns>
        public DevicePlatform DcmDataFormat { get { return _DevicePlatform; } }
        /// <summary>
        /// Must stay above CommandsConfig because static field initializers run in textual order.
        /// Placed below it, the path would still be null when FromFile runs, and the catalog would
        /// load empty.
        /// </summary>
        private static readonly string s_dcmCommandListPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "resource", "dcm_commands.json");

        /// <summary>
        /// Loaded once when the type is first used and shared by every analyzer; later changes to
        /// the file are not picked up.
        /// </summary>
        protected static readonly DcmCommandConfig CommandsConfig = FromFile(s_dcmCommandListPath);

        /// <summary>
        /// DCMで対象としているコマンド一覧
        /// </summary>
        /// <returns></returns>
        public static Dictionary<long, string> DCMAllCommandList { get { return DCMAllCommandDic(); } }
        #endregion

        #region Constructors
        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="dcmData">dcmXmlのインスタンス</param>
        /// <param name="needSetDataPlatform">デバイス種別を設定するか</param>
        protected DcmXmlDataAnalyzerBase(XmlDocument dcmData, bool needSetDataPlatform)
        {
            // Every later call, including AnalyseDCMFile, CheckPassword and GetDeviceSpecId, reads
            // the document from this property.
            DcmData = dcmData;
            // When false, DcmDataFormat stays UNKNOWN.
            if (needSetDataPlatform)
            {
                SetDeviceType(DcmData);
            }
        }

        /// <summary>
        /// 解析器の初期化
        /// </summary>
        /// <param name="dcmData">dcmXmlのインスタンス</param>
        /// <returns>解析器（<see cref="DcmXmlDataAnalyzerBase"/>）のインスタンス</returns>
        public static DcmXmlDataAnalyzerBase CreateAnalyzer(XmlDocument dcmData)
        {
            // Each analyzer keeps the platform of its own file.
            switch (GetDeviceType(dcmData))
            {
                case DevicePlatform.NADA_XPT:
                    // Passing true makes the new analyzer record the detected platform in
                    // DcmDataFormat, which runs GetDeviceType a second time.
                    return new DcmXmlDataAnalyzerXpt(dcmData, true);
                case DevicePlatform.NCA:
                    return new DcmXmlDataAnalyzerNca(dcmData, true);
                case DevicePlatform.XPT_SFP:
                    return new DcmXmlDataAnalyzerSfp(dcmData, true);
                case DevicePlatform.NEXUS:
                    return new DcmXmlDataAnalyzerNexus(dcmData, true);
                // UNKNOWN, for example from a file with two compact elements, lands here and
                // returns null, so callers must check the result.
                default:
                    return null;
            }
        }
        #endregion

        /// <summary>
        /// Maps a Platform string to a one-element array holding the matching DevicePlatform name;
        /// for example "SFP" gives {"XPT_SFP"}. Any unrecognized value, including null, gives
        /// {"UNKNOWN"}.
        /// </summary>
        public static string[] PlatformToDevicePlatforms(string platform)
        {
            switch (platform)
            {
                case DcmXmlDataAnalyzerXpt.PLATFORM:
                    return new string[] { DevicePlatform.NADA_XPT.ToString() };
                case "NCA":
                    return new string[] { DevicePlatform.NCA.ToString() };
                case DcmXmlDataAnalyzerSfp.PLATFORM:
                    return new string[] { DevicePlatform.XPT_SFP.ToString() };
                case DcmXmlDataAnalyzerNexus.PLATFORM:
                    return new string[] { DevicePlatform.NEXUS.ToString() };
                default:
                    return new string[] { DevicePlatform.UNKNOWN.ToString() };
            }
        }


        #region public methods
        /// <summary>
        /// 導入するファイル取得し、ターゲットグループから 対象のCommandIdを取得する 
        /// </summary>
        public bool AnalyseDCMFile()
        {
            // The subclass fills CommandId as a side effect. The result is false when no known
            // command was found or when dcm_settings is not unique.
            return AnalyzeTargetGroups(DcmData);
        }

        /// <summary>
        /// パスワードが正しいか確認する
        /// </summary>
        /// <param name="password">パスワード</param>
        /// <returns>true:正しい・満たしていない false:正しくない</returns>
        public bool CheckPassword(string password)
        {
            // The XPath matches by local name only, so it finds the password whether or not the
            // elements carry the DCM namespace, but only at root/dcm_settings/password.
            XmlNode passXmlNode = DcmData.SelectSingleNode(PASSWORD_XPATH);
            if (passXmlNode == null)
            {
                throw new ArgumentException(INVALID_DATA);
            }
            // GetCryptKey is virtual, so a subclass can change key derivation; decryption here
            // always passes isBigEndian false.
            byte[] key = GetCryptKey(password);
            DcmCryptableStringElement passElement = new DcmCryptableStringElement { Text = passXmlNode.InnerText };
            passElement.Decrypt(key, false);
            // Compares the decrypted value with the supplied password using ordinal,
            // case-sensitive equality.
            if (passElement.XmlValue.Equals(password))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// デバイスのIDを取得
        /// </summary>
        /// <returns>デバイスのスペックID</returns>
        public string GetDeviceSpecId()
        {
            // Requires exactly one dcm_settings element anywhere in the document; zero or several
            // return null.
            XmlNodeList dcmSettingsList = DcmData.GetElementsByTagName(TAGDCMSETTINGS);
            if (dcmSettingsList.Count == 1)
            {
                foreach (XmlNode node in dcmSettingsList[0].ChildNodes)
                {
                    if (String.Compare(node.Name, TAGDEVICEID) == 0)
                    {
                        // A device_id of exactly 33 characters yields null. Any other length takes
                        // the 38 characters starting at index 2, so the text must be at least 40
                        // characters long or Substring throws ArgumentOutOfRangeException.
                        if (node.InnerText.Length != 33)
                        {
                            return DcmXml.ToDeviceSpecId(node.InnerText.Substring(2, 38));
                        }
                    }
                }
            }
            return null;
        }

        #endregion

        #region private(static) methods
        /// <summary>
        /// デバイスのDevicePlatformを取得する
        /// </summary>
        ///
        /// <param name="dcmData">デバイスのDevicePlatform</param>
        private void SetDeviceType(XmlDocument dcmData)
        {
            _DevicePlatform = GetDeviceType(dcmData);
        }

        /// <summary>
        /// デバイスのDevicePlatformを取得する
        /// </summary>
        ///
        /// <param name="dcmData">デバイスのDevicePlatform</param>
        /// <returns>デバイスのDevicePlatform</returns>
        public static DevicePlatform GetDeviceType(XmlDocument dcmData)
        {
            // GetElementsByTagName matches anywhere in the document, not only under dcm_settings.
            XmlNodeList nca = dcmData.GetElementsByTagName(TAG_COMPACT);
            XmlNodeList sfp = dcmData.GetElementsByTagName(TAG_SFP);

            if (nca.Count == 0 && sfp.Count == 0)
            {
                var nsManager = new XmlNamespaceManager(dcmData.NameTable);
                nsManager.AddNamespace(NAMESPACE_DCMXML_SIMPLE, NAMESPACE_DCMXML);
                // With neither marker present, the root is checked. Exactly one
                // device_configuration element in the DCM namespace directly under the document
                // means NADA_XPT. Anything else, such as a root without that namespace, is treated
                // as NEXUS.
                if (dcmData.SelectNodes(XPATH_DEVICE_CONFIGURATION, nsManager).Count != 1)
                {
                    //    Nexus or その他の場合
                    return DevicePlatform.NEXUS;
                }

                return DevicePlatform.NADA_XPT;
            }
            else if (nca.Count == 1)
            {
                // compact is tested before sfp, so a file with one of each counts as NCA.
                return DevicePlatform.NCA;
            }
            else if (sfp.Count == 1)
            {
                return DevicePlatform.XPT_SFP;
            }
            else
            {
                // Reached for unusual counts, for example two compact elements with no sfp, or two
                // sfp elements with no compact.
                return DevicePlatform.UNKNOWN;
            }
        }

        #endregion

        /// <summary>
        /// Same namespace URI as DcmRoot.ns; NAMESPACE_DCMXML_SIMPLE is only a local alias so the
        /// XPath can name it.
        /// </summary>
        private const string NAMESPACE_DCMXML = "http://www.selnevel.com/ns/active/deviceConfigurationManagement";
        private const string NAMESPACE_DCMXML_SIMPLE = "dcmName";
        /// <summary>
        /// This analyzer's platform, set by SetDeviceType.
        /// </summary>
        private DevicePlatform _DevicePlatform = DevicePlatform.UNKNOWN;
        /// <summary>
        /// Relative to the document node, so it only matches the root element.
        /// </summary>
        private const string XPATH_DEVICE_CONFIGURATION = "./dcmName:device_configuration";
        private readonly string PASSWORD_XPATH = "/*[local-name()='device_configuration']/*[local-name()='dcm_settings']/*[local-name()='password']";
        private readonly string INVALID_DATA = "dcmdata.storageaction.exception.invalid.data";

        protected const char SEPARATECHAR = ',';

        protected XmlDocument DcmData { get; set; }
        /// <summary>
        /// Starts at 0 and is only overwritten when a subclass finds target_groups; the analyzers
        /// read 0 as failure.
        /// </summary>
        protected long CommandId { get; set; }

        /// <summary>
        /// デバイスの種類毎の解析を行う
        /// </summary>
        /// <param name="dcmData">解析対象のDcmxml</param>
        /// <returns>結果(成功：True 失敗：False)</returns>
        protected abstract bool AnalyzeTargetGroups(XmlDocument dcmData);

        /// <summary>
        /// 対象ターゲットのリストを数値に変換する
        /// </summary>
        /// <param name="i_commandList">ターゲットのリスト</param>
        /// <returns></returns>
        protected virtual long ConvertCommnadListToCommnadID(string[] i_commandList)
        {
            long userCommandID = 0;    // commandIDを格納

            if (i_commandList != null)
            {
                // Sums the values the config assigns to each listed name under the analyzer's
                // Platform key; unknown names add nothing and repeated names add again. With {"a":
                // 1, "b": 4}, the list a,b,x,a gives 1+4+1 = 6. A config with no entry for
                // Platform throws KeyNotFoundException, and a config with no commands at all
                // throws NullReferenceException.
                return i_commandList.Aggregate(userCommandID,
                    (acc, cur) =>
                    {
                        if (CommandsConfig.Commands[Platform].TryGetValue(cur, out var x))
                        {
                            acc += x;
                        }
                        return acc;
                    });
            }
            return userCommandID;
        }

        /// <summary>
        /// 秘密鍵生成処理
        /// </summary>
        /// <param name="password">パスワード</param>
        /// <returns></returns>
        protected virtual byte[] GetCryptKey(string password)
        {
            // Default key derivation through Crypt.GetKey; a subclass can override this to change
            // how CheckPassword builds its key.
            return Crypt.GetKey(password);
        }
    }
}
