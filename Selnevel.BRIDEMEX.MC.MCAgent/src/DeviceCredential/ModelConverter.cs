/*
 * Converts between credential DTOs and entities, encrypting AuthData on the way in and decrypting
 * it on the way out. The password is the device id text joined to the protocol, so both directions
 * must build it the same way or stored rows can no longer be decrypted.
 */
using Selnevel.BRIDEMEX.MC.DTO.MA;
using Selnevel.BRIDEMEX.MC.MCAgent.DeviceCredential.DbModel;
using System.Security.Cryptography;

namespace Selnevel.BRIDEMEX.MC.MCAgent.DeviceCredential
{
    public static class ModelConverter
    {
        internal static CredentialEntity DeviceCredentialToEntity(DeviceAuthInfoDto authInfoDto, DbAccessor db)
        {
            if (authInfoDto == null)
            {
                return null;
            };

            // Reuses a row already stored under this key, so the caller updates it instead of
            // creating a second one.
            var entity = db.GetCredential(authInfoDto.DeviceId, authInfoDto.Protocol, authInfoDto.Privilege);
            entity = entity ?? new CredentialEntity
            {
                DeviceId = authInfoDto.DeviceId,
                Protocol = authInfoDto.Protocol,
                Privilege = authInfoDto.Privilege
            };

            // A null AuthData becomes an empty array, not null, so AddOrUpdateCredential still
            // saves the row.
            entity.Credential = Crypt.EncStr(entity.DeviceId + entity.Protocol, authInfoDto.AuthData);
            return entity;
        }

        internal static DeviceAuthInfoDto EntityToDeviceAuthInfoDto(CredentialEntity i_entity)
        {
            if (i_entity == null)
            {
                return null;
            };
            var authInfo = new DeviceAuthInfoDto
            {
                DeviceId = i_entity.DeviceId,
                Protocol = i_entity.Protocol,
                Privilege = i_entity.Privilege,
            };

            authInfo.AuthData = Crypt.DecStr(authInfo.DeviceId + authInfo.Protocol, i_entity.Credential);
            return authInfo;
        }
    }
}
