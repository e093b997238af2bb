using Selnevel.BRIDEMEX.MC.LocalConfig;
using System.DirectoryServices.AccountManagement;
using static Selnevel.BRIDEMEX.MC.Account.LdapSettings;
using Newtonsoft.Json;

namespace Selnevel.BRIDEMEX.MC.Account
{
    /// <summary>
    /// LDAP settings
    /// </summary>
    public class LdapServerSettings
    {
        /// <summary>
        /// Enable IWA
        /// </summary>
        [JsonProperty(PropertyName = "enableIwa")]
        public bool EnableIwa { get; set; }

        /// <summary>
        /// Use SSL connection
        /// </summary>
        [JsonProperty(PropertyName = "useSsl")]
        public bool UseSsl { get; set; }

        /// <summary>
        /// Allow users who are registered in LDAP server
        /// </summary>
        [JsonProperty(PropertyName = "enableLDAPUserLogin")]
        public bool EnableLDAPUserLogin { get; set; }

        /// <summary>
        /// The LDAP server address
        /// </summary>
        [JsonProperty(PropertyName = "serverAddress")]
        public string ServerAddress { get; set; }

        /// <summary>
        /// LDAP groups which belongs to Admin role
        /// </summary>
        [JsonProperty(PropertyName = "adminGroups")]
        public string[] AdminGroups { get; set; }

        /// <summary>
        /// LDAP groups which belongs to Manager role
        /// </summary>
        [JsonProperty(PropertyName = "managerGroups")]
        public string[] ManagerGroups { get; set; }

        /// <summary>
        /// LDAP groups which belongs to User role
        /// </summary>
        [JsonProperty(PropertyName = "userGroups")]
        public string[] UserGroups { get; set; }

        /// <summary>
        /// Region based LDAP settings
        /// </summary>
        [JsonProperty(PropertyName = "region")]
        public LdapRegionSettings RegionSettings { get; set; }
    }
}
