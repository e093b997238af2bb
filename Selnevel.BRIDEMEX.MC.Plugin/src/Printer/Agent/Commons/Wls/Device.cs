using Selnevel.BRIDEMEX.MC.Agent.Task;
using Selnevel.BRIDEMEX.MC.DTO.MA;
using Selnevel.BRIDEMEX.MC.DTO.MA.DeviceCredential;
using Selnevel.PelneNex.Protocol.Wls.WlsAccess.Access;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Selnevel.BRIDEMEX.MC.Plugin.Printer.Agent.Commons.Wls
{
    /// <summary>
    /// WLS credentials of a device: the stored and default ones of a protocol, as WlsAccess's
    /// credential classes, and back as the DTO the Manager stores.
    /// </summary>
    public static class Device
    {
        private static NLog.Logger s_logger = NLog.LogManager.GetCurrentClassLogger();

        /// <summary>
        /// The device's stored credential of the protocol, then the default ones, the first that
        /// passes i_check (which signs in through i_client); null when none does.
        /// </summary>
        public static WLSCredential GetValidWlsCredential(this WlsClientWrapper i_client, Guid i_deviceId, Func<WLSCredential, bool> i_check, string i_protocol)
        {
            var candidates = new List<WlsCredentialDto>();
            var stored = RouterAPIFacade.GetDeviceCredential(i_deviceId, i_protocol, DeviceAuthInfoDto.AccessPrivilege.ReadWrite);
            if (stored?.AuthData != null)
                candidates.Add(JsonConvert.DeserializeObject<WlsCredentialDto>(stored.AuthData));
            candidates.AddRange(RouterAPIFacade.GetDeviceDefaultCredential<WlsCredentialDto>(i_protocol, DeviceAuthInfoDto.AccessPrivilege.ReadWrite) ?? new WlsCredentialDto[0]);
            foreach (var credential in candidates.Where(c => c != null).Select(DtoToWlsCredential))
            {
                try
                {
                    if (i_check(credential))
                        return credential;
                }
                catch (Exception e)
                {
                    s_logger.Info(e, "wls credential {0} of {1} refused.", credential.AuthenticationType, i_deviceId);
                }
            }
            return null;
        }

        private static WLSCredential DtoToWlsCredential(WlsCredentialDto i_dto)
        {
            switch (i_dto.AuthType)
            {
                case WlsCredentialDto.WlsAuthType.DeptID: return new WLSCredentialDeptId(i_dto.Username, i_dto.Password);
                case WlsCredentialDto.WlsAuthType.SDL: return new WLSCredentialSDL(i_dto.Username, i_dto.Password);
                case WlsCredentialDto.WlsAuthType.Basic: return new WLSCredentialBasic(i_dto.Username, i_dto.Password, i_dto.Domain);
                case WlsCredentialDto.WlsAuthType.Basic2: return new WLSCredentialBasic2(i_dto.Username, i_dto.Password, i_dto.Domain);
                case WlsCredentialDto.WlsAuthType.NTLM: return new WLSCredentialNTLM(i_dto.Username, i_dto.Password, i_dto.Domain);
                default: return new WLSCredentialSDL2(i_dto.Username, i_dto.Password);
            }
        }

        public static WlsCredentialDto WlsCredentialToDto(this WLSCredential i_credential)
        {
            switch (i_credential)
            {
                case WLSCredentialDeptId c: return new WlsCredentialDto { AuthType = WlsCredentialDto.WlsAuthType.DeptID, Username = c.CPCAUserId, Password = c.CPCAPassword };
                case WLSCredentialSDL c: return new WlsCredentialDto { AuthType = WlsCredentialDto.WlsAuthType.SDL, Username = c.UserName, Password = c.Password };
                case WLSCredentialSDL2 c: return new WlsCredentialDto { AuthType = WlsCredentialDto.WlsAuthType.SDL2, Username = c.UserName, Password = c.Password };
                case WLSCredentialBasic c: return new WlsCredentialDto { AuthType = WlsCredentialDto.WlsAuthType.Basic, Username = c.UserName, Password = c.Password, Domain = c.Domain };
                case WLSCredentialBasic2 c: return new WlsCredentialDto { AuthType = WlsCredentialDto.WlsAuthType.Basic2, Username = c.UserName, Password = c.Password, Domain = c.Domain };
                case WLSCredentialNTLM c: return new WlsCredentialDto { AuthType = WlsCredentialDto.WlsAuthType.NTLM, Username = c.UserName, Password = c.Password, Domain = c.Domain };
                default: return new WlsCredentialDto { AuthType = WlsCredentialDto.WlsAuthType.Unknown };
            }
        }
    }
}
