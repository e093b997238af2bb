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
    /// This class implements the <see cref="IDefaultCredentialHooker"/> for WLS default credentials.
    /// </summary>
    public class WlsCredentialHooker : IDefaultCredentialHooker
    {
        /// <summary>
        /// The list of authentication protocols allowed by WLS.
        /// </summary>
        private readonly Dictionary<string, ICollection<WlsCredentialDto.WlsAuthType>> AuthTypes =
            new Dictionary<string, ICollection<WlsCredentialDto.WlsAuthType>>
            {
                ["deptid"] = new List<WlsCredentialDto.WlsAuthType>
                {
                    WlsCredentialDto.WlsAuthType.DeviceIdPassword,
                    WlsCredentialDto.WlsAuthType.DevicePassword,
                    WlsCredentialDto.WlsAuthType.LocalDevicePassword
                },
                ["password"] = new List<WlsCredentialDto.WlsAuthType>
                {
                    WlsCredentialDto.WlsAuthType.LocalDevicePassword,
                },
                ["user"] = new List<WlsCredentialDto.WlsAuthType>
                {
                    WlsCredentialDto.WlsAuthType.DevicePassword,
                    WlsCredentialDto.WlsAuthType.LocalDevicePassword,
                    WlsCredentialDto.WlsAuthType.DeviceIdUserAndPassword,
                    WlsCredentialDto.WlsAuthType.DeviceUserAndPassword
                },
                ["domain"] = new List<WlsCredentialDto.WlsAuthType>
                {
                    WlsCredentialDto.WlsAuthType.DeviceIdUserAndPassword,
                    WlsCredentialDto.WlsAuthType.DeviceUserAndPassword,
                    WlsCredentialDto.WlsAuthType.LdapAccessInformation
                }
            };

        /// <summary>
        /// WLS Auth Types that support FIPS.
        /// </summary>
        private static WlsCredentialDto.WlsAuthType[] FipsAuthTypes = new WlsCredentialDto.WlsAuthType[]
        {
            WlsCredentialDto.WlsAuthType.DeviceIdPassword,
            WlsCredentialDto.WlsAuthType.DeviceIdUserAndPassword,
            WlsCredentialDto.WlsAuthType.DeviceUserAndPassword
        };

        /// <summary>
        /// Get the default WLS AuthData.
        /// </summary>
        /// <param name="privilege">Target Privilege.</param>
        /// <param name="ccaId">The CCID for the shared credential.</param>
        /// <param name="authData">The AuthData as an output parameter.</param>
        /// <returns>It returns true if default WLS AuthData is found; otherwise it returns false.</returns>
        public bool TryGetDefaultCredential(AccessPrivilege privilege, Guid ccaId, out string authData)
        {
            IEnumerable<WlsCredentialDto> dtos;
            // The query is materialised inside this block, so every read runs while the
            // provider is still open.
            using (NodeProvider nodeProvider = new NodeProvider())
            {
                // Each stored credential for a key is expanded into one DTO per auth type listed
                // for that key; for example one "user" credential yields four DTOs.
                dtos = AuthTypes.Keys.SelectMany(protocol =>
                {
                    string deviceCredentials = nodeProvider.GetDeviceDefaultCredentials(protocol, privilege, ccaId);
                    return string.IsNullOrEmpty(deviceCredentials)
                        ? Enumerable.Empty<WlsCredentialDto>()
                        : JsonConvert
                            .DeserializeObject<WlsCredentialDto[]>(deviceCredentials)
                            .SelectMany(credDto => AddWlsAuthType(credDto, protocol));
                }).ToList();
            }

            // Emptiness is checked before FIPS filtering, so credentials that all fail the filter
            // still return true with "[]".
            if (dtos.Any())
            {
                // Select credentials that use FIPS protocols when in FIPS mode
                // Send an empty response body when credentials don't support FIPS
                authData = JsonConvert.SerializeObject(dtos.Where((cred) => IsFipsAuthType(cred)));
                return true;
            }
            else
            {
                authData = string.Empty;
                return false;
            }
        }

        /// <summary>
        /// Creates a DTO for each WLS auth type of the given protocol.
        /// </summary>
        /// <param name="credDto">Credential DTO.</param>
        /// <param name="protocol">The protocol whose auth types are used.</param>
        /// <returns>An IEnumerable object containing DTOs for given protocol</returns>
        private IEnumerable<WlsCredentialDto> AddWlsAuthType(WlsCredentialDto credDto, string protocol)
        {
            // Throws KeyNotFoundException for a protocol not in AuthTypes; callers pass only its
            // keys. Fields other than the four copied here are not carried over.
            return AuthTypes[protocol].Select(type =>
              new WlsCredentialDto()
              {
                  AuthType = type,
                  Username = credDto.Username,
                  Password = credDto.Password,
                  Domain = credDto.Domain ?? "" // Device does not store "" so mark it as a change
              });
        }

        /// <summary>
        /// Checks if the credential supports the protocols required in FIPS mode
        /// </summary>
        /// <param name="cred">The credential to be checked against FIPS protocols</param>
        /// <returns>``true`` if FIPS mode is not enabled or if FIPS is on and the credential supports FIPS; otherwise ``false``</returns>
        private static bool IsFipsAuthType(WlsCredentialDto cred)
        {
            // The same DTO may appear several times with different AuthType values; each one is
            // filtered on its own.
            return
                !Fips.IsInFipsMode()
                || FipsAuthTypes.Contains(cred.AuthType);
        }
    }
}
