using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Selnevel.BRIDEMEX.MC.Agent.Task;
using Selnevel.BRIDEMEX.MC.DTO.MA;
using Selnevel.BRIDEMEX.MC.DTO.MA.DeviceCredential;
using Selnevel.PelneNex.Protocol.Wls.WlsAccess.Access;

namespace Selnevel.BRIDEMEX.MC.Plugin.Printer.Agent.Commons.Wls
{
    /// <summary>
    /// A device's WLS credentials: the stored and the default ones, as the WLS client takes them.
    /// </summary>
    public static class Device
    {
        /// <summary>
        /// The first of the device's stored credential and the default credentials of the protocol
        /// ("wls", "password") that the check accepts; null when none does.
        /// </summary>
        public static WLSCredential GetValidWlsCredential(this WlsClientWrapper i_client, Guid i_deviceId, Func<WLSCredential, bool> i_check, string i_protocol)
        {
            var candidates = new List<WlsCredentialDto>();
            var stored = RouterAPIFacade.GetDeviceCredential(i_deviceId, i_protocol, DeviceAuthInfoDto.AccessPrivilege.ReadWrite);
            if (stored?.AuthData != null)
                candidates.Add(JsonConvert.DeserializeObject<WlsCredentialDto>(stored.AuthData));
            candidates.AddRange(RouterAPIFacade.GetDeviceDefaultCredential<WlsCredentialDto>(i_protocol, DeviceAuthInfoDto.AccessPrivilege.ReadWrite) ?? new WlsCredentialDto[0]);
            return candidates.Select(DtoToWlsCredential).FirstOrDefault(c => c != null && i_check(c));
        }

        public static WlsCredentialDto WlsCredentialToDto(this WLSCredential i_credential)
        {
            switch (i_credential)
            {
                case WLSCredentialSDL c: return Dto(WlsCredentialDto.WlsAuthType.SDL, c.UserName, c.Password, null);
                case WLSCredentialSDL2 c: return Dto(WlsCredentialDto.WlsAuthType.SDL2, c.UserName, c.Password, null);
                case WLSCredentialBasic c: return Dto(WlsCredentialDto.WlsAuthType.Basic, c.UserName, c.Password, c.Domain);
                case WLSCredentialBasic2 c: return Dto(WlsCredentialDto.WlsAuthType.Basic2, c.UserName, c.Password, c.Domain);
                case WLSCredentialNTLM c: return Dto(WlsCredentialDto.WlsAuthType.NTLM, c.UserName, c.Password, c.Domain);
                case WLSCredentialDeptId c: return Dto(WlsCredentialDto.WlsAuthType.DeptID, c.CPCAUserId, c.CPCAPassword, null);
                default: return Dto(WlsCredentialDto.WlsAuthType.Unknown, null, null, null);
            }
        }

        private static WlsCredentialDto Dto(WlsCredentialDto.WlsAuthType i_type, string i_user, string i_password, string i_domain)
        {
            return new WlsCredentialDto { AuthType = i_type, Username = i_user, Password = i_password, Domain = i_domain };
        }

        private static WLSCredential DtoToWlsCredential(WlsCredentialDto i_dto)
        {
            switch (i_dto?.AuthType)
            {
                case WlsCredentialDto.WlsAuthType.SDL: return new WLSCredentialSDL(i_dto.Username, i_dto.Password);
                case WlsCredentialDto.WlsAuthType.SDL2: return new WLSCredentialSDL2(i_dto.Username, i_dto.Password);
                case WlsCredentialDto.WlsAuthType.Basic: return new WLSCredentialBasic(i_dto.Username, i_dto.Password, i_dto.Domain);
                case WlsCredentialDto.WlsAuthType.Basic2: return new WLSCredentialBasic2(i_dto.Username, i_dto.Password, i_dto.Domain);
                case WlsCredentialDto.WlsAuthType.NTLM: return new WLSCredentialNTLM(i_dto.Username, i_dto.Password, i_dto.Domain);
                case WlsCredentialDto.WlsAuthType.DeptID: return new WLSCredentialDeptId(i_dto.Username, i_dto.Password);
                default: return null;
            }
        }
    }
}
