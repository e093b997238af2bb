using System.Linq;
using System.Xml;

namespace Selnevel.BRIDEMEX.MC.Plugin.PrinterDcm.Commons.DcmData.Decrypt.Cipher
{
    /// <summary>
    /// Node look-ups in dcm.xml by dotted path below the root element, e.g.
    /// "key_management_settings.key.device_key". Names are matched by local name.
    /// </summary>
    public static class Common
    {
        public static XmlElement GetChildElement(XmlNode parent, string name)
        {
            return parent?.ChildNodes.OfType<XmlElement>().FirstOrDefault(e => e.LocalName == name);
        }

        /// <summary>Null when any step of the path is missing.</summary>
        public static XmlElement GetSingleNode(XmlDocument doc, string path)
        {
            var node = doc.DocumentElement;
            foreach (var name in path.Split('.'))
            {
                node = GetChildElement(node, name);
                if (node == null)
                {
                    return null;
                }
            }
            return node;
        }

        /// <summary>Creates the missing steps in the namespace of their parent.</summary>
        public static XmlElement CreateNodeIfNotExist(XmlDocument doc, string path)
        {
            var node = doc.DocumentElement;
            foreach (var name in path.Split('.'))
            {
                node = GetChildElement(node, name) ?? (XmlElement)node.AppendChild(doc.CreateElement(name, node.NamespaceURI));
            }
            return node;
        }
    }
}
