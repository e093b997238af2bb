/*
 * Maintains the key_management_settings section of dcm.xml. There, device keys are stored as four
 * parallel child lists (file, name, password and usage), each holding elements whose names end in
 * a two-digit key index. SetupDeviceDefaultKeyXmlElement must run before AddKey: it deletes the
 * .p12 files the old file list names and leaves all four lists present and empty. AddKey then
 * appends one indexed entry to each list and returns the .p12 file name. GetKeys reads the lists
 * back index by index, hex-decodes names and passwords and loads each file's bytes. RemoveNode
 * deletes the referenced files and then the section.
 */
using Selnevel.BRIDEMEX.MC.Plugin.PrinterDcm.Commons.DcmData.Decrypt.Cipher;
using Selnevel.BRIDEMEX.MC.Plugin.PrinterDcm.Commons.DcmXmlData;
using Selnevel.BRIDEMEX.MC.Plugin.PrinterDcm.DTO.MA;
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Xml;

namespace Selnevel.BRIDEMEX.MC.Plugin.PrinterDcm.Commons.DcmData
{
    /// <summary>
    /// Key Management Settings.
    /// </summary>
    public static class DcmKeyManagementSettings
    {
        /// <summary>PKCS#12 file.</summary>
        public const string NAME_PKCS12_FILE = "pkcs12_flie";

        /// <summary>Device Key ZIP file.</summary>
        public const string NAME_KEY_FILE = "key_fie_{0:D2}";

        /// <summary>Device Key Name.</summary>
        public const string NAME_KEY_NAME = "key_name_{0:D2}";

        /// <summary>Device Key Password.</summary>
        public const string NAME_KEY_PASSWORD = "key_password_{0:D2}";

        /// <summary>Device Key Usege.</summary>
        public const string NAME_KEY_USAGE = "key_usage_{0:D2}";

        /// <summary>Path of the device key node.</summary>
        public const string PATH_DEVICE_KEY = "key_management_settings.key.device_key";

        /// <summary>Path of the default key usage node.</summary>
        public const string PATH_DEVICE_KEY_USAGE = "key_management_settings.key.device_default_key.usage.default_key_usage";

        /// <summary>PKCS#12 file name.</summary>
        public const string PKCS12_FILE = "PKCS12_FILE.ZIP";

        /// <summary>Device key file name.</summary>
        public const string KEY_FILE = "DEVICE_KEY_FILE_{0:D2}.p12";

        /// <summary>Key name size.</summary>
        private const int KeyNameSize = 97;

        /// <summary>Key password size.</summary>
        private const int KeyPasswordSize = 97;

        /// <summary>Key password size in XML.</summary>
        private const int KeyPasswordXmlSize = 112;

        // device key name.
        private static string[] DEVICE_KEY_ELEMENTS =
        {
            "file", "name", "password", "usage"
        };

        /// <summary>DcmElement生成</summary>
        /// <param name="doc">XmlDocument</param>
        /// <returns>XmlElement</returns>
        public static XmlElement MakeCaCertRegistFileXmlElement(XmlDocument doc)
        {
            // Builds the element named NAME_PKCS12_FILE whose value is the fixed name
            // PKCS12_FILE.ZIP.
            return DcmElement.CreatXmlElement<DcmStringElement>(doc, MakePkcs12File(), NAME_PKCS12_FILE);
        }

        /// <summary>DcmElement生成</summary>
        /// <param name="doc">XmlDocument</param>
        /// <param name="index">KeyIndex</param>
        /// <returns>XmlElement</returns>
        public static XmlElement MakeKeyFileXmlElement(XmlDocument doc, int index)
        {
            // For index 3, the element is named key_fie_03 and holds DEVICE_KEY_FILE_03.p12. D2
            // pads to at least two digits, so index 100 gives key_fie_100.
            return DcmElement.CreatXmlElement<DcmLStringElement>(doc, MakeKeyFile(index), string.Format(NAME_KEY_FILE, index));
        }

