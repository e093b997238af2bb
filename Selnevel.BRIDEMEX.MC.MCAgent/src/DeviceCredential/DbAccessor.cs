/*
 * Wraps the credential table for CredentialProvider, using the context that the DbDisposable base
 * exposes as this.db. Lookups use the composite key DeviceId, Protocol, Privilege; single and bulk
 * deletes go through the change tracker and SaveChanges, while RemoveAll runs raw SQL.
 */
using Selnevel.BRIDEMEX.MC.Commons.DbUtils;
using Selnevel.BRIDEMEX.MC.DTO.MA;
using Selnevel.BRIDEMEX.MC.MCAgent.DeviceCredential.DbModel;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Selnevel.BRIDEMEX.MC.MCAgent.DeviceCredential
{
    class DbAccessor : DbDisposable<CredentialDbContext>
    {
        /// <summary>
        /// Returns an unexecuted query, which runs only when it is enumerated.
        /// </summary>
        public IQueryable<CredentialEntity> GetCredentials(Guid i_deviceId)
        {
            return this.db.SYS_DeviceCredentials.Where(c => c.DeviceId == i_deviceId);
        }

        public CredentialEntity GetCredential(Guid i_deviceId, string i_protocol, DeviceAuthInfoDto.AccessPrivilege i_privilege)
        {
            // Find takes the key values in the Column(Order) sequence declared on
            // CredentialEntity, so the argument order must stay as it is.
            return this.db.SYS_DeviceCredentials.Find(i_deviceId, i_protocol, i_privilege);
        }

        public CredentialEntity AddOrUpdateCredential(CredentialEntity i_entity)
        {
            // An entity with no protocol or no credential bytes is returned without being saved.
            if (i_entity.Protocol == null || i_entity.Credential == null)
            {
                return i_entity;
            }
            return AddOrUpdateEntity<CredentialEntity>(i_entity, () => GetCredential(i_entity.DeviceId, i_entity.Protocol, i_entity.Privilege));
        }

        public void DeleteDeviceCredential(Guid i_deviceId, string i_protocol, DeviceAuthInfoDto.AccessPrivilege i_privilege)
        {
            var entity = this.GetCredential(i_deviceId, i_protocol, i_privilege);
            // Deleting a key that has no row does nothing.
            if (entity != null)
            {
                this.db.SYS_DeviceCredentials.Remove(entity);
                this.db.SaveChanges();
            }
        }

        public void RemoveAll()
        {
            // Runs directly against the database and bypasses the change tracker, so entities this
            // context has already loaded stay in memory.
            this.db.Database.ExecuteSqlCommand("DELETE FROM [SYS_DeviceCredentials]");
        }

        public IEnumerable<Guid> GetDeviceIds()
        {
            // Deferred; the Distinct runs in SQL when the result is enumerated.
            return this.db.SYS_DeviceCredentials.Select(c => c.DeviceId).Distinct();
        }

        public void RemoveDeviceAuthInfo(Guid deviceId)
        {
            var entities = this.db.SYS_DeviceCredentials.Where(c => c.DeviceId == deviceId);
            this.db.SYS_DeviceCredentials.RemoveRange(entities);
            this.db.SaveChanges();
        }
    }
}
