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
    /// This class implements the <see cref="IDefaultCredentialHooker"/> for SNMPv1 default credentials.
    /// </summary>
    public class Snmpv1CredentialHooker : IDefaultCredentialHooker
    {
        /// <summary>
        /// Get the default SNMPv1 AuthData.
        /// </summary>
        /// <param name="privilege">Target Privilege.</param>
        /// <param name="ccaId">The CCID for the shared credential.</param>
        /// <param name="authData">The AuthData as an output parameter.</param>
        /// <returns>It returns true if default SNMPv1 AuthData is found; otherwise it returns false.</returns>
        public bool TryGetDefaultCredential(AccessPrivilege privilege, Guid ccaId, out string authData)
        {
            // Admin requests get printer-level credentials plus admin ones; every other privilege
            // gets printer-level only.
            bool usePrinterAdminCredential = privilege == AccessPrivilege.ReadWrite;

            // ToList materializes here, so each store read happens once and before the provider is
            // disposed.
            var dtos = GetSnmpV1CredentialDtos(AccessPrivilege.ReadOnly, ccaId).ToList();
            if (usePrinterAdminCredential)
            {
                // Admin entries follow printer entries, so the serialized order puts printer
                // credentials first.
                dtos.AddRange(GetSnmpV1CredentialDtos(AccessPrivilege.ReadWrite, ccaId));
            }

            // let authentication retry logic will determine what is needed to generate v1/v2c/v3
            if (dtos.Any())
            {
                // Version selection is left to the consumer, so all entries are passed through
                // unfiltered.
                authData = JsonConvert.SerializeObject(dtos);
                return true;
            }
            else
            {
                authData = string.Empty;
                return false;
            }
        }

        /// <summary>
        /// Gets the SNMPv1 Dtos stored in the given array.
        /// </summary>
        /// <param name="privilege">the privilege for the default credential.</param>
        /// <param name="ccaId">The CCID for the shared credential</param>
        /// <returns>An IEnumerable object containing the SNMPv1CredentialDtos.</returns>
        private IEnumerable<SnmpV1CredentialDto> GetSnmpV1CredentialDtos(AccessPrivilege privilege, Guid ccaId)
        {
            using (NodeProvider nodeProvider = new NodeProvider())
            {
                // Each call opens and disposes its own provider, so an admin request makes two
                // separate store reads.
                string deviceCredentials = nodeProvider.GetDeviceDefaultCredentials("snmpv1", privilege, ccaId);
                return string.IsNullOrEmpty(deviceCredentials)
                    ? Enumerable.Empty<SnmpV1CredentialDto>()
                    : JsonConvert.DeserializeObject<IEnumerable<SnmpV1CredentialDto>>(deviceCredentials);
            }
        }
    }
}
