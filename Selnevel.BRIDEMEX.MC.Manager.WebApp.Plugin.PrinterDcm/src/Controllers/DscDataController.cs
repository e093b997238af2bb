/*
 * Web API actions over stored DSC records: listing, lookup, deletion, link assignment, device
 * compatibility checks, and turning a stored DSC file into readable label/value pairs. Each action
 * opens its own PrinterDcmProvider in a using block, and read results are wrapped in
 * DscDataWithoutPwd... types before they are returned. The contents action picks an SsdbProvider
 * for the record's device spec, reads the file from App_Data/storage, decrypts it when needed,
 * extracts the XML from the archive, and maps each element to an SSDB label and a formatted value.
 * Deletions and link assignments are audited, and link sets pass through the caller's region
 * filter.
 */
using Selnevel.BRIDEMEX.MC.Commons;
using Selnevel.BRIDEMEX.MC.Manager.WebApp.Libraries;
using Selnevel.BRIDEMEX.MC.ManagerCore;
using Selnevel.BRIDEMEX.MC.ManagerCore.Region;
using Selnevel.BRIDEMEX.MC.Plugin.PrinterDcm.Commons.DcmData.Decrypt;
using Selnevel.BRIDEMEX.MC.Plugin.PrinterDcm.Commons.DcmXmlData;
using Selnevel.BRIDEMEX.MC.Plugin.PrinterDcm.Manager;
using Selnevel.BRIDEMEX.MC.Plugin.PrinterDcm.Manager.DscMonitor;
using Selnevel.BRIDEMEX.MC.Plugin.PrinterDcm.Manager.Model;
using Selnevel.BRIDEMEX.MC.Plugin.PrinterDcm.Manager.SsDb;
using Selnevel.BRIDEMEX.MC.Plugin.PrinterDcm.Manager.SsDb.DbModel;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;
using System.Web.Http;

namespace Selnevel.BRIDEMEX.MC.Manager.WebApp.Plugin.PrinterDcm.Controllers
{
    [RoutePrefix("api/v1/plugin/dcm/data/manage")]
    [McWebApiHandleError]
    public class DscDataController : ApiController
    {
        [Route("dscdata")]
        [HttpGet]
        [Authorize(Roles = "Admin,API")]
        public ICollection<DscDataWithoutPwdWithDeviceSpec> GetDscData()
        {
            using (PrinterDcmProvider provider = new PrinterDcmProvider())
            {
                var data = provider.GetDscData();
                // The final ToList runs the projection while the provider is still open inside the
                // using block.
                return data.ToList().Select(d => new DscDataWithoutPwdWithDeviceSpec(d)).ToList();
            }
        }

        [Route("dscdata/{id}")]
        [HttpGet]
        [Authorize(Roles = "Admin,Manager,API")]
        public DscDataWithoutPwdWithDeviceSpec GetDscDataById(Guid id)
        {
            DscData t = null;
            using (PrinterDcmProvider provider = new PrinterDcmProvider())
            {
                t = provider.GetDscData(id);
            }
            // An unknown id becomes a 404 with an empty message rather than a null body.
            if (t == null)
            {
                throw new McWebApiException(HttpStatusCode.NotFound, string.Empty);
            }
            return new DscDataWithoutPwdWithDeviceSpec(t);
        }

        /// <summary>
        /// Elements whose path matches either pattern stay readable even when crypted. Both
        /// patterns need exactly four hex digits after "dmc__0x", and the second needs a "_utf8"
        /// suffix; "...ldap.dmc__0x1A2b" matches, but "...ldap.dmc__0x1A2" does not.
        /// </summary>
        private static Regex[] PassCryptedPathRegexes =
        {
            new Regex(@"^device_settings\.system_management\.ldap\.dmc__0x[0-9a-fA-F]{4}$", RegexOptions.Compiled),
            new Regex(@"^device_settings\.system_management\.ldap\.dmc__0x[0-9a-fA-F]{4}_utf8$", RegexOptions.Compiled)
        };

