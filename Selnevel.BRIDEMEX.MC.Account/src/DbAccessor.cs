using System;
using System.Collections.Generic;
using System.Linq;
using System.Data.Entity;
using NLog;
using Selnevel.BRIDEMEX.MC.Account.DBModel;
using System.ComponentModel.DataAnnotations;
using Selnevel.BRIDEMEX.MC.Commons.DbUtils;

namespace Selnevel.BRIDEMEX.MC.Account
{
    /// <summary>
    /// Database access object for account module
    /// </summary>
    internal class DbAccessor : DbDisposable<AccountDbContext>
    {
        /// <summary>
        /// Get Entity of all users.
        /// </summary>
        /// <returns>Entity of all users.</returns>
        public IQueryable<UserEntity> GetUsers()
        {
            // Roles and profiles are loaded eagerly, so the entities returned can be used after
            // the query without lazy loading.
            return db.SYS_Users.Include(u => u.Roles).Include(u => u.Profiles);
        }

        /// <summary>
        /// Get users.
        /// </summary>
        /// <param name="i_ids">IDs</param>
        /// <returns>Entity of users.</returns>
        public IQueryable<UserEntity> GetUsersOfIds(IEnumerable<Guid> i_ids)
        {
            // Contains is translated into an SQL IN list, so a very large ID set produces a very
            // large query.
            return GetUsers().Where(u => i_ids.Contains(u.UserId));
        }

        /// <summary>
        /// Get Entity of user by id.
        /// </summary>
        /// <param name="i_id">The user id</param>
        /// <returns> Entity of user or null if not found.</returns>
        public UserEntity GetUser(Guid i_id)
        {
            return GetUsers().FirstOrDefault(u => u.UserId == i_id);
        }

        /// <summary>
        /// Get Entity of user by name.
        /// </summary>
        /// <param name="i_name">The username.</param>
        /// <returns> Entity of user or null if not found.</returns>
        public UserEntity GetUser(string i_name)
        {
            return GetUsers().FirstOrDefault(u => u.UserName == i_name);
        }

        /// <summary>
        /// Add user.
        /// </summary>
        /// <param name="i_entity">User to add</param>
        /// <returns>added user or null if invalid</returns>
        public UserEntity AddUser(UserEntity i_entity)
        {
            // This checks only the ID. A duplicate user name is caught by the DbUpdateException
            // below.
            if (GetUser(i_entity.UserId) != null)
            {
                s_logger.Warn("user already exist: {0}", i_entity.UserId);
                return null;
            }
            try
            {
                // Creation and password-change dates get the same instant, which marks a password
                // that has never been changed.
                i_entity.LastPasswordChangedDate = DateTime.UtcNow;
                i_entity.CreationDate = i_entity.LastPasswordChangedDate;
                // A lock time in the past means the account is not locked. This prevents a default
                // DateTime from being read as a lock.
                i_entity.LockUntil = DateTime.UtcNow.AddMinutes(-1);	// not locked
                // The entity is attached as Added explicitly, so its roles and profiles are
                // inserted with it in one SaveChanges.
                db.Entry(i_entity).State = EntityState.Added;
                db.SaveChanges();

                s_logger.Info("user created: {0}", i_entity.UserName);
                return i_entity;
            }
            catch (System.Data.Entity.Infrastructure.DbUpdateException)
            {
                // user already exist
                db.Entry(i_entity).State = EntityState.Detached;
                s_logger.Warn("username duplicate: {0}", i_entity.UserName);
                return null;
            }
        }

        /// <summary>
        /// Update user.
        /// </summary>
        /// <param name="i_entity">User to update</param>
        /// <returns>updated user or null if invalid</returns>
        public UserEntity UpdateUser(UserEntity i_entity)
        {
            // The whole entity is marked Modified, so every scalar column is written, not only the
            // changed ones.
            db.Entry(i_entity).State = EntityState.Modified;
            try
            {
                db.SaveChanges();

                s_logger.Info("user information updated: {0}({1})", i_entity.UserName, i_entity.UserId);
                return i_entity;
            }
            catch (System.Data.Entity.Infrastructure.DbUpdateException)
            {
                // user already exist
                db.Entry(i_entity).State = EntityState.Unchanged;
                s_logger.Info("username duplicate: {0}", i_entity.UserName);
                return null;
            }
        }

        /// <summary>
        /// update user login date.
        /// </summary>
        /// <param name="i_entity">User to update</param>
        public void UpdateLastLoginDate(UserEntity i_entity)
        {
            i_entity.LastLoginDate = DateTime.UtcNow;
            // A sign-in invalidates any outstanding reset ticket.
            i_entity.ClearTicket();
            db.Entry(i_entity).State = EntityState.Modified;
            db.SaveChanges();
        }

        /// <summary>
        /// update user password change date.
        /// </summary>
        /// <param name="i_entity">User to update</param>
        public void UpdateLastPasswordChangedDate(UserEntity i_entity)
        {
            i_entity.LastPasswordChangedDate = DateTime.UtcNow;
            // Every password change clears the reset ticket, so a ticket can be used at most once.
            i_entity.ClearTicket();
            db.Entry(i_entity).State = EntityState.Modified;
            db.SaveChanges();
        }

        /// <summary>
        /// Lock the user.
        /// </summary>
        /// <param name="i_entity">User to lock</param>
        /// <param name="i_duration">Timespan to lock</param>
        public void Lock(UserEntity i_entity, TimeSpan i_duration)
        {
            // The lock is measured from now, not added to an existing lock, so renewing always
            // means now plus the duration.
            i_entity.LockUntil = DateTime.UtcNow + i_duration;
            db.Entry(i_entity).State = EntityState.Modified;
            db.SaveChanges();
        }

