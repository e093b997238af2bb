using Selnevel.Bridemex.Protocol.Sylph;
using Selnevel.BRIDEMEX.MC.Agent.Task;
using Selnevel.BRIDEMEX.MC.DTO.MA;
using Selnevel.BRIDEMEX.MC.DTO.MA.DeviceCredential;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Selnevel.BRIDEMEX.MC.Plugin.Printer.Agent.Commons.Sylph
{
    /// <summary>
    /// Sylph requests that need the device's credentials.
    /// </summary>
    public static class Device
    {
        private static NLog.Logger s_logger = NLog.LogManager.GetCurrentClassLogger();

        /// <summary>
        /// The device's stored department id credential, then the default ones, whose login to
        /// the Sylph service succeeds; null when none does.
        /// </summary>
        public static DeptIdCredentialDto GetValidDeptIdCredential(SylphClient i_sylph, Guid i_deviceId)
        {
            var candidates = new List<DeptIdCredentialDto>();
            var stored = RouterAPIFacade.GetDeviceCredential(i_deviceId, DeptIdCredentialDto.ProtocolName, DeviceAuthInfoDto.AccessPrivilege.ReadWrite);
            if (stored?.AuthData != null)
                candidates.Add(JsonConvert.DeserializeObject<DeptIdCredentialDto>(stored.AuthData));
            candidates.AddRange(RouterAPIFacade.GetDeviceDefaultCredential<DeptIdCredentialDto>(DeptIdCredentialDto.ProtocolName, DeviceAuthInfoDto.AccessPrivilege.ReadWrite) ?? new DeptIdCredentialDto[0]);
            return candidates.FirstOrDefault(c => c != null && long.TryParse(c.Password, out long pin) && TryLogin(i_sylph, c.Username, pin));
        }

        private static bool TryLogin(SylphClient i_sylph, string i_id, long i_pin)
        {
            try
            {
                i_sylph.GetAccessToken(i_id, i_pin);
                return true;
            }
            catch (SylphRestException e)
            {
                s_logger.Info(e, "department id {0} refused.", i_id);
                return false;
            }
        }
    }
}
