/*
 * Web API actions under api/v1/plugin/dcm/certificates read, delete, verify and list certificates
 * and key pairs, and manage key pair links. Each action opens a short-lived PrinterDcmProvider,
 * often with a NodeProvider, inside a using block, and lazy sequences are turned into lists before
 * that block closes. Region-restricted actions load the caller's region info and fold it into the
 * Query with RegionUtils.SetRegionFilter. When the resulting region filter is empty they return an
 * empty table without querying. Verification runs on a background task, and a static set of
 * running ids lets clients poll its progress.
 */
using Selnevel.BRIDEMEX.MC.Commons.DbUtils;
using Selnevel.BRIDEMEX.MC.Manager.TableUtils;
using Selnevel.BRIDEMEX.MC.Manager.WebApp.Libraries;
using Selnevel.BRIDEMEX.MC.Node;
using Selnevel.BRIDEMEX.MC.Node.Model;
using Selnevel.BRIDEMEX.MC.ManagerCore.Region;
using Selnevel.BRIDEMEX.MC.Plugin.PrinterDcm.Manager;
using Selnevel.BRIDEMEX.MC.Plugin.PrinterDcm.Manager.Model;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography.X509Certificates;
using System.Security.Principal;
using System.Threading.Tasks;
using System.Web.Http;
using Selnevel.BRIDEMEX.MC.Commons;
using Selnevel.BRIDEMEX.MC.Manager.WebApp.Models.Device;
using Selnevel.BRIDEMEX.MC.Manager.WebApp.Plugin.PrinterDcm.Controllers;
using Selnevel.BRIDEMEX.MC.Plugin.PrinterDcm.Manager.SsDb;

namespace Selnevel.BRIDEMEX.MC.Manager.WebApp.Plugin.PrinterDcm.Controllers
{
    /// <summary>
    ///     Device Certificates Controller
    /// </summary>
    [McWebApiHandleError]
    [RoutePrefix("api/v1/plugin/dcm/certificates")]
    public class CertificatesController : ApiController
    {
        /// <summary>
        /// GetDevices returns this one instance for every rejected request, so all callers share it
        /// and its empty Data array must stay unchanged.
        /// </summary>
        private static readonly TableQueryResult<DeviceBaseWithAgentName> EmptyResult
            = new TableQueryResult<DeviceBaseWithAgentName>
            {
                Data = new DeviceBaseWithAgentName[] { },
                Count = 0
            };

        /// <summary>
        ///     Get Certificate
        /// </summary>
        /// <param name="id">certificate id</param>
        /// <returns>Certificate</returns>
        [Authorize(Roles = "Admin, Manager, API")]
        [HttpGet]
        [Route("{id}")]
        public Certificate GetCertificate(string id)
        {
            Certificate cert;
            using (var provider = new PrinterDcmProvider())
            {
                // Ids for which IsPkcs12 is true are read as key pairs and all others as
                // certificates; the cast gives both branches of the conditional the common type
                // Certificate.
                cert = provider.IsPkcs12(id) ? (Certificate)provider.GetKey(id) : provider.GetCert(id);
            }
            // A null from either lookup becomes a 404 rather than an empty 200 response.
            if (cert == null)
            {
                throw new McWebApiException(HttpStatusCode.NotFound,
                    "cert not found, maybe deleted by other user.");
            }

            return cert;
        }

        /// <summary>
        ///     Delete certificate
        /// </summary>
        /// <param name="id">certificate id</param>
        /// <returns></returns>
        [Authorize(Roles = "Admin, Manager, API")]
        [HttpDelete]
        [Route("{id}")]
        public Certificate DeleteCertificate(string id)
        {
            Certificate cert;
            using (var provider = new PrinterDcmProvider())
            {
                // The region permission check covers key pairs only, so plain certificates are
                // deleted without it. When GetUserRegions returns false the check is skipped and
                // the deletion goes ahead.
                if (provider.IsPkcs12(id))
                {
                    IEnumerable<Guid> userRegion;
                    if (RegionUtils.GetUserRegions(User.Identity.Name, out userRegion)
                        && !Pkcs12Key.CanDelete(provider, id, userRegion))
                    {
                        // A refused key pair deletion ends with 403 and an empty message before
                        // DeleteCert runs, so nothing is removed.
                        throw new McWebApiException(HttpStatusCode.Forbidden, string.Empty);
                    }
                }
                // DeleteCert handles both kinds of id. When it returns null, no audit entry is
                // written and null goes back to the client.
                cert = provider.DeleteCert(id);
            }
            if (cert != null)
            {
                // The audit entry records the deleted item's Subject, which is why it needs the
                // returned object and not just the id.
                Helper.AddAudit(
                    Helper.GetClientAddress(Request),
                    User,
                    "DeviceConfiguration",
                    "DeleteCertificate",
                    "dcm",
                    "certificate.audit.delete",
                    new List<string> { cert.Subject }
                );
            }
            return cert;
        }

