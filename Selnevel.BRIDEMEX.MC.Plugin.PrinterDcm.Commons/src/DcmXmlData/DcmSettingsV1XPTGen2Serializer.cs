/*
 * Maps a device_configuration XML document, holding dcm_settings and security_policy_settings
 * elements, onto two public fields for XmlSerializer.
 */
using System.Xml.Serialization;

using Selnevel.BRIDEMEX.MC.Plugin.PrinterDcm.Commons.DcmXmlData;

namespace Selnevel.BRIDEMEX.MC.Plugin.PrinterDcm.Commons.DcmXmlData
{
    /// <summary>
    /// Both fields start as new instances, so input missing either element still yields non-null
    /// settings.
    /// </summary>
    [XmlRoot("device_configuration")]
    public class DcmSettingsV1XPTGen2Serializer : DcmRoot
    {
        /**
         * New dcmSettings
         */
        [XmlElement("dcm_settings")]
        public DcmSettingsXPTGen2 dcmSettings = new DcmSettingsXPTGen2();

        /**
         * New securityPolicySettings
         */
        [XmlElement(ElementName = "security_policy_settings")]
        public DcmSecurityPolicySettingsV1._SecurityPolicySettings securityPolicySettings = new DcmSecurityPolicySettingsV1._SecurityPolicySettings();

    }

}
