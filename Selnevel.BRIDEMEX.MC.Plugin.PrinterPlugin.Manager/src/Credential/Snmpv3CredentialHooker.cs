using static Selnevel.BRIDEMEX.MC.DTO.MA.DeviceAuthInfoDto;
using Selnevel.BRIDEMEX.MC.DTO.MA.DeviceCredential;
using Selnevel.BRIDEMEX.MC.ManagerCore;
using Selnevel.BRIDEMEX.MC.ManagerCore.Credential;
using Selnevel.BRIDEMEX.MC.Node;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Selnevel.BRIDEMEX.MC.Plugin.PrinterPlugin.Manager.Credential
{
    /// <summary>
    /// This class implements the <see cref="IDefaultCredentialHooker"/> for SNMPv3 default credentials.
    /// </summary>
    public class Snmpv3CredentialHooker : IDefaultCredentialHooker
    {
        /// <summary>
        /// Authentication protocols that support FIPS.
        /// </summary>
        private static string[] FipsAuth = new string[] { "SHA512", "SHA384", "SHA256", "SHA1" };
        /// <summary>
        /// Privacy protocols that support FIPS.
        /// </summary>
        private static string[] FipsPriv = new string[] { "AES" };

        /// <summary>
        /// Get the default SNMPv3 AuthData.
        /// </summary>
        /// <param name="privilege">Target Privilege.</param>
        /// <param name="ccaId">The CCID for the shared credential.</param>
        /// <param name="authData">The AuthData as an output parameter.</param>
        /// <returns>It returns true if default SNMPv3 AuthData is found and supports FIPS; otherwise it returns false.</returns>
        public bool TryGetDefaultCredential(AccessPrivilege privilege, Guid ccaId, out string authData)
        {
            // Admin requests combine printer and admin credentials; other privileges use printer
            // credentials only.
            bool usePrinterAdminCredential = privilege == AccessPrivilege.ReadWrite;

            var dtos = GetSnmpV3CredentialDtos(AccessPrivilege.ReadOnly, ccaId).ToList();
            if (usePrinterAdminCredential)
            {
                dtos.AddRange(GetSnmpV3CredentialDtos(AccessPrivilege.ReadWrite, ccaId));
            }

            // Emptiness is checked before FIPS filtering, so when stored credentials exist but
            // none pass the filter this still returns true with "[]".
            if (dtos.Any())
            {
                // Select credentials that use FIPS protocols when in FIPS mode
                // Send an empty response body when credentials don't support FIPS
                authData = JsonConvert.SerializeObject(dtos.Where((cred) => IsFipsProtocol(cred)));
                return true;
            }
            else
            {
                authData = string.Empty;
                return false;
            }
        }

        /// <summary>
        /// Gets the SNMPv3 Dtos stored in the given array.
        /// </summary>
        /// <param name="privilege">the privilege for the default credential.</param>
        /// <param name="ccaId">The CCID for the shared credential</param>
        /// <returns>An IEnumerable object containing the SNMPv3CredentialDtos.</returns>
        private IEnumerable<SnmpV3CredentialDto> GetSnmpV3CredentialDtos(AccessPrivilege privilege, Guid ccaId)
        {
            using (NodeProvider nodeProvider = new NodeProvider())
            {
                string deviceCredentials = nodeProvider.GetDeviceDefaultCredentials("snmpv3", privilege, ccaId);
                return string.IsNullOrEmpty(deviceCredentials)
                    ? Enumerable.Empty<SnmpV3CredentialDto>()
                    : JsonConvert.DeserializeObject<IEnumerable<SnmpV3CredentialDto>>(deviceCredentials);
            }
        }

        /// <summary>
        /// Checks if the credential supports the protocols required in FIPS mode
        /// </summary>
        /// <param name="cred">The credential to be checked against FIPS protocols</param>
        /// <returns>``true`` if FIPS mode is not enabled or if FIPS is on and the credential supports FIPS; otherwise ``false``</returns>
        private static bool IsFipsProtocol(SnmpV3CredentialDto cred)
        {
            // Matching is exact and case-sensitive: "sha256" or a null protocol fails. Both auth
            // and privacy protocols must be in the allowed lists.
            return
                !Fips.IsInFipsMode()
                || (
                    FipsAuth.Contains(cred.AuthProtocol) &&
                    FipsPriv.Contains(cred.PrivProtocol)
                );
        }
    }
}