        /// <summary>
        ///     Get descript of my cert
        /// </summary>
        [Authorize(Roles = "Admin, Manager, API")]
        [HttpGet]
        [Route("mycert/{id}")]
        public string GetMyCert(string id)
        {
            var userLang = NetUtils.GetUserLang(Request);
            // Every .cer file under App_Data/certificates in the application base directory is
            // loaded, and the first whose "SerialNumber:Thumbprint" equals id is taken. For
            // example, serial 0A with thumbprint 3F2C matches only the id "0A:3F2C".
            var filePath = Directory.GetFiles(
                Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "App_Data", "certificates"),
                "*.cer").FirstOrDefault(f =>
                {
                    var x509 = new X509Certificate2();
                    // A file that fails to load is treated as a non-match instead of failing the
                    // whole request.
                    try
                    {
                        x509 = new X509Certificate2(File.ReadAllBytes(f)); // the constructor: Mono refuses Import
                        return $"{x509.SerialNumber}:{x509.Thumbprint}" == id;
                    }
                    catch
                    {
                        // ignore;
                    }
                    return false;
                });
            Guid agentId;
            // The matching file's name without its extension must parse as a Guid that identifies
            // the owner. A name that does not parse, or no matching file at all, ends in an empty
            // string.
            if (filePath != null &&
                Guid.TryParse(Path.GetFileNameWithoutExtension(filePath), out agentId))
            {
                // A file named with Guid.Empty gets the localized manager text with no agent
                // lookup.
                if (agentId == Guid.Empty)
                {
                    return Commons.G10NUtils.L10N.X("dcm", "certificate.component.mycert.manager", userLang);
                }
                using (var node = new NodeProvider())
                {
                    var agent = node.GetAgent(agentId);
                    // An agent id that GetAgent does not find falls through to the empty string.
                    if (agent != null)
                    {
                        return string.Format(
                            Commons.G10NUtils.L10N.X("dcm", "certificate.component.mycert.agent", userLang),
                            agent.Name);
                    }
                }
            }
            return string.Empty;
        }

        /// <summary>
        /// Holds the ids of verification runs still in progress. The set is static, so all requests
        /// and background tasks share it, and every access locks on the set itself.
        /// </summary>
        private static readonly HashSet<Guid> s_verifyMonitor = new HashSet<Guid>();

        /// <summary>
        ///     Verify certificates
        /// </summary>
        /// <param name="iscert">is certificate</param>
        /// <returns>verify processing id</returns>
        [Authorize(Roles = "Admin, Manager, API")]
        [HttpPost]
        [Route("verify")]
        public Guid StartVefiry([FromUri] bool iscert)
        {
            var verifyId = Guid.NewGuid();
            lock (s_verifyMonitor)
            {
                // The id is added before the task starts, so a CheckVerifyProgress call made right
                // after this returns already sees true.
                s_verifyMonitor.Add(verifyId);
            }

            // The response returns at once with the id, and the client polls verify/{id} until it
            // reads false.
            Task.Factory.StartNew(() =>
            {
                VerifyCerts(verifyId, iscert);
            });
            return verifyId;
        }

        /// <summary>
        /// Verifies every key pair when isCert is false, or every CA certificate when it is true,
        /// fetched with a null query. Each result is stored through UpdateVerifyResult before the
        /// next item is checked.
        /// </summary>
        private void VerifyCerts(Guid id, bool isCert)
        {
            try
            {
                using (var provider = new PrinterDcmProvider())
                {
                    var certs = !isCert ? provider.GetKeys(null) : provider.GetCerts(null);
                    // The whole list is materialized before the first UpdateVerifyResult call on
                    // the same provider.
                    foreach (var cert in certs.ToList())
                    {
                        cert.Verify();
                        provider.UpdateVerifyResult(cert);
                    }
                }
            }
            finally
            {
                // Removing the id in finally makes the run report as finished even when Verify or
                // the provider throws, so polling does not run forever.
                lock (s_verifyMonitor)
                {
                    s_verifyMonitor.Remove(id);
                }
            }
        }

