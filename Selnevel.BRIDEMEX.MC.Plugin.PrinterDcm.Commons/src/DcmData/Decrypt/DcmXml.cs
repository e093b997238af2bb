using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using Selnevel.BRIDEMEX.MC.Plugin.PrinterDcm.Commons.DcmData.Decrypt.Cipher;
using Selnevel.BRIDEMEX.MC.Plugin.PrinterDcm.Commons.DcmXmlData;

namespace Selnevel.BRIDEMEX.MC.Plugin.PrinterDcm.Commons.DcmData.Decrypt
{
    /// <summary>
    /// A dcm.xml held in memory with its encrypted settings decrypted in place (settings whose type
    /// attribute names a cryptable element). EncryptXml encrypts them again.
    /// </summary>
    public class DcmXml
    {
        public enum Result
        {
            Success,
            /// <summary>The XML could not be read, or dcm_settings/password does not match the password.</summary>
            Failure,
        }

        private const string PASSWORD_PATH = "dcm_settings.password";
        private const string ATTR_TYPE = "type";
        private static readonly string[] NotSettings = { "xml_information", "dcm_settings" };

        private readonly string m_password;
        private readonly byte[] m_key;

        public DcmXml(string password)
        {
            m_password = password;
            m_key = Crypt.GetKey(password);
        }

        public XmlDocument Xml { get; private set; }

        public Result DecryptDcmXmlString(string xml)
        {
            return Decrypt(doc => doc.LoadXml(xml));
        }

        public Result DecryptDcmXmlFile(string path)
        {
            return Decrypt(doc => doc.Load(path));
        }

        private Result Decrypt(Action<XmlDocument> load)
        {
            try
            {
                var doc = new XmlDocument();
                load(doc);
                var password = Common.GetSingleNode(doc, PASSWORD_PATH);
                if (password != null &&
                    DcmElement.BytesToString(Crypt.Decrypt(m_key, DcmElement.HexStringToByteArray(password.InnerText))) != m_password)
                {
                    return Result.Failure;
                }
                foreach (var node in CryptedNodes(doc))
                {
                    var elem = ToElement(node);
                    elem.Decrypt(m_key, false);
                    node.InnerText = elem.PlainText;
                }
                Xml = doc;
                return Result.Success;
            }
            catch (Exception)
            {
                return Result.Failure;
            }
        }

        public void EncryptXml()
        {
            foreach (var node in CryptedNodes(Xml))
            {
                var elem = ToElement(node);
                elem.PlainText = node.InnerText;
                elem.Encrypt(m_key, false);
                node.InnerText = elem.Text ?? string.Empty;
            }
        }

        public XmlNode GetSingleNode(string path)
        {
            return Common.GetSingleNode(Xml, path);
        }

        /// <summary>Every setting below the root except xml_information and dcm_settings.</summary>
        public ICollection<DcmXmlElement> GetAllElements()
        {
            var ret = new List<DcmXmlElement>();
            foreach (var child in Xml.DocumentElement.ChildNodes.OfType<XmlElement>().Where(e => !NotSettings.Contains(e.LocalName)))
            {
                AddElements(child, child.LocalName, ret);
            }
            return ret;
        }

        private static void AddElements(XmlElement node, string path, List<DcmXmlElement> list)
        {
            if (node.HasAttribute(ATTR_TYPE))
            {
                list.Add(new DcmXmlElement { Path = path, Value = node.InnerText, Crypted = DcmCryptableElement.Create(node.GetAttribute(ATTR_TYPE)) != null });
                return;
            }
            foreach (var child in node.ChildNodes.OfType<XmlElement>())
            {
                AddElements(child, path + "." + child.LocalName, list);
            }
        }

        /// <summary>
        /// Device spec id from the hex of device_id: the UUID (16 bytes) and the version (2 bytes),
        /// e.g. "b1c3fd9b-f373-4ffd-853c-9c115291e006-0100".
        /// </summary>
        public static string ToDeviceSpecId(string hex)
        {
            var h = hex.ToLowerInvariant();
            return string.Join("-", h.Substring(0, 8), h.Substring(8, 4), h.Substring(12, 4), h.Substring(16, 4), h.Substring(20, 12), h.Substring(32, 4));
        }

        /// <summary>Encrypted settings that have a value; empty ones stay as they are.</summary>
        private static IEnumerable<XmlElement> CryptedNodes(XmlDocument doc)
        {
            return doc.GetElementsByTagName("*").OfType<XmlElement>()
                .Where(e => e.InnerText.Length > 0 && DcmCryptableElement.Create(e.GetAttribute(ATTR_TYPE)) != null).ToArray();
        }

        private static DcmCryptableElement ToElement(XmlElement node)
        {
            var elem = DcmCryptableElement.Create(node.GetAttribute(ATTR_TYPE));
            elem.Size = int.TryParse(node.GetAttribute("size"), out var size) ? size : 0;
            elem.Text = node.InnerText;
            return elem;
        }
    }
}
