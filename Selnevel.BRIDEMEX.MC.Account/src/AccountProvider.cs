using System;
using System.Collections.Generic;
using System.Linq;
using Selnevel.BRIDEMEX.MC.Account.Model;
using Selnevel.BRIDEMEX.MC.Commons.DbUtils;
using NLog;
using Selnevel.BRIDEMEX.MC.Account.DBModel;
using Newtonsoft.Json;

namespace Selnevel.BRIDEMEX.MC.Account
{
    /// <summary>
    /// Account providier
    /// </summary>
    public class AccountProvider : ProviderDisposable
    {
        /// <summary>
        /// Database access object
        /// </summary>
        private readonly DbAccessor db;

        /// <summary>
        /// Create a Accoutn provider
        /// </summary>
        public AccountProvider() : this(null)
        { }

        /// <summary>
        /// Type to be used as LDAP User
        /// </summary>
        private readonly Type typeOfLdapUser = typeof(LdapUser);

        /// <summary>
        /// Create a Accoutn provider
        /// </summary>
        /// <param name="t">LDAP User Type</param>
        public AccountProvider(Type t) :　base(new DbAccessor())
        {
            db = DbAccessor as DbAccessor;
            // A null type is accepted without this check; any other type has to implement
            // ILdapUser, because LdapAuth is later built with it.
            if (t != null && !typeof(ILdapUser).IsAssignableFrom(t))
            {
                throw new ArgumentException("t must implements ILDAPUser interface.");
            }
            typeOfLdapUser = t;
        }

        /// <summary>
        /// Get all users
        /// </summary>
        /// <param name="query">The user query</param>
        /// <returns>The users</returns>
        public IEnumerable<User> GetUsers(Query query = null)
        {
            // The query runs against the full user set before directory-server users are filtered
            // out. Paging or counting done by the query therefore counts those users too, and a
            // page can come back shorter than requested.
            var users = db.GetUsers().ExecuteQuery(query).AsEnumerable();
            // NOTE: exclude LDAP user from result
            return from u in users where !IsLdapUser(u.UserName) select ModelConverter.EntityToUser(u);
        }

        /// <summary>
        /// Get user by id
        /// </summary>
        /// <param name="i_id">The user ID</param>
        /// <returns>The user</returns>
        public User GetUser(Guid i_id)
        {
            UserEntity entity = db.GetUser(i_id);
            return ModelConverter.EntityToUser(entity);
        }

        /// <summary>
        /// Get user by username.
        /// </summary>
        /// <param name="i_name">The username</param>
        /// <returns>The user</returns>
        public User GetUser(string i_name)
        {
            UserEntity entity = db.GetUser(i_name);
            return ModelConverter.EntityToUser(entity);
        }

        /// <summary>
        /// Create new account.
        /// </summary>
        /// <param name="i_user">Account to create</param>
        /// <returns>Created user</returns>
        public User AddUser(NewUser i_user)
        {
            // Role names that match no stored role are dropped by GetRolesOfNames, so the user
            // gets only the roles that exist.
            var entity = new UserEntity(i_user.UserName, i_user.Password)
            {
                Roles = db.GetRolesOfNames(i_user.Roles).ToList(),
                AnyRegion = i_user.AnyRegion
            };
            // Profiles are built from entity.UserId, so the entity has to be constructed first for
            // the profile rows to carry the new user's ID.
            entity.Profiles = ModelConverter.ProfilesToEntity(entity.UserId, i_user.SProfiles, i_user.NProfiles);

            // Returns null when the ID or name already exists. The null is passed on to
            // EntityToUser below, so callers receive whatever that gives for null.
            entity = db.AddUser(entity);

            if (entity != null)
            {
                s_logger.Info("add new user: {0}({1})", i_user.UserName, entity.UserId);
            }
            else
            {
                s_logger.Warn("try to add a user with existing user name: {0}", i_user.UserName);
            }
            return ModelConverter.EntityToUser(entity);
        }

