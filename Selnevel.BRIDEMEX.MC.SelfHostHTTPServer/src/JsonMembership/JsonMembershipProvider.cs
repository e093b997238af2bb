using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;

namespace Selnevel.BRIDEMEX.MC.SelfHostHTTPServer.JsonMembership
{
    /// <summary>
    /// The membership provider which provide user name/pass authentication through json file.
    /// </summary>
    public class JsonMembershipProvider : IMembershipProvider
    {
        /// <summary>
        /// Shared by every instance. It is loaded once per AppDomain from app_data/accounts.json
        /// under the base directory.
        /// </summary>
        private static MembershipModel m_members;
        private const string DataDirectoryName = "app_data";
        private const string DataFileName = "accounts.json";
        private static FileInfo jsonFile = new FileInfo(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, DataDirectoryName, DataFileName));
        private static object m_locker = new object();

        public JsonMembershipProvider()
        {
            // Double-checked lock, so that concurrent first constructions read the file only once.
            if (m_members == null)
            {
                lock (m_locker)
                {
                    if (m_members == null)
                    {
                        Load();
                    }
                }
            }
        }

        private static void Load()
        {
            // A missing file or whitespace-only content starts an empty model. Nothing is written
            // until the first change.
            if (jsonFile.Exists)
            {
                using (StreamReader reader = jsonFile.OpenText())
                {
                    string jsonString = reader.ReadToEnd();
                    if (!string.IsNullOrWhiteSpace(jsonString))
                    {
                        m_members = Newtonsoft.Json.JsonConvert.DeserializeObject<MembershipModel>(jsonString);
                        return;
                    }
                }
            }

            m_members = new MembershipModel();
        }

        private void Save()
        {
            // Creates app_data on first save. FileMode.Create truncates the file, so each save
            // rewrites the whole model.
            if (!jsonFile.Directory.Exists)
            {
                jsonFile.Directory.Create();
            }

            var jsonString = Newtonsoft.Json.JsonConvert.SerializeObject(m_members);
            using (StreamWriter writer = new StreamWriter(jsonFile.Open(FileMode.Create, FileAccess.Write)))
            {
                writer.Write(jsonString);
            }
        }

        /// <summary>
        /// Add new user to membership.
        /// </summary>
        /// <param name="user">The user object.</param>
        public User AddUser(User user)
        {
            // Ids and names must both be unique. Names are compared with ==, which is exact and
            // case-sensitive.
            if (GetUserById(user.UserId) != null || GetUserByName(user.UserName) != null)
            {
                throw new ArgumentException("user with same id or name already exist.");
            }

            m_members.Users.Add(user);
            Save();
            return user;
        }

        /// <summary>
        /// Get a list of users.
        /// </summary>
        /// <returns>The list of users.</returns>
        public User[] GetUsers()
        {
            return m_members.Users.ToArray();
        }

        /// <summary>
        /// Get User by id, null if the user doesn't exist.
        /// </summary>
        /// <param name="id">The id of the user.</param>
        /// <returns>The requested user.</returns>
        public User GetUserById(Guid id)
        {
            try
            {
                // First throws InvalidOperationException when nothing matches, and that is
                // returned as null.
                return m_members.Users.First(u => u.UserId == id);
            }
            catch (InvalidOperationException)
            {
                return null;
            }
        }

        /// <summary>
        /// Get User by name, null if the user doesn't exist.
        /// </summary>
        /// <param name="name">The name of user</param>
        /// <returns>The requested user.</returns>
        public User GetUserByName(string name)
        {
            try
            {
                // Exact, case-sensitive match. The first user with that name wins.
                return m_members.Users.First(u => u.UserName == name);
            }
            catch (InvalidOperationException)
            {
                return null;
            }
        }

        /// <summary>
        /// Update user information.
        /// </summary>
        /// <param name="user">The user object.</param>
        /// <returns>The updated user object, null if the user doesn't exist.</returns>
        public User UpdateUser(User user)
        {
            if (GetUserById(user.UserId) == null)
            {
                return null;
            }

            // Replaces the record by removing and re-adding it, so the user moves to the end of
            // the list.
            RemoveUser(user.UserId);
            AddUser(user);
            Save();
            return user;
        }

