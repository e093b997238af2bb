using System;
using System.Collections.Generic;
using System.Linq;
using NLog;
using Selnevel.BRIDEMEX.MC.Account.DBModel;
using Selnevel.BRIDEMEX.MC.Commons.ReflectionUtils;

namespace Selnevel.BRIDEMEX.MC.Account
{
    /// <summary>
    /// Signs LDAP users in: the directory server checks the user, its groups give the roles (and regions),
    /// and the user is kept as a local account named "domain\username" without a password.
    /// </summary>
    internal class LdapAuth
    {
        private static Logger s_logger = LogManager.GetCurrentClassLogger();
        private static readonly InstanceFactory<ILdapUserRegions> s_regions = new InstanceFactory<ILdapUserRegions>();

        private readonly DbAccessor m_db;
        private readonly Type m_typeOfLdapUser;

        public LdapAuth(DbAccessor i_db, Type i_typeOfLdapUser)
        {
            m_db = i_db;
            m_typeOfLdapUser = i_typeOfLdapUser ?? typeof(LdapUser);
        }

        /// <summary>
        /// Sign in with "domain\username" and password.
        /// </summary>
        public UserEntity SignIn(string i_name, string i_password)
        {
            var settings = LdapSettings.Load();
            if (settings == null || !settings.EnableLDAPUserLogin || string.IsNullOrEmpty(i_password))
            {
                return null;
            }
            var names = i_name.Split(new[] { '\\' }, 2);
            return SignIn(settings, names[0], names[1], i_password);
        }

        /// <summary>
        /// Sign in a user already authenticated by windows.
        /// </summary>
        public UserEntity IWA(string i_domain, string i_username)
        {
            var settings = LdapSettings.Load();
            if (settings == null || !settings.EnableIwa)
            {
                return null;
            }
            return SignIn(settings, i_domain, i_username, null);
        }

        private UserEntity SignIn(LdapServerSettings i_settings, string i_domain, string i_username, string i_password)
        {
            var ldapUser = (ILdapUser)Activator.CreateInstance(m_typeOfLdapUser);
            try
            {
                if (!ldapUser.SignIn(i_settings, i_domain, i_username, i_password))
                {
                    return null;
                }
            }
            catch (Exception ex)
            {
                s_logger.Warn("ldap ({0}): sign-in failed: {1}", i_domain, ex.Message);
                return null;
            }

            var groups = ldapUser.Groups.ToList();
            var roles = new List<string>();
            if (Match(i_settings.AdminGroups, groups)) roles.Add("Admin");
            if (Match(i_settings.ManagerGroups, groups)) roles.Add("Manager");
            if (Match(i_settings.UserGroups, groups)) roles.Add("User");
            if (!roles.Any())
            {
                s_logger.Warn("ldap ({0}): {1} is in no mapped group", i_domain, i_username);
                return null;
            }
            var useRegion = i_settings.RegionSettings?.UseRegion == true;

            var name = i_domain + "\\" + i_username;
            var entity = m_db.GetUser(name);
            if (entity == null)
            {
                entity = new UserEntity(name, null) { Roles = m_db.GetRolesOfNames(roles).ToList(), AnyRegion = !useRegion };
                entity = m_db.AddUser(entity);
            }
            else
            {
                entity.Roles.Clear();
                m_db.GetRolesOfNames(roles).ToList().ForEach(entity.Roles.Add);
                entity.AnyRegion = !useRegion;
                entity = m_db.UpdateUser(entity);
            }

            if (entity != null && useRegion)
            {
                var regionIds = i_settings.RegionSettings.Regions
                    .Where(r => Match(r.Groups, groups)).Select(r => r.RegionId).ToList();
                foreach (var regionsName in s_regions.Names)
                {
                    s_regions.Create(regionsName).SetUserRegions(entity.UserId, regionIds);
                }
            }
            return entity;
        }

        private static bool Match(IEnumerable<string> i_mapped, IEnumerable<string> i_groups)
        {
            return i_mapped != null && i_mapped.Any(m => i_groups.Contains(m, StringComparer.OrdinalIgnoreCase));
        }
    }
}