        /// <summary>
        /// Update configuration
        /// </summary>
        /// <param name="i_user">The user.</param>
        /// <returns>Updated user</returns>
        public User UpdateUser(User i_user)
        {
            // Directory-server users are held outside this store, so editing them is refused with
            // InvalidOperationException.
            ThrowInvalidOpExceptionIfLdapUser(i_user.Username);
            var entity = ModelConverter.UserToEntity(i_user, db);
            if (entity != null)
            {
                entity = db.UpdateUser(entity);
            }
            return ModelConverter.EntityToUser(entity);
        }

        /// <summary>
        /// Delete account.
        /// </summary>
        /// <param name="i_id">The user ID</param>
        public void DeleteUser(Guid i_id)
        {
            db.DeleteUser(i_id);
        }

        /// <summary>
        /// Authenticate
        /// </summary>
        /// <param name="i_name">Username</param>
        /// <param name="i_password">Password. Could be null for integrated windows authentication.</param>
        /// <returns>Authenticate result</returns>
        public User Authenticate(string i_name, string i_password)
        {
            UserEntity entity = null;
            // A backslash in the name sends sign-in to the directory server. Lockout counting
            // below applies only to local users.
            if (IsLdapUser(i_name))
            {
                LdapAuth ldapAuth = new LdapAuth(db, typeOfLdapUser);
                entity = ldapAuth.SignIn(i_name, i_password);
            }
            else
            {
                entity = db.GetUser(i_name);
                if (entity != null)
                {
                    var valid = entity.Validate(i_password);
                    // A threshold of zero turns lockout off, and then only the password result
                    // matters.
                    LockoutPolicy policy = LockoutPolicy.Load();
                    if (policy.Threshold != 0)
                    {
                        // LockUser returns true for every wrong password and for any currently
                        // locked account. In both cases sign-in fails, even when the password is
                        // right but the lock is still active.
                        if (LockUser(entity, valid))
                        {
                            return null;
                        }
                    }
                    else if (!valid)
                    {
                        entity = null;
                    }
                }
            }

            if (entity != null)
            {
                User user = ModelConverter.EntityToUser(entity);
                // The last-login date is written and the ticket cleared only when the account is
                // not locked. A directory-server entity with an active lock is still returned, but
                // without this update.
                if (entity.LockUntil < DateTime.UtcNow)
                {
                    db.UpdateLastLoginDate(entity);
                    s_logger.Info("auth success: {0}({1})", entity.UserName, entity.UserId);
                }
                return user;
            }
            s_logger.Warn("auth failed: {0}", i_name);
            return null;
        }

        /// <summary>
        /// Lock the user if the lockout strategy triggered
        /// </summary>
        /// <param name="entity">The user entity to be locked</param>
        /// <param name="valid">flag indicates whether password is correct</param>
        /// <returns>true if user is locked, false if user is not</returns>
        private bool LockUser(UserEntity entity, bool valid)
        {
            // Policy is loaded again here rather than passed in. Duration is in minutes, for
            // example 15 gives new TimeSpan(0, 15, 0).
            LockoutPolicy policy = LockoutPolicy.Load();

            // NOTE: count attack during locking time
            if (IsLocked(entity))
            {
                // A wrong password during a lock pushes LockUntil forward by the full duration.
                // Repeated guesses keep the account locked, while a correct password leaves the
                // lock to run out.
                if (!valid)
                { // renew lock
                    db.Lock(entity, new TimeSpan(0, policy.Duration, 0));
                }
                return true;
            }

            if (!valid)
            {
                // Failure counts live in a static dictionary shared by every provider instance, so
                // access is serialized. The counts are per process and are lost on restart.
                lock (s_failedCountLocker)
                {
                    if (!s_failedCount.ContainsKey(entity.UserId))
                    {
                        s_failedCount[entity.UserId] = 0;
                    }
                    // With a threshold of 3, the third consecutive failure locks the account. The
                    // counter is then removed, so counting starts from zero once the lock ends.
                    if ((++s_failedCount[entity.UserId]) >= policy.Threshold)
                    {
                        db.Lock(entity, new TimeSpan(0, policy.Duration, 0));
                        s_failedCount.Remove(entity.UserId);
                    }
                }
                return true;
            }
            else
            {
                lock (s_failedCountLocker)
                {
                    // A successful password clears earlier failures, so only consecutive failures
                    // lead to a lock.
                    s_failedCount.Remove(entity.UserId);
                }
            }

            return false;
        }

