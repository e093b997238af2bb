/*
 * Describes the dcm_settings block of an XPT device file as a flat list of DcmElement fields,
 * declared in alphabetical order of their element names. Password is the only
 * DcmCryptableStringElement, so it is the only value DcmRoot encrypts or decrypts when this type
 * is part of a serializer document.
 */
using Selnevel.BRIDEMEX.MC.Plugin.PrinterDcm.Commons.DcmData;
using System.Xml.Serialization;

namespace Selnevel.BRIDEMEX.MC.Plugin.PrinterDcm.Commons.DcmXmlData
{
    public class DcmSettingsXPT
    {
        [XmlElement("device_id")]
        public DcmBinaryElement DeviceId = new DcmBinaryElement(19, 0, 0, 3, "sr", 19);
        [XmlElement("disp_lang")]
        public DcmStringElement DispLang = new DcmStringElement(3, 0, 0, 3, "sr", 3);
        [XmlElement("ds_no")]
        public DcmStringElement DsNo = new DcmStringElement(11, 0, 0, 3, "sr", 11);
        [XmlElement("firm_ver")]
        public DcmStringElement FirmVer = new DcmStringElement(6, 0, 0, 3, "sr", 6);
        [XmlElement("modelsz")]
        public DcmStringElement Modelsz = new DcmStringElement(8, 0, 0, 3, "sr", 8);
        [XmlElement("option_xml_file")]
        public DcmLStringElement OptionXmlFile = new DcmLStringElement(12, 0, 0, 3, "sr", 12);
        [XmlElement("password")]
        public DcmCryptableStringElement Password = new DcmCryptableStringElement(33, 0, 0, 3, "sr", 48);
        [XmlElement("region")]
        public DcmStringElement Region = new DcmStringElement(3, 0, 0, 3, "sr", 3);
        [XmlElement("security_policy_changed_count")]
        public DcmURangeElement SecurityPolicyChangedCount = new DcmURangeElement(4, 4294967295, 0, 1, "dd", 4);
        /// <summary>
        /// This is the comma-separated list that DcmXmlDataAnalyzerXpt reads directly under
        /// dcm_settings to derive the command ID.
        /// </summary>
        [XmlElement("target_groups")]
        public DcmStringElement TargetGroups = new DcmStringElement(1024, 0, 0, 3, "sr", 1024);
        [XmlElement("tray_info")]
        public DcmBinaryElement TrayInfo = new DcmBinaryElement(60, 0, 0, 3, "sr", 60);
    }
}
