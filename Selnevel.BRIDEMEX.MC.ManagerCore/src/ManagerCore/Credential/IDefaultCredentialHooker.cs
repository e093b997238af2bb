/*
 * Lets an implementer supply default auth data for an agent and access privilege.
 */
using Selnevel.BRIDEMEX.MC.DTO.MA;
using System;

namespace Selnevel.BRIDEMEX.MC.ManagerCore.Credential
{
    public interface IDefaultCredentialHooker
    {
        bool TryGetDefaultCredential(DeviceAuthInfoDto.AccessPrivilege privilege, Guid agentId, out string authData);
    }
}