        /// <summary>
        /// Test user is locked.
        /// </summary>
        /// <param name="i_name">Username</param>
        /// <returns>locked or not</returns>
        public bool IsLocked(string i_name)
        {
            var user = db.GetUser(i_name);
            return user != null && IsLocked(user);
        }

        /// <summary>
        /// Test user is locked.
        /// </summary>
        /// <param name="i_userId">User ID</param>
        /// <returns>locked or not</returns>
        public bool IsLocked(Guid i_userId)
        {
            var user = db.GetUser(i_userId);
            return user != null && IsLocked(user);
        }

        /// <summary>
        /// Test user is locked.
        /// </summary>
        /// <param name="entity">The user entity</param>
        /// <returns>locked or not</returns>
        private bool IsLocked(UserEntity entity)
        {
            // The lock ends at LockUntil. Unlock and new users set it one minute in the past,
            // which reads as unlocked.
            return entity.LockUntil >= DateTime.UtcNow;
        }

        /// <summary>
        /// Unlock the user
        /// </summary>
        /// <param name="i_userId">User ID</param>
        public void Unlock(Guid i_userId)
        {
            var user = db.GetUser(i_userId);
            if (user != null)
            {
                db.Unlock(user);
            }
        }

        /// <summary>
        /// Authenticate by integrated windows authentication
        /// </summary>
        /// <param name="i_name">Username (domain\username or username@domain)</param>
        /// <returns>User or null if auth failed</returns>
        public User IntegratedWindowsAuth(string i_name)
        {
            s_logger.Info("enter: {0}", i_name);
            LdapAuth ldapAuth = new LdapAuth(db, typeOfLdapUser);
            // The name is split at the first '\' or '@' into at most two parts. "DOM\alice" gives
            // domain DOM and user alice, and "alice@dom" gives user alice and domain dom. A name
            // with neither separator fails.
            var ret = i_name.Split(new[] { '\\', '@' }, 2);
            if (ret.Length == 2)
            {
                var username = i_name.Contains('\\') ? ret[1] : ret[0];
                var domain = i_name.Contains('\\') ? ret[0] : ret[1];
                try
                {
                    var entity = ldapAuth.IWA(domain, username);
                    if (entity != null)
                    {
                        var user = ModelConverter.EntityToUser(entity);
                        db.UpdateLastLoginDate(entity);
                        s_logger.Info("auth success: {0}({1})", entity.UserName, entity.UserId);
                        return user;
                    }
                }
                catch (Exception ex)
                {
                    // Errors from the directory server are logged and swallowed, so the caller
                    // sees them only as a failed sign-in returning null.
                    s_logger.Error(ex, "ldap ({0}): error: {1}\n{2}", domain, ex.GetType(), ex.StackTrace);
                }
            }

            s_logger.Warn("auth failed: {0}", i_name);
            return null;
        }

        /// <summary>
        /// Change user password.
        /// </summary>
        /// <param name="i_user">User</param>
        /// <param name="i_current">Current password</param>
        /// <param name="i_new">New password</param>
        /// <returns>True if access is granted.</returns>
        public bool ChangePassword(User i_user, string i_current, string i_new)
        {
            ThrowInvalidOpExceptionIfLdapUser(i_user.Username);
            var entity = db.GetUser(i_user.UserId);
            // The current password has to validate before the change. This path does not touch the
            // lock state or the failure counter.
            if (entity != null && entity.Validate(i_current))
            {
                // SetPassword only changes the entity; UpdateLastPasswordChangedDate saves it
                // together with the new date and clears any reset ticket.
                entity.SetPassword(i_new);
                db.UpdateLastPasswordChangedDate(entity);
                s_logger.Info("change password success: {0}({1})", entity.UserName, entity.UserId);
                return true;
            }
            s_logger.Warn("change password failed: {0}", i_user);
            return false;
        }

