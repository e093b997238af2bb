/*
 * Maps the NCA address book DCM settings XML: a device_configuration root with dcm_settings and
 * address_book_settings elements, the latter holding the full path to an XML file.
 */
using Selnevel.BRIDEMEX.MC.Plugin.PrinterDcm.Commons.DcmXmlData;
using System.Xml.Serialization;

namespace Selnevel.BRIDEMEX.MC.Plugin.PrinterAbm.DTO.MA.Xml
{
    [XmlRoot("device_configuration")]
    public class NcaAddressbookDcmSettings : DcmRoot
    {
        /// <summary>
        /// Both child objects are created at construction, so a new instance always has them.
        /// </summary>
        [XmlElement("dcm_settings")]
        public DcmSettingsNCA dcmSettings = new DcmSettingsNCA();

        [XmlElement(ElementName = "address_book_settings")]
        public AddressBookSettings addressBookSettings = new AddressBookSettings();
    }

    public class AddressBookSettings
    {

        [XmlElement("fullpath_to_xml_file")]
        public DcmStringElement fullpathToXmlFile = new DcmStringElement(0, 0, 0, 3, "sr", 0);
    }
}
