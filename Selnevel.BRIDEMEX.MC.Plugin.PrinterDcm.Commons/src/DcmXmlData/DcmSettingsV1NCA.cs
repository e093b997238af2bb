/*
 * Root device_configuration document for NCA that adds a dcm_settings element to the security
 * policy settings it inherits.
 */
using System.Xml.Serialization;

namespace Selnevel.BRIDEMEX.MC.Plugin.PrinterDcm.Commons.DcmXmlData
{
    [XmlRoot("device_configuration")]
    public class DcmSettingsV1NCA : DcmSecurityPolicySettingsV1
    {
        [XmlElement("dcm_settings")]
        public DcmSettingsNCA dcmSettings = new DcmSettingsNCA();
    }
}