        /// <summary>
        /// Reset user password.
        /// </summary>
        /// <param name="i_user">User</param>
        /// <param name="i_new">New password</param>
        /// <returns>True if password is reset.</returns>
        public bool ResetPassword(User i_user, string i_new)
        {
            // This variant sets a password without knowing the old one, so it is meant for
            // administrative resets.
            ThrowInvalidOpExceptionIfLdapUser(i_user.Username);
            var entity = db.GetUser(i_user.UserId);
            if (entity != null)
            {
                entity.SetPassword(i_new);
                db.UpdateLastPasswordChangedDate(entity);
                s_logger.Info("reset password success: {0}({1})", entity.UserName, entity.UserId);
                return true;
            }
            s_logger.Warn("reset password failed: {0}", i_user);
            return false;
        }

        /// <summary>
        /// Create password reset ticket.
        /// </summary>
        /// <param name="userName">username</param>
        /// <returns>Ticket to reset password if user exists and is not API user. Otherwise, null.</returns>
        public string CreatePasswordResetTicket(string userName)
        {
            var entity = db.GetUser(userName);
            // No ticket is issued for an unknown name or for users holding the "API" role. Both
            // cases return null, so callers cannot tell them apart.
            if (entity == null || entity.HasRole("API")) {
                return null;
            }

            var ticket = entity.CreatePasswordResetTicket();
            // The ticket is returned only after it is stored. If the save fails, null is returned
            // so that no ticket is handed out that could never verify.
            if (db.UpdateUser(entity) == null)
            {
                return null;
            }
            s_logger.Info("create password ticket: {0}({1})", entity.UserName, entity.UserId);
            return ticket;
        }

        /// <summary>
        ///  reset user password.
        /// </summary>
        /// <param name="i_id">User Id</param>
        /// <param name="newPassword">New password</param>
        /// <param name="ticket">1 time use ticket for password reset</param>
        /// <returns>True if password is reset.</returns>
        public bool ResetPassword(Guid i_id, string newPassword, string ticket)
        {
            var entity = db.GetUser(i_id);
            if (entity == null){
                return false;
            }

            // An empty new password is refused even when the ticket is valid.
            if (entity.VerifyTicket(ticket) && !string.IsNullOrEmpty(newPassword))
            {
                entity.SetPassword(newPassword);
                db.UpdateLastPasswordChangedDate(entity);

                // also unlock
                db.Unlock(entity);

                s_logger.Info("reset password success: {0}({1})", entity.UserName, entity.UserId);
                return true;
            }

            //update entity to clear ticket.
            db.UpdateUser(entity);
            s_logger.Warn("reset password failed: {0}", i_id);
            return false;
        }

        /// <summary>
        /// Test if username is for ldap user
        /// </summary>
        /// <param name="i_name">The username.</param>
        /// <returns>True for ldap user.</returns>
        public static bool IsLdapUser(string i_name)
        {
            // Only the backslash form counts here. "user@domain" is treated as a local name.
            return i_name.Contains("\\");
        }

        /// <summary>
        /// Throw exception if username is LDAP user.
        /// </summary>
        /// <param name="i_name">The username</param>
        private void ThrowInvalidOpExceptionIfLdapUser(string i_name)
        {
            if (IsLdapUser(i_name))
            {
                throw new InvalidOperationException("operation is not allowed to LDAP user.");
            }
        }

        /// <summary>
        /// Get the usage statistics of users by role 
        /// </summary>
        /// <returns>The usage statistics dictionary</returns>
        public IDictionary<string, int> GetUserUsage()
        {
            return db.GetUserUsage();
        }

        /// <summary>
        /// Test if user is anyRegion.
        /// </summary>
        /// <param name="userId">UserId</param>
        /// <returns>True if user is anyregion. Otherwise false. null if user doesn't exist.</returns>
        public bool? IsAnyRegion(Guid userId)
        {
            var user = GetUser(userId);
            // Null means no such user exists, which is different from false.
            return user?.AnyRegion;
        }