        /// <summary>
        ///     Check verify processing.
        /// </summary>
        /// <param name="id">verify id</param>
        /// <returns>true while verifying.</returns>
        [Authorize(Roles = "Admin, Manager, API")]
        [HttpGet]
        [Route("verify/{id}")]
        public bool CheckVerifyProgress(Guid id)
        {
            lock (s_verifyMonitor)
            {
                // False means either the run has finished or the id was never started; the two
                // cases cannot be told apart.
                return s_verifyMonitor.Contains(id);
            }
        }

        /// <summary>
        ///     Get devices have the specified certificate.
        /// </summary>
        /// <param name="id">certificate id</param>
        /// <param name="query">query string.</param>
        /// <returns>devices</returns>
        [Authorize(Roles = "Admin, Manager, API")]
        [HttpPost]
        [Route("cert/{id}")]
        public TableQueryResult<DeviceBaseWithAgentName> GetDevicesHasKey(string id,
            [FromBody] Query query)
        {
            var userLang = NetUtils.GetUserLang(Request);
            UserRegionDto userRegion;
            using (var node = new NodeProvider())
            {
                userRegion = node.GetUserRegionInfo(User.Identity.Name);
            }
            // The user's regions are folded into query first. An empty filter means the user has
            // no visible region, so the lookup is skipped.
            query = RegionUtils.SetRegionFilter(query, userRegion);
            if (RegionUtils.IsFilterEmpty(RegionUtils.GetRegionFilter(userRegion)))
            {
                return new TableQueryResult<DeviceBaseWithAgentName>
                {
                    Data = new List<DeviceBaseWithAgentName>(),
                    Count = 0
                };
            }
            using (var provider = new PrinterDcmProvider())
            {
                // Each device passes through SetAlerts with the caller's language. ToList runs
                // that Select while the provider is still open.
                var devices = provider.GetDevicesWithAgentNameHaveCert(id, query);
                // Count comes from query.Count(Query.Of.Total), not from the length of Data.
                // Because of the null-conditional call it is null when query is null.
                return new TableQueryResult<DeviceBaseWithAgentName>
                {
                    Data = devices.Select((d) => PrinterDcmProvider.SetAlerts(d, userLang)).ToList(),
                    Count = query?.Count(Query.Of.Total)
                };
            }
        }

        /// <summary>
        ///     Get devices in the device region
        /// </summary>
        /// <param name="groupId">queried region id</param>
        /// <param name="query">query string.</param>
        /// <returns>devices in the region</returns>
        [Authorize(Roles = "Admin, Manager, API")]
        [HttpPost]
        [Route("device/{groupId}")]
        public TableQueryResult<DeviceBaseWithAgentName> GetDevices(Guid groupId,
            [FromBody] Query query)
        {
            // query all devices in the regions includes by the group region id while groupId is a region id.
            var userLang = NetUtils.GetUserLang(Request);
            using (var node = new NodeProvider())
            {
                // check the query region is available.
                var typeOf = node.GetTypeOf(groupId);
                // An id that IsValidId rejects ends the request with the shared empty result
                // before any region work.
                if (!DeviceHelper.IsValidId(typeOf))
                {
                    return EmptyResult;
                }
                var userRegion = node.GetUserRegionInfo(User.Identity.Name);
                query = RegionUtils.SetRegionFilter(query, userRegion);
                if (RegionUtils.IsFilterEmpty(RegionUtils.GetRegionFilter(userRegion)))
                {
                    return EmptyResult;
                }

                // check the query region in the user region list.
                if (typeOf == NodeProvider.TypeOfId.Region)
                {
                    // For a region id, that region must be one of the user's regions.
                    if (!RegionUtils.RegionInUserRegions(groupId, userRegion, node))
                    {
                        return EmptyResult;
                    }
                    // The region is merged into the filter and groupId is cleared to Guid.Empty,
                    // so the provider selects by filter alone. Non-region ids reach the provider
                    // unchanged.
                    query = RegionUtils.MergeRegionFilter(query, new[] { groupId });
                    groupId = Guid.Empty;
                }
            }
            using (var provider = new PrinterDcmProvider())
            {
                // userLang goes to the provider here, whereas GetDevicesHasKey sets alerts in the
                // controller.
                var devices = provider.GetDevicesWithAgentNameHaveCerts(groupId, query, userLang);
                return new TableQueryResult<DeviceBaseWithAgentName>
                {
                    Data = devices.ToList(),
                    Count = query?.Count(Query.Of.Total)
                };
            }
        }

