using System;
using System.Collections.Generic;
using System.DirectoryServices;
using System.Linq;
using System.Text;

namespace Selnevel.BRIDEMEX.MC.Account
{
    /// <summary>
    /// A user of the directory server, as LdapAuth sees it.
    /// </summary>
    public interface ILdapUser
    {
        /// <summary>
        /// Sign in to the directory server and read the user's groups.
        /// A null password signs in with the service's own credentials (integrated windows authentication).
        /// </summary>
        /// <returns>false if the user is not found</returns>
        bool SignIn(LdapServerSettings i_settings, string i_domain, string i_username, string i_password);

        /// <summary>
        /// Groups of the signed-in user (common names and distinguished names).
        /// </summary>
        IEnumerable<string> Groups { get; }
    }

    /// <summary>
    /// Sets the regions of a LDAP user (region based role mapping); implemented where regions are kept.
    /// </summary>
    public interface ILdapUserRegions
    {
        void SetUserRegions(Guid userId, IEnumerable<Guid> regionIds);
    }

    /// <summary>
    /// Directory server user through System.DirectoryServices (bind, then search by sAMAccountName).
    /// </summary>
    public class LdapUser : ILdapUser
    {
        public IEnumerable<string> Groups { get; private set; } = new string[0];

        public bool SignIn(LdapServerSettings i_settings, string i_domain, string i_username, string i_password)
        {
            var path = "LDAP://" + (string.IsNullOrEmpty(i_settings.ServerAddress) ? i_domain : i_settings.ServerAddress);
            var auth = i_settings.UseSsl ? AuthenticationTypes.SecureSocketsLayer : AuthenticationTypes.Secure;
            using (var entry = i_password == null ? new DirectoryEntry(path) :
                new DirectoryEntry(path, i_domain + "\\" + i_username, i_password, auth))
            using (var searcher = new DirectorySearcher(entry, "(sAMAccountName=" + Escape(i_username) + ")", new[] { "memberOf" }))
            {
                var result = searcher.FindOne();
                if (result == null)
                {
                    return false;
                }
                var dns = result.Properties["memberOf"].Cast<object>().Select(o => o.ToString()).ToList();
                Groups = dns.Concat(dns.Select(CommonName)).ToList();
                return true;
            }
        }

        /// <summary>
        /// "CN=Admins,OU=Groups,DC=example" gives "Admins".
        /// </summary>
        private static string CommonName(string i_dn)
        {
            var first = i_dn.Split(',')[0];
            return first.StartsWith("CN=", StringComparison.OrdinalIgnoreCase) ? first.Substring(3) : first;
        }

        /// <summary>
        /// Escape a value for a search filter (RFC 4515).
        /// </summary>
        private static string Escape(string i_value)
        {
            var sb = new StringBuilder();
            foreach (var c in i_value)
            {
                if (c == '\\' || c == '*' || c == '(' || c == ')' || c == '\0')
                    sb.AppendFormat("\\{0:x2}", (int)c);
                else
                    sb.Append(c);
            }
            return sb.ToString();
        }
    }
}
