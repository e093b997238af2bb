/*
 * Reads and edits the cert_crl_management_settings section of a dcm.xml document and the files
 * that section names in the dcm.xml directory. The two element builders create string elements
 * whose text is a fixed ZIP file name. GetCaCertRegistFileXmlElement inserts such an element under
 * the CA cert file path when none is there. GetCerts follows the regist file name to a ZIP beside
 * dcm.xml, unpacks it into a temporary folder, loads the certificates found there and then deletes
 * the folder. RemoveNode deletes the named files first and then the whole section, because the
 * file names are read from the nodes it removes. Each file path taken from the XML is checked with
 * IsInsideDirectory before use.
 */
using Selnevel.BRIDEMEX.MC.Plugin.PrinterDcm.Commons.DcmData.Decrypt.Cipher;
using Selnevel.BRIDEMEX.MC.Plugin.PrinterDcm.Commons.DcmXmlData;
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Security.Cryptography.X509Certificates;
using System.Xml;

namespace Selnevel.BRIDEMEX.MC.Plugin.PrinterDcm.Commons.DcmData
{
    /// <summary>
    /// Utility for CERT-CRL Management Settings.
    /// </summary>
    public static class DcmCertCrlManagementSettings
    {
        /// <summary>CA certification install file.</summary>
        public const string NAME_CA_CERT_INSTALL_FILE = "ca_cert_install_file";

        /// <summary>CA certification regist file.</summary>
        public const string NAME_CA_CERT_REGIST_FILE = "ca_cert_regist_file";

        /// <summary>Path of the CA certificate file node.</summary>
        public const string PATH_CA_CERT_FILE = "cert_crl_management_settings.cert.ca_cert.file";

        /// <summary>Path of the CA certificate regist file node.</summary>
        public const string PATH_CA_CERT_REGIST_FILE = PATH_CA_CERT_FILE + "." + NAME_CA_CERT_REGIST_FILE;

        /// <summary>Path of the CRL file node.</summary>
        public const string PATH_CA_CRL_FILE = "cert_crl_management_settings.crl.crl.file";

        /// <summary>CA certification CRL file.</summary>
        public const string NAME_CA_CRL_CRL_FILE = "crl_file";

        /// <summary>CA certificate install file name.</summary>
        public const string CA_CERT_INSTALL_FILE = "CA_CERT_INSTALL_FILE.ZIP";

        /// <summary>CA certificate regist file name.</summary>
        public const string CA_CERT_REGIST_FILE = "CA_CERT_REGIST_FILE.ZIP";

        /// <summary>DcmElement生成</summary>
        /// <param name="doc">XmlDocument</param>
        /// <returns>XmlElement</returns>
        public static XmlElement MakeCaCertInstallFileXmlElement(XmlDocument doc)
        {
            // The element is named ca_cert_install_file, and its value is the fixed name
            // CA_CERT_INSTALL_FILE.ZIP supplied by MakeCaCertInstallFile.
            return DcmElement.CreatXmlElement<DcmStringElement>(doc, MakeCaCertInstallFile(), NAME_CA_CERT_INSTALL_FILE);
        }

        /// <summary>DcmElement生成</summary>
        /// <param name="doc">XmlDocument</param>
        /// <returns>XmlElement</returns>
        public static XmlElement MakeCaCertRegistFileXmlElement(XmlDocument doc)
        {
            // The element is named ca_cert_regist_file, and its value is the fixed name
            // CA_CERT_REGIST_FILE.ZIP; GetCaCertRegistFileXmlElement and GetCerts look for this
            // same element name.
            return DcmElement.CreatXmlElement<DcmStringElement>(doc, MakeCaCertRegistFile(), NAME_CA_CERT_REGIST_FILE);
        }

        /// <summary>CERT-CRL Management Settingsを取得</summary>
        /// <param name="doc">XmlDocument</param>
        /// <returns>XmlElement</returns>
        public static XmlElement GetCaCertRegistFileXmlElement(XmlDocument doc)
        {
            // CreateNodeIfNotExist builds any missing nodes along the dotted path, so there is a
            // parent to append to even when the document has no cert_crl_management_settings
            // section yet.
            var parentNode = Common.CreateNodeIfNotExist(doc, PATH_CA_CERT_FILE);
            var ret = Common.GetChildElement(parentNode, NAME_CA_CERT_REGIST_FILE);
            // An existing element is returned unchanged and keeps whatever file name it holds.
            // Only a missing one gets the default CA_CERT_REGIST_FILE.ZIP, so a second call
            // appends nothing new.
            if (ret == null)
            {
                ret = MakeCaCertRegistFileXmlElement(doc);
                parentNode.AppendChild(ret);
            }
            return ret;
        }