        /// <summary>DcmElement生成</summary>
        /// <param name="doc">XmlDocument</param>
        /// <param name="index">KeyIndex</param>
        /// <param name="name">Certificate Name</param>
        /// <returns>XmlElement</returns>
        public static XmlElement MakeKeyNameXmlElement(XmlDocument doc, int index, string name)
        {
            // The name is stored as a fixed 97-byte buffer built by StringToBytesArray, so longer
            // names are cut off.
            return DcmElement.CreatXmlElement<DcmBinaryElement>(doc, MakeKeyName(name), string.Format(NAME_KEY_NAME, index));
        }

        /// <summary>DcmElement生成</summary>
        /// <param name="doc">XmlDocument</param>
        /// <param name="index">KeyIndex</param>
        /// <param name="password">Password</param>
        /// <returns>XmlElement</returns>
        public static XmlElement MakeKeyPasswordXmlElement(XmlDocument doc, int index, string password)
        {
            // The password goes into a DcmCryptableBinaryElement whose Text is the hex form of a
            // 112-byte buffer; see MakeKeyPassword.
            return DcmElement.CreatXmlElement<DcmCryptableBinaryElement>(doc, MakeKeyPassword(password), string.Format(NAME_KEY_PASSWORD, index));
        }

        /// <summary>DcmElement生成</summary>
        /// <param name="doc">XmlDocument</param>
        /// <param name="index">Index</param>
        /// <param name="usage">usage</param>
        /// <returns>XmlElement</returns>
        public static XmlElement MakeKeyUsageXmlElement(XmlDocument doc, int index, uint usage)
        {
            // Usage is stored as an unsigned value. GetKeys reads it back with uint.TryParse and
            // skips the whole key if that fails.
            return DcmElement.CreatXmlElement<DcmURangeElement>(doc, MakeKeyUsage(usage), string.Format(NAME_KEY_USAGE, index));
        }

        /// <summary>デバイス証明書設定を作成</summary>
        /// <param name="doc">dcm.xmlのXmlDocument</param>
        /// <param name="dcmxmldir">dcm.xmlのディレクトリパス</param>
        public static void SetupDeviceDefaultKeyXmlElement(XmlDocument doc, string dcmxmldir)
        {
            // Creates device_key and its ancestors when they are absent, so this also works on a
            // document without the section.
            var deviceKeyNode = Common.CreateNodeIfNotExist(doc, PATH_DEVICE_KEY);
            // This must come before the loop: the file names are read from the file list that the
            // loop then empties.
            DeleteP12Files(deviceKeyNode, dcmxmldir);
            // DEVICE_KEY_ELEMENTS gives the list names in the order file, name, password, usage,
            // which GetKeys indexes by position.
            foreach (var name in DEVICE_KEY_ELEMENTS)
            {
                var node = Common.GetChildElement(deviceKeyNode, name);
                if (node == null)
                {
                    // The new element is created in the DcmRoot.ns namespace; the lookup just
                    // after confirms it can be found under its parent.
                    node = doc.CreateElement(name, DcmRoot.ns);
                    deviceKeyNode.AppendChild(node);
                    if (Common.GetChildElement(deviceKeyNode, name) == null)
                    {
                        // 作成に失敗するとタグだけ作ったのに追加できてないということになり
                        // エクスポートされたファイルが不正なフォーマットになる
                        throw new NullReferenceException();
                    }
                }
                else
                {
                    // An existing list is emptied rather than replaced, so it keeps its position
                    // among its siblings. RemoveAll also drops the element's attributes.
                    node.RemoveAll();
                }
            }
        }

