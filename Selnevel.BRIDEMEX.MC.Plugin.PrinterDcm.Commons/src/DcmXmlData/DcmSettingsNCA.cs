/*
 * Describes the dcm_settings block of an NCA device file: a nested compact group of identity
 * fields followed by password, crypt_type and security_policy_changed_count. Each field is a
 * DcmElement subtype created with fixed constructor arguments, and the serializer emits the fields
 * in the order reflection lists them.
 */
using Selnevel.BRIDEMEX.MC.Plugin.PrinterDcm.Commons.DcmData;
using System.Xml.Serialization;

namespace Selnevel.BRIDEMEX.MC.Plugin.PrinterDcm.Commons.DcmXmlData
{
    public class DcmSettingsNCA
    {
        /// <summary>
        /// Serialized as the compact element; DcmXmlDataAnalyzerBase.GetDeviceType classifies a
        /// file as NCA when exactly one compact element is present.
        /// </summary>
        public class _DcmSettingsCompact
        {
            [XmlElement("device_id")]
            public DcmBinaryElement DeviceId = new DcmBinaryElement(18, 0, 0, 3, "rp", 18);
            [XmlElement("ds_no")]
            public DcmStringElement DsNo = new DcmStringElement(8, 0, 0, 3, "rp", 8);
            [XmlElement("firm_ver")]
            public DcmStringElement FirmVer = new DcmStringElement(5, 0, 0, 3, "rp", 5);
            [XmlElement("region")]
            public DcmStringElement Region = new DcmStringElement(4, 0, 0, 3, "rp", 10);
            [XmlElement("disp_lang")]
            public DcmStringElement DispLang = new DcmStringElement(1, 0, 0, 3, "rp", 2);
            [XmlElement("modelsz")]
            public DcmStringElement Modelsz = new DcmStringElement(4, 0, 0, 3, "rp", 4);
            [XmlElement("target_groups")]
            public DcmStringElement TargetGroups = new DcmStringElement(1, 0, 0, 3, "rp", 55);
            [XmlElement("bin_order")]
            public DcmStringElement BinOrder = new DcmStringElement(1, 0, 0, 3, "rp", 6);
        }

        [XmlElement("compact")]
        public _DcmSettingsCompact Compact = new _DcmSettingsCompact();
        /// <summary>
        /// The only cryptable field here. DcmRoot's reflective walk reaches it, and it also walks
        /// into Compact because that type is neither primitive nor a DcmElement.
        /// </summary>
        [XmlElement("password")]
        public DcmCryptableStringElement Password = new DcmCryptableStringElement(33, 0, 0, 3, "rp", 16);
        [XmlElement("crypt_type")]
        public DcmStringElement CryptType = new DcmStringElement(4, 0, 0, 3, "rp", 3);
        [XmlElement("security_policy_changed_count")]
        public DcmURangeElement SecurityPolicyChangedCount = new DcmURangeElement(4, 4294967295, 0, 3, "rp", 1);
    }
}