        /// <summary>DcmXmlの該当ノード削除</summary>
        /// <param name="doc">XmlDocument</param>
        /// <param name="dcmxmldir">dcm.xmlのディレクトリパス</param>
        public static void RemoveNode(XmlDocument doc, string dcmxmldir)
        {
            // Deletes the file named by the child element's text, resolved against dcmxmldir. A
            // missing child, a path that resolves outside that directory, or a file that no longer
            // exists leaves everything as is. Delete errors are swallowed, so one file that cannot
            // be deleted does not stop the others.
            Action<XmlNode, string> deleteItem = delegate (XmlNode xmlnode, string name)
            {
                var p12 = Common.GetChildElement(xmlnode, name);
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
            };
            // CA certificates
            var file = Common.GetSingleNode(doc, PATH_CA_CERT_FILE);
            // The regist and install files both sit under the same CA cert file node, so one
            // lookup serves both deletions.
            if (file != null)
            {
                deleteItem(file, NAME_CA_CERT_REGIST_FILE);
                deleteItem(file, NAME_CA_CERT_INSTALL_FILE);
            }
            // CA certificates CRL
            file = Common.GetSingleNode(doc, PATH_CA_CRL_FILE);
            if (file != null)
            {
                deleteItem(file, NAME_CA_CRL_CRL_FILE);
            }
            // 親も削除
            var docNode = doc.DocumentElement;
            // The section is removed only after the file deletions above, because the file names
            // live in the nodes being removed here.
            var parentNode = Common.GetChildElement(docNode, "cert_crl_management_settings");
            if (parentNode != null)
            {
                docNode.RemoveChild(parentNode);
            }
        }

        /// <summary>証明書情報を取得する</summary>
        /// <param name="doc">dcm.xmlから読み込んだXmlDocument</param>
        /// <param name="dcmxmldir">dcm.xmlのあるディレクトリ</param>
        /// <returns>証明書</returns>
        public static IEnumerable<X509Certificate2> GetCerts(XmlDocument doc, string dcmxmldir)
        {
            var node = Common.GetSingleNode(doc, PATH_CA_CERT_REGIST_FILE);
            IEnumerable<X509Certificate2> certs;
            if (node != null)
            {
                // The node text is a file name relative to dcmxmldir. A rooted name, or one whose
                // .. segments lead outside that directory, returns an empty result and no file is
                // read.
                var zipPath = Path.Combine(dcmxmldir, node.InnerText);
                if (!IsInsideDirectory(zipPath, dcmxmldir))
                {
                    return Array.Empty<X509Certificate2>();
                }
                // Each call extracts into a fresh random folder name under the temp path, so two
                // calls do not extract into the same place.
                var tempFolder = Path.Combine(Path.GetTempPath(), "renrilio-agent", Path.GetRandomFileName());
                try
                {
                    Directory.CreateDirectory(tempFolder);
                    // ExtractToDirectory throws if the ZIP is missing or unreadable. The exception
                    // leaves this method, but the finally block still runs.
                    ZipFile.ExtractToDirectory(zipPath, tempFolder);
                    certs = global::Selnevel.BRIDEMEX.MC.Commons.Cert.X509.GetCertsInFolder(tempFolder, null);
                }
                finally
                {
                    // Deletes the extracted files and the folder recursively once GetCertsInFolder
                    // has returned.
                    Directory.Delete(tempFolder, true);
                }
            }
            else
            {
                //certがない場合は、空配列
                return Array.Empty<X509Certificate2>();
            }
            return certs;
        }

        // CA certification install file.
        private static DcmStringElement MakeCaCertInstallFile()
        {
            // The value is the fixed file name CA_CERT_INSTALL_FILE.ZIP; the constructor arguments
            // are the same as in MakeCaCertRegistFile.
            return new(256, 0, 0, 3, "sr", 256) { Value = CA_CERT_INSTALL_FILE };
        }

        // CA certification register file.
        private static DcmStringElement MakeCaCertRegistFile()
        {
            return new(256, 0, 0, 3, "sr", 256) { Value = CA_CERT_REGIST_FILE };
        }

        // Whether the path lies within the given directory.
        private static bool IsInsideDirectory(string path, string dir)
        {
            // A null or empty dir means the current directory.
            var baseDir = Path.GetFullPath(string.IsNullOrEmpty(dir) ? "." : dir);
            if (!baseDir.EndsWith(Path.DirectorySeparatorChar.ToString(), StringComparison.Ordinal))
            {
                // The trailing separator keeps a sibling such as C:\dcm2 from matching C:\dcm, and
                // it also means the directory itself does not count as inside.
                baseDir += Path.DirectorySeparatorChar;
            }
            var fullPath = Path.GetFullPath(path);
            // GetFullPath has already resolved any .. segments, so dir C:\dcm with ..\x.zip
            // becomes C:\x.zip and fails the test. The prefix comparison ignores case.
            return fullPath.StartsWith(baseDir, StringComparison.OrdinalIgnoreCase);
        }
    }
}
