/*
 * Builds security policy objects for version 01.00, the only version it accepts.
 * CreateSecurityPolicyInstance reads a version from flat dictionaries and fills a
 * SecurityPolicyBase using the mapping tables for that version. CreateDcmSecurityPolicyInstance
 * turns a SecurityPolicyBase into its DCM V1 settings form. Any other version throws
 * ArgumentException.
 */
using Selnevel.BRIDEMEX.MC.Plugin.PrinterDcm.Commons.DcmData;
using Selnevel.BRIDEMEX.MC.Plugin.PrinterDcm.DTO.MA.SecurityPolicy;

namespace Selnevel.BRIDEMEX.MC.Plugin.PrinterDcm.Commons.DcmXmlData
{
    public static class SecurityPolicySettingsFactory
    {
        public static IDcmSecurityPolicySettings CreateDcmSecurityPolicyInstance(SecurityPolicyBase policy)
        {
            if (policy.Version == "01.00")
            {
                DcmSecurityPolicySettingsV1 instance = new DcmSecurityPolicySettingsV1();
                instance.FromSecurityPolicy(policy);
                return instance;
            }
            throw new System.ArgumentException("Unknows policy version: " + policy.Version + ".");
        }

        public static SecurityPolicyBase CreateSecurityPolicyInstance(SecurityPolicyDictionaries dicts)
        {
            if (dicts.Strs.ContainsKey("SecurityPolicySettings.Policy.MajorVersion") &&
                dicts.Strs.ContainsKey("SecurityPolicySettings.Policy.MinorVersion"))
            {

                // The version is joined verbatim, so major "01" and minor "00" give "01.00". Major
                // "1" and minor "0" give "1.0", which GetSecurityPolicyMappings rejects.
                var version = dicts.Strs["SecurityPolicySettings.Policy.MajorVersion"] + "." +
                    dicts.Strs["SecurityPolicySettings.Policy.MinorVersion"];

                SecurityPolicyBase instance = new SecurityPolicyBase();
                instance.FromDictionaries(dicts, GetSecurityPolicyMappings(version));
                return instance;
            }
            throw new System.ArgumentException("Invalid data.");
        }

        public static SecurityPolicyMappings GetSecurityPolicyMappings(string version)
        {
            if (version == "01.00")
            {
                // Uses the static Bools, Nums and Strs tables of DcmSecurityPolicySettingsV1 as
                // the key mappings.
                return new SecurityPolicyMappings
                {
                    Bools = DcmSecurityPolicySettingsV1.Bools,
                    Nums = DcmSecurityPolicySettingsV1.Nums,
                    Strs = DcmSecurityPolicySettingsV1.Strs
                };
            }
            throw new System.ArgumentException("Unknows policy version: " + version + ".");
        }
    }
}
