/*
 * Base for DCM XML documents that turns an object graph into XML text and back, encrypting marked
 * elements with a password-derived key. Serialize and SerializeNca first encrypt the instance in
 * place through the reflective walk in _C, then hand it to XmlSerializer. The Deserialize
 * overloads parse first and then decrypt the new object with a key built the same way. The plain
 * variants use Crypt.GetKey with isBigEndian false, and the Nca variants use Crypt.GetKeyNca with
 * a caller-chosen endianness, so a file must be read with the same variant that wrote it.
 */
using Selnevel.BRIDEMEX.MC.Plugin.PrinterDcm.Commons.DcmData;
using System.IO;
using System.Xml;
using System.Xml.Serialization;

namespace Selnevel.BRIDEMEX.MC.Plugin.PrinterDcm.Commons.DcmXmlData
{
    public class DcmRoot
    {
        public static readonly string ns = "http://www.selnevel.com/ns/active/deviceConfigurationManagement";
        /// <summary>
        /// Maps the empty prefix to ns, so the namespace is written as the default xmlns on the
        /// root and the elements carry no prefix.
        /// </summary>
        public static readonly XmlSerializerNamespaces xmlns = new XmlSerializerNamespaces(new XmlQualifiedName[]
        {
            new XmlQualifiedName("", ns),
        });

        public class XmlInformation
        {
            [XmlElement("version")]
            public string Vertion { get; set; } = "00.01";

            [XmlElement("unicode_support")]
            public string UnicodeSupport { get; set; } = string.Empty;
        }

        [XmlElement("xml_information")]
        public XmlInformation xmlInfo { get; set; } = new XmlInformation();

        public string Serialize(string passwd)
        {
            // Encryption changes the cryptable fields of this instance and is not undone after
            // writing, so the object holds encrypted values once this returns.
            Encrypt(Crypt.GetKey(passwd), false);
            return _Serialize();
        }

        public string SerializeNca(string passwd, bool isBigEndian = true)
        {
            Encrypt(Crypt.GetKeyNca(passwd), isBigEndian);
            return _Serialize();
        }

        private string _Serialize()
        {
            // StringWriterUtf8 makes the XML declaration name UTF-8 instead of the UTF-16 that a
            // plain StringWriter reports; NewLine is set to a bare LF.
            var str = new StringWriterUtf8()
            {
                NewLine = "\n",
            };
            // Uses the runtime type, so a subclass such as DcmSettingsV1XPTSerializer is written
            // with its own XmlRoot and fields.
            var serializer = new XmlSerializer(this.GetType(), ns);
            serializer.Serialize(str, this, xmlns);
            str.Flush();
            return str.ToString();
        }

        public static T Deserialize<T>(Stream xml, string passwd) where T : DcmRoot
        {
            byte[] key = Crypt.GetKey(passwd);
            return _Deserialize<T>(xml, key, false);
        }

        public static T DeserializeNca<T>(Stream xml, string passwd, bool isBigEndian = true) where T : DcmRoot
        {
            byte[] key = Crypt.GetKeyNca(passwd);
            return _Deserialize<T>(xml, key, isBigEndian);
        }

        public static T DeserializeNca<T>(string xml, string passwd, bool isBigEndian = true) where T : DcmRoot
        {
            byte[] key = Crypt.GetKeyNca(passwd);
            return _Deserialize<T>(xml, key, isBigEndian);
        }

        public static T Deserialize<T>(string xml, string passwd) where T : DcmRoot
        {
            byte[] key = Crypt.GetKey(passwd);
            return _Deserialize<T>(xml, key, false);
        }

        private static T _Deserialize<T>(string xml, byte[] key, bool isBigEndian) where T : DcmRoot
        {
            var sr = new StringReader(xml);
            var serializer = new XmlSerializer(typeof(T), ns);
            T obj = (T)serializer.Deserialize(sr);
            // Decryption runs after parsing because the serializer only fills the elements with
            // the text as it is stored in the file.
            obj.Decrypt(key, isBigEndian);
            return obj;
        }

        private static T _Deserialize<T>(Stream xml, byte[] key, bool isBigEndian) where T : DcmRoot
        {
            var serializer = new XmlSerializer(typeof(T), ns);
            T obj = (T)serializer.Deserialize(xml);
            obj.Decrypt(key, isBigEndian);
            return obj;
        }

        public void Encrypt(byte[] key, bool isBigEndian)
        {
            _C(this, key, true, isBigEndian);
        }

        public void Decrypt(byte[] key, bool isBigEndian)
        {
            _C(this, key, false, isBigEndian);
        }

        /// <summary>
        /// Walks the public fields of obj found by reflection. A DcmCryptableElement is encrypted
        /// or decrypted in place. Any other field whose type is not primitive or string, and whose
        /// value is not a DcmElement, is descended into. The cryptable test comes first, so a
        /// cryptable element is transformed rather than skipped by the DcmElement test. Only fields
        /// are visited, so values held in properties, such as xmlInfo, are not reached. A null obj
        /// ends the branch.
        /// </summary>
        private void _C(object obj, byte[] key, bool encrypt, bool isBigEndian)
        {
            if (obj == null)
            {
                return;
            }

            foreach (var field in obj.GetType().GetFields())
            {
                var value = field.GetValue(obj);
                var cryptableElement = value as DcmCryptableElement;
                if (cryptableElement != null)
                {
                    if (encrypt)
                    {
                        cryptableElement.Encrypt(key, isBigEndian);
                    }
                    else
                    {
                        cryptableElement.Decrypt(key, isBigEndian);
                    }
                }
                else if (!field.FieldType.IsPrimitive &&
                    field.FieldType != typeof(string) &&
                    !(value is DcmElement))
                {
                    // For an object array each item is walked, and the array value itself is then
                    // passed on as well.
                    if (field.FieldType.IsArray && value is object[])
                    {
                        foreach (var obj1 in value as object[])
                        {
                            _C(obj1, key, encrypt, isBigEndian);
                        }
                    }

                    _C(value, key, encrypt, isBigEndian);
                }
            }
        }

    }
}
