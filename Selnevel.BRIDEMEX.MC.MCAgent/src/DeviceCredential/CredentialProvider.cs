/*
 * Front door for stored device credentials: each call passes straight to one DbAccessor, and
 * ModelConverter turns entities into DTOs on the way out, decrypting AuthData, and DTOs into
 * entities on the way in, encrypting it.
 */
using Selnevel.BRIDEMEX.MC.Commons.DbUtils;
using Selnevel.BRIDEMEX.MC.DTO.MA;
using Selnevel.BRIDEMEX.MC.MCAgent.DeviceCredential.DbModel;
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;

namespace Selnevel.BRIDEMEX.MC.MCAgent.DeviceCredential
{
    public class CredentialProvider : ProviderDisposable
    {
        private readonly DbAccessor db;
        public CredentialProvider() : base(new DbAccessor())
        {
            // Keeps a typed reference to the same accessor handed to the base, so both work on one
            // context.
            this.db = this.DbAccessor as DbAccessor;
        }

        public IEnumerable<DeviceAuthInfoDto> GetDeviceCredentials(Guid i_deviceId)
        {
            var entities = this.db.GetCredentials(i_deviceId);
            // AsEnumerable switches to LINQ to Objects, because the decrypting converter cannot be
            // translated to SQL; the query and the decryption run only when the caller enumerates
            // the result.
            return entities.AsEnumerable().Select(e => ModelConverter.EntityToDeviceAuthInfoDto(e));
        }
        
        public DeviceAuthInfoDto GetDeviceCredential(Guid i_deviceId, string i_protocol,
            DeviceAuthInfoDto.AccessPrivilege i_privilege)
        {
            var entity = this.db.GetCredential(i_deviceId, i_protocol, i_privilege);
            // A missing row gives null from Find, and the converter passes that null through.
            return ModelConverter.EntityToDeviceAuthInfoDto(entity);
        }
        public DeviceAuthInfoDto SetDeviceCredential(DeviceAuthInfoDto authInfoDto)
        {
            // The converter loads any existing row through this same accessor and overwrites its
            // encrypted data, so the save below works on that tracked row when one exists.
            var entity = ModelConverter.DeviceCredentialToEntity(authInfoDto, this.db);
            var resultEntity = this.db.AddOrUpdateCredential(entity);
            return ModelConverter.EntityToDeviceAuthInfoDto(resultEntity);
        }

        public void DeleteDeviceCredential(Guid i_deviceId, string i_protocol, DeviceAuthInfoDto.AccessPrivilege i_privilege)
        {
            this.db.DeleteDeviceCredential(i_deviceId, i_protocol, i_privilege);
        }

        public void DeleteDeviceCredential(DeviceAuthInfoDto authInfoDto)
        {
            // Only the three key fields of the DTO are used; its AuthData is ignored.
            DeleteDeviceCredential(authInfoDto.DeviceId, authInfoDto.Protocol, authInfoDto.Privilege);
        }

        public IEnumerable<Guid> GetDeviceIds()
        {
            return this.db.GetDeviceIds();
        }

        public void RemoveDeviceAuthInfo(Guid deviceId)
        {
            this.db.RemoveDeviceAuthInfo(deviceId);
        }

        public void RemoveAll()
        {
            this.db.RemoveAll();
        }
    }
}