        /// <summary>
        /// Test if user is anyRegion.
        /// </summary>
        /// <param name="userName">UserName</param>
        /// <returns>True if user is anyregion. Otherwise false. null if user doesn't exist.</returns>
        public bool? IsAnyRegion(string userName)
        {
            var user = GetUser(userName);
            return user?.AnyRegion;
        }

        /// <summary>
        /// Get preference value by key
        /// </summary>
        /// <param name="i_id">UserID</param>
        /// <param name="i_key">Key of the preference</param>
        /// <returns>The value of the preference. Null if not exist.</returns>
        public String GetUserPreference(Guid i_id, String i_key)
        {
            return db.GetUserPreferenceValue(i_id, i_key);
        }

        /// <summary>
        /// Get preference value by key
        /// </summary>
        /// <typeparam name="T">Deserialize to type T.</typeparam>
        /// <param name="i_id">UserID</param>
        /// <param name="i_key">Key of the preference</param>
        /// <returns>The value of the preference. Null if not exist.</returns>
        public T GetUserPreference<T>(Guid i_id, String i_key) where T : class
        {
            var value = GetUserPreference(i_id, i_key);
            if (value == null)
            {
                return null;
            }

            // A stored value that does not fit T makes JsonConvert throw.
            return JsonConvert.DeserializeObject<T>(value);
        }

        /// <summary>
        /// Set (Add or Update) preference item
        /// </summary>
        /// <param name="i_id">The UserID</param>
        /// <param name="i_key">The Key</param>
        /// <param name="i_value">The value. Max length is 1K characters.</param>
        public void SetUserPreference(Guid i_id, String i_key, String i_value)
        {
            db.SetUserPreference(i_id, i_key, i_value);
        }

        /// <summary>
        /// Set (Add or Update) preference item
        /// </summary>
        /// <typeparam name="T">Serialize T to string to save.</typeparam>
        /// <param name="i_id">The UserID</param>
        /// <param name="i_key">The Key</param>
        /// <param name="i_obj">The object. The serialized string value must not be &gt; Max length is 1K characters.</param>
        public void SetUserPreference<T>(Guid i_id, String i_key, T i_obj) where T : class
        {
            // A null object is serialized as the JSON text "null". Reading it back yields null,
            // the same result as a missing key.
            SetUserPreference(i_id, i_key, JsonConvert.SerializeObject(i_obj));
        }

        /// <summary>
        /// Remove preference item
        /// </summary>
        /// <param name="i_id">The UserID</param>
        /// <param name="i_key">The Key</param>
        public void DeleteUserPreference(Guid i_id, String i_key)
        {
            db.DeleteUserPreference(i_id, i_key);
        }

        /// <summary>
        /// Get all roles
        /// </summary>
        /// <returns>All roles</returns>
        public IEnumerable<Role> GetRoles()
        {
            return (from r in db.GetRoles().AsEnumerable() select ModelConverter.EntityToRole(r));
        }

        /// <summary>
        /// Get role by name.
        /// </summary>
        /// <param name="i_name">Role name</param>
        /// <returns>The role</returns>
        public Role GetRole(string i_name)
        {
            return ModelConverter.EntityToRole(db.GetRole(i_name));
        }

        /// <summary>
        /// Update role configuration
        /// </summary>
        /// <param name="i_role">The role.</param>
        /// <returns>Updated Role</returns>
        public Role UpdateRole(Role i_role)
        {
            var entity = ModelConverter.RoleToEntity(i_role, db);
            if (entity != null)
            {
                entity = db.UpdateRole(entity);
            }
            return ModelConverter.EntityToRole(entity);
        }

        private static Logger s_logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// failed count per user
        /// </summary>
        private static readonly IDictionary<Guid, uint> s_failedCount = new Dictionary<Guid, uint>();

        /// <summary>
        /// locker for failed count.
        /// </summary>
        private static readonly object s_failedCountLocker = new object();
    }
}
