/*
 * Seeds the node store with default SNMP v1 credentials: one read-only community and one
 * read-write community. Each insert first checks for an existing snmpv1 default of that privilege
 * and leaves it untouched, so running Initialize again adds nothing.
 */
using Selnevel.BRIDEMEX.MC.DTO.MA;
using Selnevel.BRIDEMEX.MC.Node;
using Selnevel.BRIDEMEX.MC.Node.Model;
using Newtonsoft.Json;
using System.Linq;

namespace Selnevel.BRIDEMEX.MC.ManagerCore.Init
{
    public class Initializer
    {
        public void Initialize()
        {
            InsertSnmpV1DefaultCredentials();
        }

        private void InsertSnmpV1DefaultCredentials()
        {
            InsertSnmpV1Credential(DeviceAuthInfoDto.AccessPrivilege.ReadOnly, "public");
            InsertSnmpV1Credential(DeviceAuthInfoDto.AccessPrivilege.ReadWrite, "selnevel_admin");
        }

        private static void InsertSnmpV1Credential(DeviceAuthInfoDto.AccessPrivilege privilege, string community)
        {
            // Each credential opens and disposes its own NodeProvider.
            using (var nodeProvider = new NodeProvider())
            {
                var credentials = nodeProvider.GetDeviceDefaultCredentials();

                // The check matches on protocol and privilege only, so an existing entry is kept
                // even if its community differs.
                if (credentials.Any(d => d.Protocol == "snmpv1" && d.Privilege == privilege))
                    return;

                // AuthData holds a JSON array with a single SnmpV1CredentialDto carrying the
                // community string.
                var newCredential = new DeviceDefaultAuthInfo("snmpv1", privilege)
                {
                    AuthData = JsonConvert.SerializeObject(new[] {
                                    new DTO.MA.DeviceCredential.SnmpV1CredentialDto()
                                    {
                                        Community = community
                                    }
                                })
                };
                nodeProvider.SetDeviceDefaultCredential(newCredential);
            }
        }
    }
}