        // keyセットに登録済みのP12ファイルを削除する。
        private static void DeleteP12Files(XmlNode deviceKeyNode, string dcmxmldir)
        {
            // Each child of the file list, such as key_fie_01, holds a .p12 file name relative to
            // dcmxmldir.
            var p12s = Common.GetChildElement(deviceKeyNode, "file");
            if (p12s != null && p12s.HasChildNodes)
            {
                foreach (var item in p12s.ChildNodes)
                {
                    // Text, whitespace and comment nodes carry no file name and are skipped.
                    if (item is not XmlElement xmlp)
                    {
                            continue;
                    }
                    var path = Path.Combine(dcmxmldir, xmlp.InnerText);
                    // A name such as ..\x.p12 that resolves outside dcmxmldir is left alone.
                    // Delete errors are swallowed so the remaining files are still tried.
                    if (IsInsideDirectory(path, dcmxmldir) && File.Exists(path))
                    {
                        try
                        {
                            File.Delete(path);
                        }
                        catch
                        {
                            // 失敗しても無視する。
                        }
                    }
                }
            }
        }

        // デバイス証明書インポートで作成したPKCS12ファイル削除
        private static void DeletePkcs12File(XmlNode deviceKeyNode, string dcmxmldir)
        {
            // Looks for a pkcs12 child under device_key. When there is none, nothing is deleted.
            var pkcs12Node = Common.GetChildElement(deviceKeyNode, "pkcs12");
            if (pkcs12Node != null)
            {
                var p12 = Common.GetChildElement(pkcs12Node, NAME_PKCS12_FILE);
                if (p12 != null)
                {
                    var path = Path.Combine(dcmxmldir, p12.InnerText);
                    if (IsInsideDirectory(path, dcmxmldir) && File.Exists(path))
                    {
                        try
                        {
                            File.Delete(path);
                        }
                        catch
                        {
                            // 失敗しても無視する。
                        }
                    }
                }
            }
        }

        /// <summary>DcmXmlの該当ノード削除</summary>
        /// <param name="doc">XmlDocument</param>
        /// <param name="dcmxmldir">dcm.xmlのディレクトリパス</param>
        public static void RemoveNode(XmlDocument doc, string dcmxmldir)
        {
            var deviceKeyNode = Common.GetSingleNode(doc, PATH_DEVICE_KEY);
            if (deviceKeyNode != null)
            {
                // Both sets of files are deleted while the nodes that name them still exist; the
                // section itself is removed only afterwards.
                DeleteP12Files(deviceKeyNode, dcmxmldir);
                DeletePkcs12File(deviceKeyNode, dcmxmldir);
            }
            // 親も削除
            var docNode = doc.DocumentElement;
            var parentNode = Common.GetChildElement(docNode, "key_management_settings");
            if (parentNode != null)
            {
                docNode.RemoveChild(parentNode);
            }
        }

        /// <summary>Known Default Key Usageに設定されている値を取得</summary>
        /// <param name="doc">XmlDocument</param>
        /// <returns>Known Default Key Usageに設定されている値</returns>
        public static uint GetDefaultKeyUsage(XmlDocument doc)
        {
            var node = Common.GetSingleNode(doc, PATH_DEVICE_KEY_USAGE);
            // A missing node, and text that is not an unsigned integer such as -1 or an empty
            // string, both give 0.
            if (node != null && uint.TryParse(node.InnerText, out var ret))
            {
                return ret;
            }
            return 0;
        }