        /// <summary>
        ///     Get CA certificates in the device
        /// </summary>
        /// <param name="id">device id</param>
        /// <param name="query"></param>
        /// <returns>ca certificates of the device</returns>
        [Authorize(Roles = "Admin, Manager, API")]
        [HttpPost]
        [Route("device/{id}/cacerts")]
        public TableQueryResult<Certificate> GetCaCerts(Guid id,
            [FromBody] Query query)
        {
            // Both device routes share GetCertificates and differ only in isCert.
            return GetCertificates(id, query, isCert: true);
        }

        /// <summary>
        ///     Get key pairs in the device
        /// </summary>
        /// <param name="id">device id</param>
        /// <param name="query"></param>
        /// <returns>key pairs</returns>
        [Authorize(Roles = "Admin, Manager, API")]
        [HttpPost]
        [Route("device/{id}/keys")]
        public TableQueryResult<Certificate> GetKeys(Guid id,
            [FromBody] Query query)
        {
            return GetCertificates(id, query, isCert: false);
        }

        /// <summary>
        ///     Get CA certificates or key pairs in the device
        /// </summary>
        /// <param name="deviceId">device id</param>
        /// <param name="query"></param>
        /// <param name="isCert"></param>
        /// <returns>specified certificates</returns>
        private TableQueryResult<Certificate> GetCertificates(Guid deviceId, Query query,
            bool isCert)
        {
            Guid regionId;
            UserRegionDto userRegion;
            using (var node = new NodeProvider())
            {
                // A device that GetDevice does not find gets Guid.Empty as its region.
                regionId = node.GetDevice(deviceId)?.RegionId ?? Guid.Empty;
                userRegion = node.GetUserRegionInfo(User.Identity.Name);
            }
            // Membership is checked only when regions are enabled and the user is not allowed any
            // region. Example: with user regions {A, B}, a device in C, or an unknown device, gets
            // an empty table.
            if (userRegion.IsRegionEnable && !userRegion.RegionInfo.IsAnyRegion)
            {
                if (!userRegion.RegionInfo.Regions.Select((r) => r.RegionId).Contains(regionId))
                {
                    return new TableQueryResult<Certificate>
                    {
                        Data = new List<Certificate>(),
                        Count = 0
                    };
                }
            }
            using (var provider = new PrinterDcmProvider())
            {
                // isCert false reads the device's key pairs, and true reads its CA certificates.
                var certs = !isCert ?
                    provider.GetKeysInDevice(deviceId, query) :
                    provider.GetCertsInDevice(deviceId, query);
                return new TableQueryResult<Certificate>
                {
                    Data = certs.ToList(),
                    Count = query?.Count(Query.Of.Total)
                };
            }
        }
        
