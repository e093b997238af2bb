using System;

namespace Selnevel.BRIDEMEX.MC.Plugin.PrinterDcm.Commons.DcmXmlData
{
    /// <summary>Marks the member that holds the security policy settings of a DCM settings root.</summary>
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
    public class DcmSecurityPolicyConfigAttribute : Attribute
    {
        public DcmSecurityPolicyConfigAttribute(bool isSecurityPolicyConfig)
        {
            IsSecurityPolicyConfig = isSecurityPolicyConfig;
        }

        public bool IsSecurityPolicyConfig { get; }
    }
}