        /// <summary>登録済みのデバイス証明書を取得する</summary>
        /// <param name="doc">dcm.xmlからロードしたXmlDocument</param>
        /// <param name="dcmxmldir">dcm.xmlのあるディレクトリパス</param>
        /// <returns>登録済みのデバイス証明書</returns>
        public static IEnumerable<DcmPkcs12Key> GetKeys(XmlDocument doc, string dcmxmldir)
        {
            var keys = new List<DcmPkcs12Key>();
            var deviceKeyNode = Common.GetSingleNode(doc, PATH_DEVICE_KEY);
            if (deviceKeyNode == null)
            {
                return keys;
            }

            // Positions 0 to 3 of DEVICE_KEY_ELEMENTS are file, name, password and usage.
            var files = Common.GetChildElement(deviceKeyNode, DEVICE_KEY_ELEMENTS[0]);
            var names = Common.GetChildElement(deviceKeyNode, DEVICE_KEY_ELEMENTS[1]);
            var passwords = Common.GetChildElement(deviceKeyNode, DEVICE_KEY_ELEMENTS[2]);
            var usages = Common.GetChildElement(deviceKeyNode, DEVICE_KEY_ELEMENTS[3]);
            // If any of the four lists is missing, or the file list has no children, the result is
            // an empty list rather than null.
            if (files == null || names == null || passwords == null || usages == null || !files.HasChildNodes)
            {
                return keys;
            }
            // The number of child nodes in the file list sets how many indices are tried, starting
            // at 1. For example, with key_fie_01 and key_fie_03 present the count is 2: index 2 is
            // skipped as missing and index 3 is never read.
            var count = files.ChildNodes.Count;

            for (var i = 1; i <= count; i++)
            {
                var file = Common.GetChildElement(files, string.Format(NAME_KEY_FILE, i));
                var name = Common.GetChildElement(names, string.Format(NAME_KEY_NAME, i));
                var password = Common.GetChildElement(passwords, string.Format(NAME_KEY_PASSWORD, i));
                var usage = Common.GetChildElement(usages, string.Format(NAME_KEY_USAGE, i));
                // All four entries for an index must exist and the usage must parse as uint.
                // Otherwise that index is dropped and the loop goes on with the next one.
                if (file == null || name == null || password == null || usage == null || !uint.TryParse(usage.InnerText, out var iUsage))
                {
                    // データが壊れてるとき、取得に失敗している場合は無視する
                    continue;
                }

                var fileName = file.InnerText;
                // Name and password are stored as hex text of fixed-size buffers (see MakeKeyName
                // and MakeKeyPassword), and HexStringToString turns them back into strings.
                var keyname = DcmElement.HexStringToString(name.InnerText);
                var export = DcmElement.HexStringToString(password.InnerText);

                var path = Path.Combine(dcmxmldir, fileName);
                // A file name that resolves outside dcmxmldir, or names a file that does not
                // exist, drops just that key.
                if (!IsInsideDirectory(path, dcmxmldir) || !File.Exists(path))
                {
                    continue;
                }

                // 読み込みに失敗した場合は無視する
                try
                {
                    // The whole .p12 file is loaded as bytes into X509. A read error drops only
                    // this key and the others are still returned.
                    keys.Add(new DcmPkcs12Key { X509 = File.ReadAllBytes(path), Name = keyname, Export = export, Usage = iUsage });
                }
                catch
                {
                    // 失敗しても無視
                }
            }
            return keys;
        }

        /// <summary>Key Managementsに指定した設定を追加する(PKCS#12ごと)</summary>
        /// <param name="doc">XmlDocument</param>
        /// <param name="index">追加するPKCS#12のインデックス</param>
        /// <param name="name">追加するPKCS#12の名称</param>
        /// <param name="password">PKCS#12へ登録した際のパスワード</param>
        /// <param name="usage">Usage</param>
        /// <returns>PKCS#12ファイル名</returns>
        public static string AddKey(XmlDocument doc, int index, string name, string password, uint usage)
        {
            // This assumes SetupDeviceDefaultKeyXmlElement has already created device_key and its
            // four lists, because the appends below go straight into them.
            var deviceKeyNode = Common.GetSingleNode(doc, PATH_DEVICE_KEY);

            // The file element is built first so that its text can be returned once it is
            // appended.
            var file = MakeKeyFileXmlElement(doc, index);
            Common.GetChildElement(deviceKeyNode, "file").AppendChild(file);
            Common.GetChildElement(deviceKeyNode, "name").AppendChild(MakeKeyNameXmlElement(doc, index, name));
            Common.GetChildElement(deviceKeyNode, "password").AppendChild(MakeKeyPasswordXmlElement(doc, index, password));
            Common.GetChildElement(deviceKeyNode, "usage").AppendChild(MakeKeyUsageXmlElement(doc, index, usage));
            // For index 2 this returns DEVICE_KEY_FILE_02.p12, the name GetKeys later resolves
            // against dcmxmldir to read the key bytes.
            return file.InnerText;
        }