        /// <summary>
        ///     Get CA certificates or key pairs
        /// </summary>
        /// <param name="removable">search the removeable certifcates only</param>
        /// <param name="cert">"key" to search key pairs, others to search the CA certificates</param>
        /// <param name="query"></param>
        /// <returns> certificates</returns>
        [Authorize(Roles = "Admin, Manager, API")]
        [HttpPost]
        [Route("")]
        public TableQueryResult<Certificate> GetCertificates([FromUri] bool removable,
            [FromUri] string cert, [FromBody] Query query)
        {
            // type is true only for "key" in any letter case, such as "KEY" or "Key"; every other
            // value lists CA certificates.
            var type = cert.Equals("key", StringComparison.InvariantCultureIgnoreCase);
            // Region filtering and the empty-filter exit apply only when removable is true.
            if (removable)
            {
                using (var node = new NodeProvider())
                {
                    var userRegion = node.GetUserRegionInfo(User.Identity.Name);
                    query = RegionUtils.SetRegionFilter(query, userRegion);

                    if (RegionUtils.IsFilterEmpty(RegionUtils.GetRegionFilter(userRegion)))
                    {
                        return new TableQueryResult<Certificate>
                        {
                            Data = new List<Certificate>(),
                            Count = 0
                        };
                    }
                }
            }
            using (var provider = new PrinterDcmProvider())
            {
                // Each key pair is wrapped with its link count, which costs one GetKeyLinksCount
                // call per key. The cast gives both branches the common type
                // IEnumerable<Certificate>.
                var certs =
                    !type ?
                        (IEnumerable<Certificate>)provider.GetCerts(removable, query) :
                        provider.GetKeys(removable, query).Select(
                            (k) => new Pkcs12KeyWithLinks(k, provider.GetKeyLinksCount(k.KeyId)));
                return new TableQueryResult<Certificate>
                {
                    Data = certs.ToList(),
                    Count = query?.Count(Query.Of.Total)
                };
            }
        }

        /// <summary>
        ///     Get certificates with id
        /// </summary>
        /// <param name="certIds">certifcate ids</param>
        /// <returns> certificates</returns>
        [Authorize(Roles = "Admin, Manager, API")]
        [HttpPost]
        [Route("ids")]
        public IEnumerable<Certificate> GetCertificates([FromBody] string[] certIds)
        {
            // Each id is resolved the same way as in GetCertificate. An unknown id gets whatever
            // the lookup returns in its slot instead of a 404, and the output keeps the order of
            // certIds.
            var getCert = new Func<PrinterDcmProvider, string, Certificate>((prov, id) =>
            {
                return prov.IsPkcs12(id) ? (Certificate)prov.GetKey(id) : prov.GetCert(id);
            });
            using (var provider = new PrinterDcmProvider())
            {
                // ToList runs every lookup before the provider is disposed.
                return certIds.Select((id) => getCert(provider, id)).ToList();
            }
        }

        #region key pair links

        /// <summary>
        ///     Get the links information of a key pair
        /// </summary>
        /// <param name="id">key pair id</param>
        [Authorize(Roles = "Admin,Manager,User,API")]
        [HttpGet]
        [Route("links/{id}")]
        public Links GetLinks(string id)
        {
            Links links;
            using (var provider = new PrinterDcmProvider())
            {
                links = provider.GetKeyLinks(id);
            }
            // The key's links are trimmed to the caller's regions before they are returned.
            return FilterLinksByUsersRegion(links, User.Identity.Name);
        }

        /// <summary>
        ///     Link a key pair to other
        /// </summary>
        /// <param name="id">key pair id(s), split by "|"</param>
        /// <param name="links">linkes data</param>
        [Authorize(Roles = "Admin,Manager,API")]
        [HttpPost]
        [Route("links/{id}")]
        public Links SetLinks(string id, [FromBody] Links links)
        {
            // The incoming links are trimmed to the caller's regions before anything is stored.
            links = FilterLinksByUsersRegion(links, User.Identity.Name);
            using (var provider = new PrinterDcmProvider())
            {
                var key = provider.GetKey(id);
                // An unknown key id returns null with its links untouched. A known key is audited
                // before its links change.
                if (key != null)
                {
                    Helper.AddAudit(
                        Helper.GetClientAddress(Request),
                        User,
                        "DeviceConfiguration",
                        "AssignKey",
                        "dcm",
                        "certificate.audit.assign",
                        new List<string> { key.KeyId }
                    );
                }
                else
                {
                    return null;
                }
                // Links are replaced by first removing those GetLinks returns, then adding the
                // filtered incoming set. GetLinks is already trimmed to the caller's regions and
                // reads through a second provider opened while this one is still open.
                provider.RemoveKeyLinks(id, GetLinks(id));
                provider.AddKeyLinks(id, links);
                return links;
            }
        }

        /// <summary>
        ///     Filter links with the user region, if no region enable, then it always returns null.
        /// </summary>
        private static Links FilterLinksByUsersRegion(Links links, string username)
        {
            // Delegates to Links.FilterLinksByUsersRegion with the same arguments.
            return Links.FilterLinksByUsersRegion(links, username);
        }

        #endregion

    }
}
