using System;
using System.Collections.Generic;
using System.Linq;
using Selnevel.BRIDEMEX.MC.Account.DBModel;
using Selnevel.BRIDEMEX.MC.Account.Model;

namespace Selnevel.BRIDEMEX.MC.Account
{
    /// <summary>
    /// Converts between the account entities and models.
    /// </summary>
    internal static class ModelConverter
    {
        public static User EntityToUser(UserEntity i_entity)
        {
            if (i_entity == null)
            {
                return null;
            }
            var profiles = i_entity.Profiles ?? new List<UserProfileEntity>();
            return new User
            {
                UserId = i_entity.UserId,
                Username = i_entity.UserName,
                Roles = (i_entity.Roles ?? new List<RoleEntity>()).Select(r => r.RoleName).ToList(),
                AnyRegion = i_entity.AnyRegion,
                SProfiles = profiles.Where(p => p.SValue != null).ToDictionary(p => p.Key, p => p.SValue),
                NProfiles = profiles.Where(p => p.NValue.HasValue).ToDictionary(p => p.Key, p => p.NValue.Value)
            };
        }

        /// <summary>
        /// Apply the user model to its stored entity; null if the user doesn't exist.
        /// </summary>
        public static UserEntity UserToEntity(User i_user, DbAccessor i_db)
        {
            var entity = i_db.GetUser(i_user.UserId);
            if (entity == null)
            {
                return null;
            }
            entity.UserName = i_user.Username;
            entity.AnyRegion = i_user.AnyRegion;
            if (!string.IsNullOrEmpty(i_user.Password))
            {
                entity.SetPassword(i_user.Password);
            }
            var roles = i_db.GetRolesOfNames(i_user.Roles ?? new List<string>()).ToList();
            entity.Roles.Clear();
            roles.ForEach(entity.Roles.Add);

            // profiles are updated in place; removed keys are deleted (the key holds the user ID)
            var profiles = ProfilesToEntity(entity.UserId, i_user.SProfiles, i_user.NProfiles);
            foreach (var old in entity.Profiles.Where(o => !profiles.Any(p => p.Key == o.Key)).ToList())
            {
                entity.Profiles.Remove(old);
            }
            foreach (var profile in profiles)
            {
                var old = entity.Profiles.FirstOrDefault(o => o.Key == profile.Key);
                if (old == null)
                {
                    entity.Profiles.Add(profile);
                }
                else
                {
                    old.SValue = profile.SValue;
                    old.NValue = profile.NValue;
                }
            }
            return entity;
        }

        public static ICollection<UserProfileEntity> ProfilesToEntity(Guid i_userId,
            IDictionary<string, string> i_sProfiles, IDictionary<string, long> i_nProfiles)
        {
            var result = new List<UserProfileEntity>();
            foreach (var p in i_sProfiles ?? new Dictionary<string, string>())
            {
                result.Add(new UserProfileEntity { UserId = i_userId, Key = p.Key, SValue = p.Value });
            }
            foreach (var p in i_nProfiles ?? new Dictionary<string, long>())
            {
                var same = result.FirstOrDefault(r => r.Key == p.Key);
                if (same != null)
                {
                    same.NValue = p.Value;
                }
                else
                {
                    result.Add(new UserProfileEntity { UserId = i_userId, Key = p.Key, NValue = p.Value });
                }
            }
            return result;
        }

        public static Role EntityToRole(RoleEntity i_entity)
        {
            if (i_entity == null)
            {
                return null;
            }
            return new Role
            {
                RoleName = i_entity.RoleName,
                Description = i_entity.Description,
                Users = i_entity.Users?.Select(u => u.UserId).ToList()
            };
        }

        /// <summary>
        /// Apply the role model to its stored entity; null if the role doesn't exist.
        /// </summary>
        public static RoleEntity RoleToEntity(Role i_role, DbAccessor i_db)
        {
            var entity = i_db.GetRole(i_role.RoleName);
            if (entity != null)
            {
                entity.Description = i_role.Description;
            }
            return entity;
        }
    }
}