        /// <summary>PKCS#12 file.</summary>
        private static DcmStringElement MakePkcs12File()
        {
            // The value is the fixed name PKCS12_FILE.ZIP, the same name DeletePkcs12File reads
            // from the pkcs12 node.
            return new(256, 0, 0, 3, "sr", 256)
            {
                Value = PKCS12_FILE
            };
        }

        /// <summary>Device Key file.</summary>
        private static DcmLStringElement MakeKeyFile(int index)
        {
            // The file name is formatted with the same index as the element name, so entry
            // key_fie_05 holds DEVICE_KEY_FILE_05.p12.
            return new(256, 0, 0, 3, "sr", 256)
            {
                Value = string.Format(KEY_FILE, index)
            };
        }

        /// <summary>Device Key Name.</summary>
        private static DcmBinaryElement MakeKeyName(string name)
        {
            return new(KeyNameSize, 0, 0, 3, "sr", KeyNameSize)
            {
                Value = StringToBytesArray(name, KeyNameSize)
            };
        }

        /// <summary>Device Key Password.</summary>
        /// <param name="password">password</param>
        private static DcmCryptableBinaryElement MakeKeyPassword(string password)
        {
            // XmlValue holds the password as a 112-byte buffer, and Text holds its hex form, which
            // GetKeys later decodes.
            var ret = new DcmCryptableBinaryElement(KeyNameSize, 0, 0, 3, "sr", KeyPasswordXmlSize)
            {
                XmlValue = StringToBytesArray(password, KeyPasswordXmlSize),
            };
            ret.Text = DcmElement.ToHexString(ret.XmlValue);
            return ret;
        }

        /// <summary>Device Key Usage.</summary>
        private static DcmURangeElement MakeKeyUsage(uint usage)
        {
            return new(4, 0, 0, 3, "sr", 4)
            {
                Value = usage
            };
        }

        /// <summary>String To Byte Array.</summary>
        private static byte[] StringToBytesArray(string value, int size)
        {
            // Copies the UTF-8 bytes of value into a zero-filled buffer of exactly size bytes. For
            // example, abc with size 97 gives 3 bytes followed by 94 zeros. Input longer than size
            // is cut at size bytes, which can split a multi-byte character.
            var ret = new byte[size];
            for (var i = 0; i < KeyNameSize; i++)
            {
                ret[i] = 0x00;
            }
            var binary = Encoding.UTF8.GetBytes(value);
            Array.Copy(binary, ret, Math.Min(size, binary.Length));
            return ret;
        }

        // Whether the path lies within the given directory.
        private static bool IsInsideDirectory(string path, string dir)
        {
            // A null or empty dir means the current directory. The trailing separator added below
            // keeps a sibling such as C:\dcm2 from matching C:\dcm.
            var baseDir = Path.GetFullPath(string.IsNullOrEmpty(dir) ? "." : dir);
            if (!baseDir.EndsWith(Path.DirectorySeparatorChar.ToString(), StringComparison.Ordinal))
            {
                baseDir += Path.DirectorySeparatorChar;
            }
            var fullPath = Path.GetFullPath(path);
            // GetFullPath has already resolved any .. segments and rooted names. The prefix
            // comparison ignores case.
            return fullPath.StartsWith(baseDir, StringComparison.OrdinalIgnoreCase);
        }
    }
}
