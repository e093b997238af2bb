using Selnevel.BRIDEMEX.MC.LocalConfig;

namespace Selnevel.BRIDEMEX.MC.Account
{
    /// <summary>
    /// Where the LDAP server settings are kept: the local config ("base", "ldap$$"), as JSON of LdapServerSettings.
    /// </summary>
    public static class LdapSettings
    {
        public const string Owner = "base";
        public const string Key = "ldap$$";

        /// <summary>
        /// The LDAP server settings, or null if not configured.
        /// </summary>
        public static LdapServerSettings Load()
        {
            using (var provider = new LocalConfigProvider())
            {
                return provider.GetConfigJ<LdapServerSettings>(Owner, Key);
            }
        }
    }
}
