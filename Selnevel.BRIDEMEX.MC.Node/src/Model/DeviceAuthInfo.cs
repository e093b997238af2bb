using System;
using Selnevel.BRIDEMEX.MC.DTO.MA;

namespace Selnevel.BRIDEMEX.MC.Node.Model
{
    /// <summary>
    /// A device credential as the Manager stores it (SYS_DeviceCredentials); the same data the
    /// agents get as DeviceAuthInfoDto.
    /// </summary>
    public class DeviceAuthInfo : DeviceAuthInfoDto
    {
        public DeviceAuthInfo()
        {
        }

        public DeviceAuthInfo(Guid i_deviceId, string i_protocol, AccessPrivilege i_privilege)
        {
            DeviceId = i_deviceId;
            Protocol = i_protocol;
            Privilege = i_privilege;
        }
    }
}