        /// <summary>
        /// Remove a user.
        /// </summary>
        /// <param name="id">The user id.</param>
        public void RemoveUser(Guid id)
        {
            User user = GetUserById(id);
            if (user != null)
            {
                m_members.Users.Remove(user);
                Save();
            }
        }

        /// <summary>
        /// Add a role.
        /// </summary>
        /// <param name="role">The role.</param>
        public void AddRole(string role)
        {
            // Roles stay unique. Adding an existing role neither changes nor writes anything.
            if (!m_members.Roles.Contains(role))
            {
                m_members.Roles.Add(role);
                Save();
            }
        }

        /// <summary>
        /// Get all roles.
        /// </summary>
        /// <returns>An array of roles.</returns>
        public string[] GetRoles()
        {
            return m_members.Roles.ToArray();
        }

        /// <summary>
        /// Get roles of user.
        /// </summary>
        /// <param name="userName">The name of user.</param>
        /// <returns>An array of the roles of a specified user.</returns>
        public string[] GetRolesOfUser(string userName)
        {
            User user = GetUserByName(userName);
            if (user == null)
            {
                // Null means the user is unknown. A known user with no roles gets an empty array.
                return null;
            }
            return user.Roles.ToArray();
        }

        /// <summary>
        /// Check whether the user is in the role.
        /// </summary>
        /// <param name="userName">The name of user.</param>
        /// <param name="roleName">The name of role.</param>
        /// <returns>True for in role false for out of role</returns>
        public bool IsUserInRole(string userName, string roleName)
        {
            User user = GetUserByName(userName);
            // An unknown user is never in a role.
            return user?.Roles.Contains(roleName) ?? false;
        }

        /// <summary>
        /// Remove a role.
        /// </summary>
        /// <param name="role">The role to remove.</param>
        public void RemoveRole(string role)
        {
            // Only the global list changes. Users keep the name in their own Roles.
            if (m_members.Roles.Contains(role))
            {
                m_members.Roles.Remove(role);
                Save();
            }
        }

        /// <summary>
        /// Get user list in the role.
        /// </summary>
        /// <param name="rolename">The name of the role.</param>
        /// <returns>An array of users.</returns>
        public User[] GerUsersInRole(string rolename)
        {
            // Matches each user's own Roles, not the global role list.
            return m_members.Users.Where(u => u.Roles.Contains(rolename)).ToArray();
        }

        /// <summary>
        /// Validate user name/password tuple and return the validate result.
        /// </summary>
        /// <param name="user">The user name.</param>
        /// <param name="pass">The password.</param>
        /// <returns>Return true for validated false for invalied.</returns>
        public bool ValidateUser(string user, string pass)
        {
            User u = GetUserByName(user);
            // An unknown user name fails validation.
            return u?.Validate(pass) ?? false;
        }

        /// <summary>
        /// Change password of user.
        /// </summary>
        /// <param name="user">The user.</param>
        /// <param name="oldPasswd">The old password.</param>
        /// <param name="newPasswd">The new password.</param>
        public bool ChangePassword(string user, string oldPasswd, string newPasswd)
        {
            User u = GetUserByName(user);
            return u?.ChangePassword(oldPasswd, newPasswd) ?? false;
        }

        /// <summary>
        /// Add user to role.
        /// </summary>
        /// <param name="roles">The roles to associated.</param>
        /// <param name="username">The name of the user to associated.</param>
        public void AddRolesToUser(string[] roles, string username)
        {
            var user = GetUserByName(username);
            if (user != null)
            {
                foreach (string roleName in roles)
                {
                    // Only roles already in the global list are added, and a role the user already
                    // has is skipped. Save runs even when nothing was added.
                    if (m_members.Roles.Contains(roleName) && !user.Roles.Contains(roleName))
                    {
                        user.Roles.Add(roleName);
                    }
                }

                Save();
            }
        }

        /// <summary>
        /// Remove user from role.
        /// </summary>
        /// <param name="roles">Roles to remove.</param>
        /// <param name="username">The name of the user to remove from.</param>
        public void RemoveRolesFromUser(string[] roles, string username)
        {
            var user = GetUserByName(username);
            if (user != null)
            {
                foreach (string roleName in roles)
                {
                    // Roles the user does not hold are ignored.
                    if (user.Roles.Contains(roleName))
                    {
                        user.Roles.Remove(roleName);
                    }
                }

                Save();
            }
        }
    }
}
