using System;
using System.Linq;
using System.Text;
using System.Xml.Serialization;
using Selnevel.BRIDEMEX.MC.Plugin.PrinterDcm.Commons.DcmData;

namespace Selnevel.BRIDEMEX.MC.Plugin.PrinterDcm.Commons.DcmXmlData
{
    /// <summary>
    /// An element whose text is stored encrypted: Text holds X'hex' of the cipher bytes and XmlValue
    /// the plain value. The plain bytes are padded with zeros to Size, then to the AES block, so
    /// xml_size is the cipher length (e.g. size 33 gives 48).
    /// </summary>
    public abstract class DcmCryptableElement : DcmElement
    {
        protected DcmCryptableElement(string type) : base(type) { }

        protected DcmCryptableElement(string type, int size, uint max, uint min, int level, string levelPolicy, int xmlSize)
            : base(type, size, max, min, level, levelPolicy, xmlSize) { }

        /// <summary>Plain value as bytes; null when there is no value.</summary>
        protected abstract byte[] GetBytes(bool isBigEndian);

        protected abstract void SetBytes(byte[] data, bool isBigEndian);

        /// <summary>Plain value in the form dcm.xml shows it once decrypted (text, X'hex' or number).</summary>
        internal abstract string PlainText { get; set; }

        public void Encrypt(byte[] key, bool isBigEndian)
        {
            var data = GetBytes(isBigEndian);
            if (data == null)
            {
                Text = null;
                return;
            }
            if (data.Length < Size)
            {
                Array.Resize(ref data, Size);
            }
            Text = ToHexString(Crypt.Encrypt(key, data));
        }

        /// <summary>An absent element (null Text) keeps its value.</summary>
        public void Decrypt(byte[] key, bool isBigEndian)
        {
            if (Text == null)
            {
                return;
            }
            SetBytes(Crypt.Decrypt(key, HexStringToByteArray(Text)), isBigEndian);
        }

        /// <summary>A cryptable element of the given type attribute; null for other types.</summary>
        internal static DcmCryptableElement Create(string type)
        {
            return new DcmCryptableElement[] { new DcmCryptableStringElement(), new DcmCryptableBinaryElement(), new DcmCryptableURangeElement() }
                .FirstOrDefault(e => e.Type == type);
        }
    }

    public class DcmCryptableStringElement : DcmCryptableElement
    {
        public DcmCryptableStringElement() : base("crypt_string") { }

        public DcmCryptableStringElement(int size, uint max, uint min, int level, string levelPolicy, int xmlSize)
            : base("crypt_string", size, max, min, level, levelPolicy, xmlSize) { }

        [XmlIgnore]
        public string XmlValue { get; set; }

        internal override string PlainText { get => XmlValue; set => XmlValue = value; }

        protected override byte[] GetBytes(bool isBigEndian) => XmlValue == null ? null : Encoding.UTF8.GetBytes(XmlValue);

        protected override void SetBytes(byte[] data, bool isBigEndian) => XmlValue = BytesToString(data);
    }

    public class DcmCryptableBinaryElement : DcmCryptableElement
    {
        public DcmCryptableBinaryElement() : base("crypt_binary") { }

        public DcmCryptableBinaryElement(int size, uint max, uint min, int level, string levelPolicy, int xmlSize)
            : base("crypt_binary", size, max, min, level, levelPolicy, xmlSize) { }

        [XmlIgnore]
        public byte[] XmlValue { get; set; }

        internal override string PlainText { get => ToHexString(XmlValue); set => XmlValue = HexStringToByteArray(value); }

        protected override byte[] GetBytes(bool isBigEndian) => XmlValue;

        /// <summary>The block padding is cut back to Size.</summary>
        protected override void SetBytes(byte[] data, bool isBigEndian) => XmlValue = Size > 0 && data.Length > Size ? data.Take(Size).ToArray() : data;
    }

    public class DcmCryptableURangeElement : DcmCryptableElement
    {
        public DcmCryptableURangeElement() : base("crypt_urange") { }

        public DcmCryptableURangeElement(int size, uint max, uint min, int level, string levelPolicy, int xmlSize)
            : base("crypt_urange", size, max, min, level, levelPolicy, xmlSize) { }

        [XmlAttribute("max")]
        public uint Max { get => m_max; set => m_max = value; }

        [XmlAttribute("min")]
        public uint Min { get => m_min; set => m_min = value; }

        [XmlIgnore]
        public uint XmlValue { get; set; }

        internal override string PlainText { get => XmlValue.ToString(); set => XmlValue = uint.Parse(value); }

        /// <summary>Byte count of the number: Size, at most 4 (4 when unknown).</summary>
        private int Width => Size > 0 && Size < 4 ? Size : 4;

        /// <summary>Bit shift of byte i of the number in the given byte order.</summary>
        private int Shift(int i, bool isBigEndian) => 8 * (isBigEndian ? Width - 1 - i : i);

        protected override byte[] GetBytes(bool isBigEndian)
        {
            return Enumerable.Range(0, Width).Select(i => (byte)(XmlValue >> Shift(i, isBigEndian))).ToArray();
        }

        protected override void SetBytes(byte[] data, bool isBigEndian)
        {
            XmlValue = (uint)Enumerable.Range(0, Math.Min(Width, data.Length)).Sum(i => (long)data[i] << Shift(i, isBigEndian));
        }
    }
}
