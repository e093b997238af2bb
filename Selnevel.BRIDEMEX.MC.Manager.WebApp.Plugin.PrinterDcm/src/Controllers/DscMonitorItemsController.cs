/*
 * Exposes HTTP endpoints that read, create, update, duplicate and delete stored monitor-item sets,
 * and that build new DCM data from one of them. Each action opens its own PrinterDcmProvider in a
 * using block, and an audit entry is written only after the provider has returned a result. The
 * create and verify endpoints both go through CreateDcmXml. It resolves a stored file, opens it
 * with the supplied password, checks that the set's groups are present, strips the monitored nodes
 * and analyses what remains. Create then stores the result, while verify returns a readable
 * key/value listing built by GetContents.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Web.Http;

using Selnevel.BRIDEMEX.MC.Commons;
using Selnevel.BRIDEMEX.MC.Commons.DbUtils;
using Selnevel.BRIDEMEX.MC.Commons.G10NUtils;
using Selnevel.BRIDEMEX.MC.ManagerCore;
using Selnevel.BRIDEMEX.MC.Node.Storage;
using Selnevel.BRIDEMEX.MC.Node.Storage.Model;
using Selnevel.BRIDEMEX.MC.Plugin.PrinterDcm.Commons.DcmData.Decrypt;
using Selnevel.BRIDEMEX.MC.Plugin.PrinterDcm.Manager;
using Selnevel.BRIDEMEX.MC.Plugin.PrinterDcm.Manager.DscMonitor;
using Selnevel.BRIDEMEX.MC.Plugin.PrinterDcm.Manager.DscMonitor.DcmNodes;
using Selnevel.BRIDEMEX.MC.Plugin.PrinterDcm.Manager.Model;
using Selnevel.BRIDEMEX.MC.Plugin.PrinterDcm.Manager.SsDb;
using Selnevel.BRIDEMEX.MC.Plugin.PrinterDcm.Manager.SsDb.DbModel;
using Selnevel.BRIDEMEX.MC.Manager.WebApp.Libraries;

namespace Selnevel.BRIDEMEX.MC.Manager.WebApp.Plugin.PrinterDcm.Controllers
{
    /// <summary>
    /// Controller class for DscMonitorItems WEBAPIs
    /// </summary>
    [McWebApiHandleError]
    [RoutePrefix("api/v1/plugin/dcm/dscmonitoritems")]
    public class DscMonitorItemsController : ApiController
    {
        /// <summary>
        /// This is a API for getting one DscMonitorItem or default DscMonitorItem based on id.
        /// If the id is Guid.Empty then return the default DscMonitorItem, else return the DscMonitorItem that found according to the id.
        /// </summary>
        /// <param name="id">id of the Dsc Monitor log</param>
        /// <returns>Dsc Monitor Items</returns>
        /// <exception cref="McWebApiException">If cannot find the item, exception is thrown.</exception>
        [Authorize(Roles = "Admin,Manager,API")]
        [Route("{id}")]
        [HttpGet]
        public DcmNodeTree GetDscMonitorItems(Guid id)
        {
            // The request's preferred Accept-Language entry, or English when the header is absent.
            var lang = NetUtils.GetUserLang(Request);
            // Guid.Empty stands for the built-in default set, which is never looked up: an empty
            // tree is built from the language alone and given an empty name.
            if (id != Guid.Empty)
            {
                DscMonitorItems items;
                using (var p = new PrinterDcmProvider())
                {
                    items = p.GetDscMonitorItems(id);
                }
                if (items == null)
                {
                    throw new McWebApiException(HttpStatusCode.NotFound, "");
                }

                // The stored nodes become a tree whose labels are localized with the request
                // language, and the stored set's name is copied onto it.
                DcmNodeTree tree = new DcmNodeTree(items.Nodes, lang);
                tree.Name = items.Name;
                return tree;
            }

            DcmNodeTree defaultTree = new DcmNodeTree(lang);
            defaultTree.Name = "";
            return defaultTree;
        }

        /// <summary>
        /// This is a API for creating MonitorItems.
        /// </summary>
        /// <param name="data">data to create</param>
        /// <returns>Dsc Monitor Items</returns>
        /// <exception cref="McWebApiException">If parameter is invalid, exception is thrown.</exception>
        [Authorize(Roles = "Admin,Manager,API")]
        [Route("")]
        [HttpPost]
        public DscMonitorItems CreateDscMonitorItems([FromBody] DscMonitorItemsForPost data)
        {
            DscMonitorItems result;
            using (var p = new PrinterDcmProvider())
            {
                //If create then set a guid.
                data.MonitorItemsId = Guid.NewGuid();
                // The client's id was overwritten just above, so this POST always writes under a
                // fresh id; a null result from the provider is reported as 400.
                result = p.AddOrUpdateDscMonitorItems(data.ToDscMonitorItems());
            }

            if (result != null)
            {
                Helper.AddAudit(
                    Helper.GetClientAddress(Request),
                    User,
                    "DeviceConfiguration",
                    "CreateMonitorItems",
                    "dcm",
                    "dcm-dsc.audit.monitoritems.create",
                    new List<string> { result.MonitorItemsId.ToString() });
                return result;
            }

            throw new McWebApiException(HttpStatusCode.BadRequest, "");
        }

        /// <summary>
        /// This is a API for updating a DscMonitorItem.
        /// </summary>
        /// <param name="id">id of DscMonitorItem</param>
        /// <param name="data">data to update</param>
        /// <returns>Dsc Monitor Items</returns>
        /// <exception cref="McWebApiException">If parameter is invalid, exception is thrown.</exception>
        [Authorize(Roles = "Admin,Manager,API")]
        [Route("{id}")]
        [HttpPost]
        public DscMonitorItems UpdateDscMonitorItems(Guid id, [FromBody] DscMonitorItemsForPost data)
        {
            // The body's id is what gets written, so without this check a request could change a
            // different record than the one the URL names.
            if (id != data.MonitorItemsId)
            {
                throw new McWebApiException(HttpStatusCode.BadRequest, "items IDs in url and in request body mismatch.");
            }
            DscMonitorItems result;
            using (var p = new PrinterDcmProvider())
            {
                // The lookup makes an unknown id end in 404 instead of being passed on to
                // AddOrUpdateDscMonitorItems.
                var items = p.GetDscMonitorItems(id);
                if (items == null)
                {
                    throw new McWebApiException(HttpStatusCode.NotFound, "");
                }

                result = p.AddOrUpdateDscMonitorItems(data.ToDscMonitorItems());
            }

            if (result != null)
            {
                Helper.AddAudit(
                    Helper.GetClientAddress(Request),
                    User,
                    "DeviceConfiguration",
                    "UpdateMonitorItems",
                    "dcm",
                    "dcm-dsc.audit.monitoritems.update",
                    new List<string> { result.MonitorItemsId.ToString() });
                return result;
            }

            throw new McWebApiException(HttpStatusCode.NotFound, "");
        }

        /// <summary>
        /// This is a API for create a duplicate of a DscMonitorItems.
        /// </summary>
        /// <param name="id">id of the DscMonitor Items</param>
        /// <returns>Dsc Monitor Items</returns>
        /// <exception cref="McWebApiException">If parameter is invalid, exception is thrown.</exception>
        [Authorize(Roles = "Admin,Manager,API")]
        [Route("{id}/duplicate")]
        [HttpPost]
        public DscMonitorItems DuplicateMonitorItems(Guid id)
        {
            // Both copy suffixes come from the request language; the loop below passes the counter
            // to string.Format, so the counter shows up only where these texts hold a {0}
            // placeholder.
            string postfix, postfixNum;
            {
                var lang = NetUtils.GetUserLang(Request);
                postfix = L10N.X("base", "common.copy.postfix", lang);
                postfixNum = L10N.X("base", "common.copy.postfix.number", lang);
            }

            DscMonitorItems result;
            using (var p = new PrinterDcmProvider())
            {
                var item = p.GetDscMonitorItems(id);
                if (item == null)
                {
                    throw new McWebApiException(HttpStatusCode.NotFound, "");
                }

                result = item.Duplicate();
                // Braces in the source name are doubled so string.Format keeps them as literal
                // text; for example "A{x}" becomes "A{{x}} " followed by both suffixes. A null
                // name counts as empty.
                var nameFormat = (result.Name ?? string.Empty).Replace("{", "{{").Replace("}", "}}") + " " + postfix + " " + postfixNum;
                // The projection is lazy, so each Contains call below walks the list of names
                // again.
                var otherNamesOfMonitoItems = from m in p.GetDscMonitorItems((Query) null) select m.Name;
                // The counter starts at 1 and stops at the first formatted name not yet in use; if
                // the names for 1 and 2 already exist, the copy takes the name for 3.
                for (int i = 1;; ++i)
                {
                    var name = string.Format(nameFormat, i);
                    if (!otherNamesOfMonitoItems.Contains(name))
                    {
                        result.Name = name;
                        break;
                    }
                }

                // The provider's return value is ignored, and the renamed duplicate is what the
                // client gets back; the audit records both the new id and the source id.
                p.AddOrUpdateDscMonitorItems(result);
                Helper.AddAudit(
                    Helper.GetClientAddress(Request),
                    User,
                    "DeviceConfiguration",
                    "DuplicateMonitorItems",
                    "dcm",
                    "dcm-dsc.audit.monitoritems.duplicate",
                    new List<string> { result.MonitorItemsId.ToString(), id.ToString() });
            }

            return result;
        }

        /// <summary>
        /// This is a API for deleting a DscMonitorItem.
        /// </summary>
        /// <param name="id">the id of DscMonitorItems</param>
        /// <returns>Dsc Monitor Items</returns>
        /// <exception cref="McWebApiException">If parameter is invalid, exception is thrown.</exception>
        [Authorize(Roles = "Admin,Manager,API")]
        [Route("{id}")]
        [HttpDelete]
        public DscMonitorItems DeleteDscMonitorItems(Guid id)
        {
            // Guid.Empty is the built-in default set served by GetDscMonitorItems, so it is
            // refused here.
            if (id == Guid.Empty)
            {
                throw new McWebApiException(HttpStatusCode.BadRequest, "cannot delete built-in items");
            }
            DscMonitorItems result;
            using (var p = new PrinterDcmProvider())
            {
                // A null return means nothing matched, which leads to the 404 below.
                result = p.DeleteDscMonitorItems(id);
            }
            if (result != null)
            {
                Helper.AddAudit(
                    Helper.GetClientAddress(Request),
                    User,
                    "DeviceConfiguration",
                    "DeleteMonitorItems",
                    "dcm",
                    "dcm-dsc.audit.monitoritems.delete",
                    new List<string> { result.MonitorItemsId.ToString() });
                return result;
            }

            throw new McWebApiException(HttpStatusCode.NotFound, "");
        }

        /// <summary>
        /// This is a API for creating dcm data from monitor items and saving it.
        /// </summary>
        /// <param name="create">data to create</param>
        /// <returns>result of creation</returns>
        [Authorize(Roles = "Admin,Manager,API")]
        [Route("create")]
        [HttpPost]
        public DscDataCreateResult CreateDcmData([FromBody] DscDataCreate create)
        {
            var lang = NetUtils.GetUserLang(Request);
            // Passing save = true makes CreateDcmXml store the generated file and record it.
            return CreateDcmXml(create, true, lang);
        }

        /// <summary>
        /// This is a API for verifying dcm data created from monitor items without saving it.
        /// </summary>
        /// <param name="create">data to verify</param>
        /// <returns>result of verification</returns>
        [Authorize(Roles = "Admin,Manager,API")]
        [Route("verify")]
        [HttpPost]
        public DscDataCreateResult VerifyDcmData([FromBody] DscDataCreate create)
        {
            var lang = NetUtils.GetUserLang(Request);
            // The same path runs with save = false, so nothing is written and a content listing is
            // returned instead.
            return CreateDcmXml(create, false, lang);
        }

        /// <summary>
        /// Result starts at 1 with empty lists, so every early return reports failure and carries
        /// only the lists filled so far; only the save branch sets it to 0.
        /// </summary>
        private DscDataCreateResult CreateDcmXml(DscDataCreate create, bool save, string lang)
        {
            var result = new DscDataCreateResult
            {
                Result = 1,
                Groups = Array.Empty<string>(),
                Nodes = Array.Empty<string>(),
                Contents = new Dictionary<string, string>()
            };

            using (var p = new PrinterDcmProvider())
            {
                var items = p.GetDscMonitorItems(create.MonitorItemsId);
                if (items == null)
                {
                    throw new McWebApiException(HttpStatusCode.NotFound, "create-dcm.component.create.error.monitoritem-not-found");
                }

                DcmFileCreator creator;
                try
                {
                    // An InvalidDataException from opening the file becomes 400 with its message;
                    // a failed path lookup has already become 404 inside
                    // LogicalPathToPhysicalPath.
                    creator = new DcmFileCreator(LogicalPathToPhysicalPath(create.DcmDataLogicalPath), create.DcmDataPassword);
                }
                catch (InvalidDataException e)
                {
                    throw new McWebApiException(HttpStatusCode.BadRequest, e.Message);
                }

                if (!creator.CheckPassword())
                {
                    throw new McWebApiException(HttpStatusCode.BadRequest, "data.storageaction.exception.invalid.password");
                }

                // Groups named by the set but absent from the file are returned as a normal
                // response with Result still 1, so the caller learns which groups are missing
                // without an error status.
                var missingGroups = creator.ContainsGroups(items.Groups);
                if (missingGroups.Any())
                {
                    result.Groups = missingGroups;
                    return result;
                }

                // The monitored nodes are removed from the file, and the localized names of the
                // removed nodes are reported back in both create and verify.
                result.Nodes = DcmNodeTree.NodesToNames(creator.RemoveSpecifiedNodes(DcmNodeTree.GetMonitorNodes(items.Nodes)), lang);
                creator.SetTargetGroup(items.Groups);
                var analyzer = creator.GetAnalyser();
                // Analysis runs after node removal and group targeting, so it sees the modified
                // content; its command IDs, spec id and platform feed AddDscData below.
                if (!analyzer.AnalyseDCMFile())
                {
                    throw new McWebApiException(HttpStatusCode.BadRequest, "create-dcm.component.create.error.invalid-data");
                }

                if (save)
                {
                    // The file is written to a random name in a temp directory, copied into
                    // storage under a new GUID ".dcm" name, and the directory is then deleted
                    // recursively.
                    var tempDir = DcmFileCreator.GetTempDirectory();
                    var tempFile = Path.Combine(tempDir, Path.GetRandomFileName());
                    Directory.CreateDirectory(tempDir);
                    // The data record is created first so its logical path can be used for
                    // storage, and it is saved again with AddOrUpdateDscData after the file is
                    // stored.
                    var data = p.AddDscData(create.Name, create.DcmDataPassword, analyzer.FileCommandIDs, analyzer.GetDeviceSpecId(), analyzer.Platform, false);
                    creator.Save(tempFile);
                    new StorageManager().Save(data.LogicalPath, Guid.NewGuid().ToString() + ".dcm", tempFile);
                    p.AddOrUpdateDscData(data);
                    Directory.Delete(tempDir, true);
                    result.Result = 0;
                    Helper.AddAudit(
                        Helper.GetClientAddress(Request),
                        User,
                        "DeviceConfiguration",
                        "DeleteMonitorItems",
                        "dcm",
                        "dcm-dsc.audit.create",
                        new List<string> { data.DcmId.ToString() });
                    return result;
                }

                // Only verify reaches this point, and the listing is keyed by the spec id that the
                // analysis found.
                result.Contents = GetContents(analyzer.GetDeviceSpecId(), creator.GetAllElements(), lang);
                return result;
            }
        }

        /// <summary>
        /// Any exception during the lookup, not only a missing entry, is turned into 404.
        /// </summary>
        private static string LogicalPathToPhysicalPath(string logicalPath)
        {
            try
            {
                StorageFile file = new StorageManager().Get(logicalPath, true);
                return Path.Combine(StorageManager.StorageRootDir, file.PhysicalPath);
            }
            catch (Exception)
            {
                throw new McWebApiException(HttpStatusCode.NotFound, "dcm file.");
            }
        }

        private static IDictionary<string, string> GetContents(string deviceId, ICollection<DcmXmlElement> elems, string lang)
        {
            // When no valid resource database exists for the device's spec id, a fixed fallback
            // spec id is used.
            var ssdb = new SsdbProvider(deviceId);
            if (!ssdb.IsValid)
            {
                ssdb = new SsdbProvider("b1c3fd9b-f373-4ffd-853c-9c115291e006-0100");
            }

            IDictionary<string, ValueWithKeyPath> values = ssdb.GetValues(lang);
            var ssdbWrapper = new SsdbProvider.SsdbDbAccessorWrapper(ssdb);
            // The SortedDictionary returns entries ordered by display key, whatever order the
            // elements came in.
            return elems.Aggregate(new SortedDictionary<string, string>(), (dict, elem) =>
            {
                // Ignored paths, elements whose value can't be turned into text, and paths with no
                // non-empty display name are all left out.
                if (DscMonitorTaskConfiger.IgnoreXmlPathes.Contains(elem.Path))
                {
                    return dict;
                }

                var value = DscDataController.ElemValueToString(elem, ssdbWrapper, lang);
                if (value == null)
                {
                    return dict;
                }

                ValueWithKeyPath ssv;
                if (values.TryGetValue(elem.Path, out ssv) && ssv.PathNames.Any(n => !string.IsNullOrEmpty(n)))
                {
                    // Path names are joined with " : ". A literal backslash-n after a hyphen is
                    // removed and any other becomes a space, so "Con-\ntrast" reads "Contrast" and
                    // "Paper\nSize" reads "Paper Size".
                    var key = string.Join(" : ", ssv.PathNames).Replace("-\\n", string.Empty).Replace("\\n", " ");
                    // Repeated display keys get zero-width spaces appended until they are unique:
                    // the second "Size" gets one U+200B and the third gets two, so every entry is
                    // kept.
                    while (dict.ContainsKey(key))
                    {
                        key += "\u200B";
                    }
                    dict.Add(key, value);
                }
                return dict;
            });
        }
    }
}
