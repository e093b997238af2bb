/*
 * Describes the dcm_settings block of a second-generation XPT file. Compared with DcmSettingsXPT
 * it omits option_xml_file, security_policy_changed_count and tray_info, adds disp_lang_region and
 * orders the fields differently. Password remains the only cryptable field.
 */
using Selnevel.BRIDEMEX.MC.Plugin.PrinterDcm.Commons.DcmData;
using System.Xml.Serialization;

namespace Selnevel.BRIDEMEX.MC.Plugin.PrinterDcm.Commons.DcmXmlData
{
    public class DcmSettingsXPTGen2
    {
        [XmlElement("device_id")]
        public DcmBinaryElement DeviceId = new DcmBinaryElement(19, 0, 0, 3, "sr", 19);
        [XmlElement("ds_no")]
        public DcmStringElement DsNo = new DcmStringElement(11, 0, 0, 3, "sr", 11);
        [XmlElement("firm_ver")]
        public DcmStringElement FirmVer = new DcmStringElement(6, 0, 0, 3, "sr", 6);
        [XmlElement("region")]
        public DcmStringElement Region = new DcmStringElement(3, 0, 0, 3, "sr", 3);
        [XmlElement("disp_lang")]
        public DcmStringElement DispLang = new DcmStringElement(3, 0, 0, 3, "sr", 3);
        [XmlElement("modelsz")]
        public DcmStringElement Modelsz = new DcmStringElement(8, 0, 0, 3, "sr", 8);
        [XmlElement("target_groups")]
        public DcmStringElement TargetGroups = new DcmStringElement(1024, 0, 0, 3, "sr", 1024);
        [XmlElement("password")]
        public DcmCryptableStringElement Password = new DcmCryptableStringElement(33, 0, 0, 3, "sr", 48);
        [XmlElement("disp_lang_region")]
        public DcmStringElement DispLangRegion = new DcmStringElement(5, 0, 0, 3, "sr", 5);
    }
}