        [Route("dscdata/{id}/contents")]
        [HttpGet]
        [Authorize(Roles = "Admin,Manager,API")]
        public IDictionary<string, string> GetDscDataContents(Guid id)
        {
            DscData t = null;

            string lang = NetUtils.GetUserLang(Request);
            SsdbProvider.SsdbDbAccessorWrapper ssdbWrapper = null;

            using (PrinterDcmProvider provider = new PrinterDcmProvider())
            {
                t = provider.GetDscData(id);
            }
            if (t == null)
            {
                throw new McWebApiException(HttpStatusCode.NotFound, string.Empty);
            }

            // values stays empty when the FIPS condition below is false; then every element is
            // shown as "n/a" and ssdbWrapper stays null.
            IDictionary<string, ValueWithKeyPath> values = new Dictionary<string, ValueWithKeyPath>();
            if (!Fips.IsInFipsMode() || SsdbProvider.IsFipsEnabledDsc())
            {
                SsdbProvider ssdb = new SsdbProvider(t.DeviceSpecId);
                if (!ssdb.IsValid)
                {
                    // If the record's own spec has no valid SSDB, a fixed spec id is used instead
                    // so labels can still be resolved.
                    ssdb = new SsdbProvider("b1c3fd9b-f373-4ffd-853c-9c115291e006-0100");
                }
                values = ssdb.GetValues(lang);
                // The wrapper is disposed in the finally block below, whether or not the file
                // could be read.
                ssdbWrapper = new SsdbProvider.SsdbDbAccessorWrapper(ssdb);
            }

            string dscPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "App_Data", "storage", t.StorageFile.PhysicalPath);
            try
            {
                DcmXml xml = new DcmXml(t.Password);
                string dscXmlString = null;
                // Both streams are closed before parsing starts; only the extracted XML string is
                // kept.
                using (var fileStream = File.OpenRead(dscPath))
                using (var decryptStream = DcmDataProcessor.DecryptIfCrypted(fileStream, t.Password))
                {
                    dscXmlString = TgzFile.ExtractDcmXmlFile(decryptStream);
                }

                if (xml.DecryptDcmXmlString(dscXmlString) == DcmXml.Result.Success)
                {
                    // Folding into a SortedDictionary returns the entries ordered by label instead
                    // of by document order.
                    return xml.GetAllElements().Aggregate(new SortedDictionary<string, string>(), (dict, elem) => {

                        if (DscMonitorTaskConfiger.IgnoreXmlPathes.Contains(elem.Path)) {
                            return dict;
                        }

                        // Without SSDB data, keys are the raw element paths.
                        if (!values.Any())
                        {
                            dict.Add(elem.Path, "n/a");
                        }
                        else
                        {
                            // A null value from the formatter drops the element.
                            var val = ElemValueToString(elem, ssdbWrapper, lang);
                            if(val == null)
                            {
                                return dict;
                            }

                            // Elements with no SSDB entry, or whose path names are all empty, are
                            // left out.
                            if (values.TryGetValue(elem.Path, out var vwKeyPath))
                            {
                                if (vwKeyPath.PathNames.Any(n => !string.IsNullOrEmpty(n)))
                                {
                                    // Literal "-\n" sequences are removed and "\n" becomes a
                                    // space, so names "Sys" and "Time\nZone" give "Sys : Time
                                    // Zone".
                                    string key = string.Join(" : ", vwKeyPath.PathNames).Replace("-\\n", "").Replace("\\n", " ");

                                    // Two elements with the same label would collide, so the
                                    // second gets one trailing marker, the third two, and so on.
                                    while (dict.ContainsKey(key))
                                    {
                                        key += "\u200B"; // zero width space
                                    }

                                    dict.Add(key, val);
                                }
                            }
                        }
                        return dict;
                    });
                    
                }
            }
            finally
            {
                // Null-conditional because no wrapper exists on the FIPS path.
                ssdbWrapper?.Dispose();
            }
            // Reached only when DecryptDcmXmlString does not report Success.
            return new Dictionary<string, string>();
        }

        /// <summary>
        /// Masks crypted values unless the path is exempt, otherwise asks the SSDB to format the
        /// raw value. If formatting returns the raw value unchanged and it begins with "X'",
        /// "[n/a]" is shown instead. The contents action calls this only when SSDB values exist,
        /// which is exactly when the wrapper was created.
        /// </summary>
        public static string ElemValueToString(DcmXmlElement elem, SsdbProvider.SsdbDbAccessorWrapper ssdb, string lang)
        {
            if(elem.Crypted && PassCryptedPathRegexes.All(regex => !regex.IsMatch(elem.Path)))
            {
                return "*****";
            }

            var val = ssdb.GetValueString(elem.Path, elem.Value, lang);
            if(val == elem.Value && elem.Value.StartsWith("X'"))
            {
                return "[n/a]";
            }
            return val;
        }