        /// <summary>
        /// Unlock the user.
        /// </summary>
        /// <param name="i_entity">User to unlock</param>
        public void Unlock(UserEntity i_entity)
        {
            // One minute in the past keeps IsLocked false, since it tests LockUntil >= now.
            i_entity.LockUntil = DateTime.UtcNow.AddMinutes(-1);    // unlocked (less than current time)
            db.Entry(i_entity).State = EntityState.Modified;
            db.SaveChanges();
        }

        /// <summary>
        /// Delete user.
        /// </summary>
        /// <param name="i_id">The user ID</param>
        public void DeleteUser(Guid i_id)
        {
            var user = GetUser(i_id);
            if (user != null)
            {
                db.SYS_Users.Remove(user);
                db.SaveChanges();

                s_logger.Info("delete user: {0}({1})", user.UserName, user.UserId);
            }
        }

        /// <summary>
        /// Get the usage statistics of users by role name.
        /// </summary>
        /// <returns>The usage statistics dictionary</returns>
        public IDictionary<string, int> GetUserUsage()
        {
            // Adds one to the count for a key, starting at 1 when the key is new.
            var update = new Action<IDictionary<string, int>, string>((dict, key) =>
            {
                if (dict.ContainsKey(key))
                {
                    dict[key] = dict[key] + 1;
                }
                else
                {
                    dict[key] = 1;
                }
            });
            var query = db.SYS_Users.Include(u => u.Roles);
            var usage = new Dictionary<string, int>();
            // Every user is loaded with their roles and counted in memory. A user with several
            // roles adds to each of them.
            foreach (var user in query)
            {
                foreach (var role in user.Roles)
                {
                    update(usage, role.RoleName);
                }
                if (AccountProvider.IsLdapUser(user.UserName))
                {
                    // Directory-server users are also counted under "ldap", in addition to any
                    // roles they hold.
                    update(usage, "ldap");
                }
            }
            return usage;
        }

        private UserPreferenceEntity GetUserPreference(Guid i_id, String i_key)
        {
            // Find looks in the context's tracked entities before it queries. The key order is
            // user ID, then key.
            return db.SYS_UserPreferences.Find(i_id, i_key);
        }

        /// <summary>
        /// Get the preference value by key.
        /// </summary>
        /// <param name="i_id">The UserID</param>
        /// <param name="i_key">The key</param>
        /// <returns>The value. Null if not exist.</returns>
        public String GetUserPreferenceValue(Guid i_id, String i_key)
        {
            UserPreferenceEntity e = GetUserPreference(i_id, i_key);

            return e?.Value;
        }

        /// <summary>
        /// Add or Update preference item.
        /// </summary>
        /// <param name="i_id">The UserID</param>
        /// <param name="i_key">The Key</param>
        /// <param name="i_value">The Value. Max length is 1K characters.</param>
        public void SetUserPreference(Guid i_id, String i_key, String i_value)
        {
            var preference = GetUserPreference(i_id, i_key);
            // This is an upsert: an existing row is modified and a missing one is added. The 1K
            // limit is not checked here.
            var state = EntityState.Modified;
            if (preference == null)
            {
                preference = new UserPreferenceEntity() { UserId = i_id, Key = i_key };
                state = EntityState.Added;
            }
            preference.Value = i_value;
            db.Entry(preference).State = state;
            db.SaveChanges();
        }

        /// <summary>
        /// Delete preference item
        /// </summary>
        /// <param name="i_id">The UserID</param>
        /// <param name="i_key">The Key</param>
        public void DeleteUserPreference(Guid i_id, String i_key)
        {
            UserPreferenceEntity entity = GetUserPreference(i_id, i_key);
            if (entity != null)
            {
                db.SYS_UserPreferences.Remove(entity);
                db.SaveChanges();
            }
        }

        /// <summary>
        /// Get Entity of all roles.
        /// </summary>
        /// <returns>Entity of all roles.</returns>
        public IQueryable<RoleEntity> GetRoles()
        {
            return db.SYS_Roles;
        }

        /// <summary>
        /// Get Entity of roles by roleNames
        /// </summary>
        /// <param name="i_roles">Role names</param>
        /// <returns>roles. If one of the role is not found, it will be ignore. If no role was found, empty enumerator returned.</returns>
        public IQueryable<RoleEntity> GetRolesOfNames(IEnumerable<string> i_roles)
        {
            // Names that match no role are skipped, and an empty name list gives no roles.
            return GetRoles().Where(r => i_roles.Contains(r.RoleName));
        }

        /// <summary>
        /// Get Entity of role by name.
        /// </summary>
        /// <param name="i_name">The role name.</param>
        /// <returns> Entity of role or null if not found.</returns>
        public RoleEntity GetRole(string i_name)
        {
            // Users are loaded with the role so the role can be converted together with its
            // members.
            return GetRoles().Include(r => r.Users).FirstOrDefault(r => r.RoleName == i_name);
        }

        /// <summary>
        /// Update role.
        /// </summary>
        /// <param name="i_entity">Role to update</param>
        /// <returns>updated Role or null if invalid</returns>
        public RoleEntity UpdateRole(RoleEntity i_entity)
        {
            return UpdateEntity(i_entity);
        }

        private static Logger s_logger = LogManager.GetCurrentClassLogger();
    }    
}
