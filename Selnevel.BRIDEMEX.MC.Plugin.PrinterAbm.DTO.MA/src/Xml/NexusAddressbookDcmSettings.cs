/*
 * Maps a device_configuration XML document for XmlSerializer: a dcm_settings block of device
 * fields and an address_book_settings block holding one path. Every field starts as a DCM element
 * object built from fixed constructor arguments, so a fresh instance already has those settings
 * before deserialization replaces any element it finds.
 */
using Selnevel.BRIDEMEX.MC.Plugin.PrinterDcm.Commons.DcmXmlData;
using System.Xml.Serialization;

namespace Selnevel.BRIDEMEX.MC.Plugin.PrinterAbm.DTO.MA.Xml
{
    [XmlRoot("device_configuration")]
    public class NexusAddressbookDcmSettings : DcmRoot
    {
        /// <summary>
        /// The XmlElement name, not the field name, sets the tag, so renaming the field leaves the
        /// XML format unchanged.
        /// </summary>
        [XmlElement("dcm_settings")]
        public DcmSettingsNexus dcmSettings = new DcmSettingsNexus();

        [System.Xml.Serialization.XmlElement(ElementName = "address_book_settings")]
        public AddressBookSettingsNexus addressBookSettings = new AddressBookSettingsNexus();

        public class DcmSettingsNexus
        {
            [XmlElement("device_id")]
            public DcmBinaryElement DeviceId = new DcmBinaryElement(19, 0U, 0U, 3, "rp", 19);
            [System.Xml.Serialization.XmlElement("ds_no")]
            public DcmStringElement DsNo = new DcmStringElement(11, 0U, 0U, 3, "rp", 11);
            [System.Xml.Serialization.XmlElement("firm_ver")]
            public DcmStringElement FirmVer = new DcmStringElement(6, 0U, 0U, 3, "rp", 6);
            [System.Xml.Serialization.XmlElement("region")]
            public DcmStringElement Region = new DcmStringElement(3, 0U, 0U, 3, "rp", 3);
            [System.Xml.Serialization.XmlElement("disp_lang")]
            public DcmStringElement DispLang = new DcmStringElement(3, 0U, 0U, 3, "rp", 3);
            [System.Xml.Serialization.XmlElement("disp_lang_region")]
            public DcmStringElement DispLangRegion = new DcmStringElement(3, 0U, 0U, 3, "rp", 3);
            [System.Xml.Serialization.XmlElement("modelsz")]
            public DcmStringElement Modelsz = new DcmStringElement(8, 0U, 0U, 3, "rp", 8);
            [System.Xml.Serialization.XmlElement("target_groups")]
            public DcmStringElement TargetGroups = new DcmStringElement(1024, 0U, 0U, 3, "rp", 1024);
            [System.Xml.Serialization.XmlElement("password")]
            public DcmCryptableBinaryElement Password = new DcmCryptableBinaryElement(16, 0U, 0U, 3, "rp", 33);
        }

        public class AddressBookSettingsNexus
        {
            /// <summary>
            /// Unlike the dcm_settings fields, this element is built with "sr" in place of "rp".
            /// </summary>
            [System.Xml.Serialization.XmlElement("fullpath_to_xml_file")]
            public DcmStringElement fullpathToXmlFile = new DcmStringElement(1024, 0U, 0U, 3, "sr", 1024);
        }
    }
}
