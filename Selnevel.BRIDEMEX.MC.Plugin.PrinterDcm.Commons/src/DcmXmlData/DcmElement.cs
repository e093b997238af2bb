using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml;
using System.Xml.Serialization;

namespace Selnevel.BRIDEMEX.MC.Plugin.PrinterDcm.Commons.DcmXmlData
{
    /// <summary>
    /// One setting of dcm.xml: the text of the element, described by the attributes size, type,
    /// level, level_policy and xml_size (urange elements also carry max and min).
    /// </summary>
    public abstract class DcmElement
    {
        /// <summary>Binary values are written as X'hex'.</summary>
        public static readonly Regex HexStrRegex = new Regex("^X'([0-9A-Fa-f]{2})*'$", RegexOptions.Compiled);

        protected DcmElement(string type)
        {
            Type = type;
        }

        protected DcmElement(string type, int size, uint max, uint min, int level, string levelPolicy, int xmlSize) : this(type)
        {
            Size = size;
            m_max = max;
            m_min = min;
            Level = level;
            LevelPolicy = levelPolicy;
            XmlSize = xmlSize;
        }

        protected uint m_max;
        protected uint m_min;

        [XmlAttribute("size")]
        public int Size { get; set; }

        [XmlAttribute("type")]
        public string Type { get; set; }

        [XmlAttribute("level")]
        public int Level { get; set; }

        [XmlAttribute("level_policy")]
        public string LevelPolicy { get; set; }

        [XmlAttribute("xml_size")]
        public int XmlSize { get; set; }

        /// <summary>Text as it stands in the XML; null when the element was absent.</summary>
        [XmlText]
        public string Text { get; set; }

        /// <summary>Writes the element as a dcm.xml node called name, in the namespace of the document's root.</summary>
        public static XmlElement CreatXmlElement<T>(XmlDocument doc, T element, string name) where T : DcmElement
        {
            var ns = doc.DocumentElement?.NamespaceURI ?? DcmRoot.ns;
            var serializer = new XmlSerializer(typeof(T), new XmlRootAttribute(name) { Namespace = ns });
            var tmp = new XmlDocument();
            using (var writer = tmp.CreateNavigator().AppendChild())
            {
                serializer.Serialize(writer, element, new XmlSerializerNamespaces(new[] { new XmlQualifiedName("", ns) }));
            }
            var ret = (XmlElement)doc.ImportNode(tmp.DocumentElement, true);
            foreach (var attr in ret.Attributes.OfType<XmlAttribute>().Where(a => a.Prefix == "xmlns" || a.Name == "xmlns").ToArray())
            {
                ret.Attributes.Remove(attr);
            }
            return ret;
        }

        public static string ToHexString(byte[] data)
        {
            return "X'" + string.Concat((data ?? new byte[0]).Select(b => b.ToString("X2"))) + "'";
        }

        /// <summary>Bytes of an X'hex' text; empty when the text is not of that form.</summary>
        public static byte[] HexStringToByteArray(string hex)
        {
            if (hex == null || !HexStrRegex.IsMatch(hex))
            {
                return new byte[0];
            }
            return Enumerable.Range(0, (hex.Length - 3) / 2).Select(i => Convert.ToByte(hex.Substring(2 + i * 2, 2), 16)).ToArray();
        }

        /// <summary>UTF-8 text of an X'hex' value, up to the first NUL.</summary>
        public static string HexStringToString(string hex)
        {
            return BytesToString(HexStringToByteArray(hex));
        }

        internal static string BytesToString(byte[] data)
        {
            var end = Array.IndexOf(data, (byte)0);
            return Encoding.UTF8.GetString(data, 0, end < 0 ? data.Length : end);
        }
    }

    public class DcmStringElement : DcmElement
    {
        public DcmStringElement() : base("string") { }

        public DcmStringElement(int size, uint max, uint min, int level, string levelPolicy, int xmlSize)
            : base("string", size, max, min, level, levelPolicy, xmlSize) { }

        protected DcmStringElement(string type, int size, uint max, uint min, int level, string levelPolicy, int xmlSize)
            : base(type, size, max, min, level, levelPolicy, xmlSize) { }

        protected DcmStringElement(string type) : base(type) { }

        [XmlIgnore]
        public string Value { get => Text; set => Text = value; }
    }

    /// <summary>Long string.</summary>
    public class DcmLStringElement : DcmStringElement
    {
        public DcmLStringElement() : base("lstring") { }

        public DcmLStringElement(int size, uint max, uint min, int level, string levelPolicy, int xmlSize)
            : base("lstring", size, max, min, level, levelPolicy, xmlSize) { }
    }

    public class DcmBinaryElement : DcmElement
    {
        public DcmBinaryElement() : base("binary") { }

        public DcmBinaryElement(int size, uint max, uint min, int level, string levelPolicy, int xmlSize)
            : base("binary", size, max, min, level, levelPolicy, xmlSize) { }

        [XmlIgnore]
        public byte[] Value { get => HexStringToByteArray(Text); set => Text = ToHexString(value); }
    }

    /// <summary>Unsigned number between min and max.</summary>
    public class DcmURangeElement : DcmElement
    {
        public DcmURangeElement() : base("urange") { }

        public DcmURangeElement(int size, uint max, uint min, int level, string levelPolicy, int xmlSize)
            : base("urange", size, max, min, level, levelPolicy, xmlSize) { }

        [XmlAttribute("max")]
        public uint Max { get => m_max; set => m_max = value; }

        [XmlAttribute("min")]
        public uint Min { get => m_min; set => m_min = value; }

        /// <summary>0 when the element has no text.</summary>
        [XmlIgnore]
        public uint Value { get => string.IsNullOrEmpty(Text) ? 0 : uint.Parse(Text); set => Text = value.ToString(); }
    }
}