        [Route("dscdata/{id}")]
        [HttpDelete]
        [Authorize(Roles = "Admin,Manager,API")]
        public DscDataWithoutPwd DeleteDscData(Guid id)
        {
            // When GetUserRegions returns true, the caller may delete only records that CanDelete
            // allows for the returned group ids; anything else gets a 403.
            bool isGroupMode = RegionUtils.GetUserRegions(User.Identity.Name, out IEnumerable<Guid> groupIds);
            DscData t = null;
            string fileName = null;
            using (PrinterDcmProvider provider = new PrinterDcmProvider())
            {
                if (isGroupMode && !DscDataWithoutPwd.CanDelete(provider, id, groupIds))
                {
                    throw new McWebApiException(HttpStatusCode.Forbidden, string.Empty);
                }

                // The file name is read before deletion, while the record still exists; the audit
                // falls back to t.Name when it is null.
                fileName = provider.GetDscData(id)?.StorageFile?.FileName;

                t = provider.DeleteDscData(id);
                if (t == null)
                {
                    throw new McWebApiException(HttpStatusCode.NotFound, string.Empty);
                }
            }

            var ip = Helper.GetClientAddress(Request);
            Helper.AddAudit(ip, this.User, "DeviceConfiguration", "DeleteDscFile",
                "dcm", "dcm-dsc.audit.delete", new List<string>() { fileName ?? t.Name });

            // remove password
            return new DscDataWithoutPwd()
            {
                CommandCategory = t.CommandCategory,
                DcmId = t.DcmId,
                Name = t.Name,
                StorageFile = t.StorageFile,
                DeviceSpecId = t.DeviceSpecId
            };
        }

        [Route("dscdata/{id}/links")]
        [Authorize(Roles = "Admin,Manager,User,API")]
        [HttpGet]
        public Links GetLinks(Guid id)
        {
            Links links;
            using (var provider = new PrinterDcmProvider())
            {
                links = provider.GetDscLinks(id);
            }

            // The stored links are passed through the caller's region filter before they are
            // returned.
            return FilterLinksByUsersRegion(links, User.Identity.Name);
        }

        [Route("dscdata/{id}/links/{linkLevel}")]
        [Authorize(Roles = "Admin,Manager,API")]
        [HttpPost]
        public Links SetLinks(Guid id, int linkLevel, [FromBody]Links links)
        {
            // Incoming links go through the same region filter, so only those are stored and
            // returned.
            links = FilterLinksByUsersRegion(links, User.Identity.Name);
            using (var provider = new PrinterDcmProvider())
            {
                DscData t = provider.GetDscData(id);
                if (t != null)
                {
                    var ip = Helper.GetClientAddress(Request);
                    Helper.AddAudit(ip, this.User, "DeviceConfiguration", "AssignDscFile",
                        "dcm", "dcm-dsc.audit.assign", new List<string>() { t.StorageFile.FileName });

                    // GetLinks(id) returns the current links after the same region filter, so
                    // removal covers only links that filter keeps. The new set is added after the
                    // old one is removed.
                    provider.RemoveDscLinks(id, GetLinks(id));
                    provider.AddDscLinks(id, links);

                    // The record is written back only when the link level actually changes.
                    if (t.LinkLevel != linkLevel)
                    {
                        t.LinkLevel = linkLevel;
                        provider.AddOrUpdateDscData(t);
                    }
                    return links;
                }
                // An unknown id yields null here instead of a 404.
                return null;
            }
        }

        [Route("dscdata/devices")]
        [Authorize(Roles = "Admin,Manager,API")]
        [HttpPost]
        public Guid[] GetDevices([FromBody]DeviceChecker checker)
        {
            // Keeps input order. For devices A (spec S1) and B (spec S2) with compatible specs
            // [S1], the result is [A].
            return checker.DeviceIds.Where((d) => checker.CompatibleSpecIds.Contains(DcmAbility.GetSpecId(d))).ToArray();
        }

        [Route("dscdata/ssdb")]
        [Authorize(Roles = "Admin,Manager,API")]
        [HttpGet]
        public bool HasSsdb()
        {
            // Same check as the ResourceDb flag in the settings DTO.
            return SsdbProvider.ResourceDbExists();
        }

        private static Links FilterLinksByUsersRegion(Links links, string username)
        {
            return Links.FilterLinksByUsersRegion(links, username);
        }
    }
}
