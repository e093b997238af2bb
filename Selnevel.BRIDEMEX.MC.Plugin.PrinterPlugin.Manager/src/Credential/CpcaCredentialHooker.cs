using static Selnevel.BRIDEMEX.MC.DTO.MA.DeviceAuthInfoDto;
using Selnevel.BRIDEMEX.MC.DTO.MA.DeviceCredential;
using Selnevel.BRIDEMEX.MC.ManagerCore.Credential;
using Selnevel.BRIDEMEX.MC.Node;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Selnevel.BRIDEMEX.MC.Plugin.PrinterPlugin.Manager.Credential
{
    /// <summary>
    /// This class implements the <see cref="IDefaultCredentialHooker"/> for CPCA default credentials.
    /// </summary>
    public class CpcaCredentialHooker : IDefaultCredentialHooker
    {
        /// <summary>
        /// A string of authentication types allowed for CPCA credentials. 
        /// </summary>
        private readonly List<string> AuthTypes = new List<string> { "deptid", "user" };

        /// <summary>
        /// Get the default CPCA AuthData.
        /// </summary>
        /// <param name="privilege">Target Privilege.</param>
        /// <param name="ccaId">The CCID for the shared credential.</param>
        /// <param name="authData">The AuthData as an output parameter.</param>
        /// <returns>It returns true if default CPCA AuthData is found; otherwise it returns false.</returns>
        public bool TryGetDefaultCredential(AccessPrivilege privilege, Guid ccaId, out string authData)
        {
            // The query is deferred, so Any() and SerializeObject below each run it again; both
            // must stay inside this using block while the provider is alive.
            using (NodeProvider nodeProvider = new NodeProvider())
            {
                // Queried once per auth type in AuthTypes order; results from every type are
                // merged into one list.
                IEnumerable<CpcaCredentialDto> dtos = AuthTypes
                    .SelectMany(protocol =>
                    {
                        string deviceCredentials = nodeProvider.GetDeviceDefaultCredentials(protocol, privilege, ccaId);
                        // An empty or null store entry for a type contributes nothing rather than
                        // failing deserialization.
                        return string.IsNullOrEmpty(deviceCredentials)
                            ? Enumerable.Empty<CpcaCredentialDto>()
                            : JsonConvert.DeserializeObject<CpcaCredentialDto[]>(deviceCredentials);
                    });

                if (dtos.Any())
                {
                    authData = JsonConvert.SerializeObject(dtos);
                    return true;
                }
                else
                {
                    // On false the out value is empty, never null.
                    authData = string.Empty;
                    return false;
                }
            }
        }
    }
}
