/*
 * Uses the same device_configuration root as DcmSettingsV1NCA but builds on DcmRoot, so it gets
 * the encrypting serialize and deserialize calls. It holds the security policy settings as a
 * security_policy_settings field instead of inheriting them.
 */
using Selnevel.BRIDEMEX.MC.Plugin.PrinterDcm.Commons.DcmData;
using System.Xml.Serialization;

namespace Selnevel.BRIDEMEX.MC.Plugin.PrinterDcm.Commons.DcmXmlData
{
    [XmlRoot("device_configuration")]
    public class DcmSettingsV1NCASerializer : DcmRoot
    {
        [XmlElement("dcm_settings")]
        public DcmSettingsNCA dcmSettings = new DcmSettingsNCA();
        [XmlElement(ElementName = "security_policy_settings")]
        public DcmSecurityPolicySettingsV1._SecurityPolicySettings securityPolicySettings = new DcmSecurityPolicySettingsV1._SecurityPolicySettings();
    }
}
