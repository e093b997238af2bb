/*
 * Exposes HTTP endpoints to read the version-specific security policy mappings and to list, read,
 * update, add, delete and duplicate security policy masters. Each action opens its own
 * PrinterDcmProvider in a using block, so no provider state is shared between requests. Update,
 * add and delete write an audit entry (client address, user and master id) only when the provider
 * returns a non-null master. Otherwise they raise McWebApiException with 404, or 400 for add.
 * Duplicate reads the source master and all existing names, saves a copy under the first free
 * numbered name, and always audits the copy.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Web.Http;
using Selnevel.BRIDEMEX.MC.Manager.WebApp.Libraries;
using Selnevel.BRIDEMEX.MC.Plugin.PrinterDcm.Commons.DcmXmlData;
using Selnevel.BRIDEMEX.MC.Plugin.PrinterDcm.DTO.MA.SecurityPolicy;
using Selnevel.BRIDEMEX.MC.Plugin.PrinterDcm.Manager;
using Selnevel.BRIDEMEX.MC.Plugin.PrinterDcm.Manager.Model;
using Selnevel.BRIDEMEX.MC.Commons.G10NUtils;

namespace Selnevel.BRIDEMEX.MC.Manager.WebApp.Plugin.PrinterDcm.Controllers
{
    [McWebApiHandleError]   // use custom error attribute handler for api controllers
    [RoutePrefix("api/v1/plugin/dcm/securitypolicies")]
    public class SecurityPoliciesController : ApiController
    {
        [Authorize(Roles = "Admin,Manager,User,API")]
        [Route("mappings/{version}")]
        [HttpGet]
        public SecurityPolicyMappings GetMappings(string version)
        {
            try
            {
                // An ArgumentException from the factory becomes a 404 that carries the exception's
                // message.
                return SecurityPolicySettingsFactory.GetSecurityPolicyMappings(version);
            }
            catch (ArgumentException e)
            {
                throw new McWebApiException(HttpStatusCode.NotFound, e.Message);
            }
        }

        [Authorize(Roles = "Admin,Manager,User,API")]
        [Route("masters")]
        [HttpGet]
        public ICollection<SecurityPolicyMaster> GetMasters()
        {
            using (PrinterDcmProvider printerDcmProvider = new PrinterDcmProvider())
            {
                // ToList enumerates the masters while the provider is still open, before Dispose
                // runs at the end of the using block.
                return printerDcmProvider.GetSecurityPolicyMasters().ToList();
            }
        }

        [Authorize(Roles = "Admin,Manager,User,API")]
        [Route("masters/{id}")]
        [HttpGet]
        public SecurityPolicyMaster GetMaster(Guid id)
        {
            using (PrinterDcmProvider printerDcmProvider = new PrinterDcmProvider())
            {
                // A missing master is reported as 404 with an empty message instead of a null
                // body.
                return printerDcmProvider.GetSecurityPolicyMaster(id) ?? throw new McWebApiException(HttpStatusCode.NotFound, "");
            }
        }

        [Authorize(Roles = "Admin,Manager,API")]
        [Route("masters/{id}")]
        [HttpPost]
        public SecurityPolicyMaster UpdateMaster(Guid id, [FromBody] SecurityPolicyMaster master)
        {
            // The id in the route must equal MasterId in the body. A mismatch is rejected with 400
            // before the provider is opened.
            if (id != master.MasterId)
            {
                throw new McWebApiException(HttpStatusCode.BadRequest, "master IDs in url and in request body mismatch.");
            }

            SecurityPolicyMaster result;
            using (var pdp = new PrinterDcmProvider())
            {
                // AddMaster also stores masters through SetSecurityPolicyMaster, so this lookup
                // keeps an update with an unknown id from being stored as a new master.
                if (pdp.GetSecurityPolicyMaster(id) == null)
                {
                    throw new McWebApiException(HttpStatusCode.NotFound, "");
                }

                result = pdp.SetSecurityPolicyMaster(master);
            }

            if (result != null)
            {
                Helper.AddAudit(Helper.GetClientAddress(Request), User, "SecurityPolicy", "UpdateSecurityPolicy", "dcm",
                             "dcm-sp.audit.update", new List<string> { result.MasterId.ToString() });
                return result;
            }
            else
            {
                throw new McWebApiException(HttpStatusCode.NotFound, "");
            }                                                                                                        
        }

        [Authorize(Roles = "Admin,Manager,API")]
        [Route("masters")]
        [HttpPost]
        public SecurityPolicyMaster AddMaster([FromBody] SecurityPolicyMaster master)
        {
            SecurityPolicyMaster result;
            using (var pdp = new PrinterDcmProvider())
            {
                // Any MasterId sent by the client is replaced with a fresh Guid, so an add cannot
                // overwrite an existing master.
                master.MasterId = Guid.NewGuid();
                result = pdp.SetSecurityPolicyMaster(master);
            }

            if (result != null)
            {
                Helper.AddAudit(Helper.GetClientAddress(Request), User, "SecurityPolicy", "AddSecurityPolicy", "dcm",
                             "dcm-sp.audit.create", new List<string> { result.MasterId.ToString() });
                return result;
            }
            else
            {
                // A null result here means nothing was stored, so it is reported as 400 rather
                // than 404.
                throw new McWebApiException(HttpStatusCode.BadRequest, "");
            }
        }

        [Authorize(Roles = "Admin,Manager,API")]
        [Route("masters/{id}")]
        [HttpDelete]
        public SecurityPolicyMaster DeleteMaster(Guid id)
        {
            SecurityPolicyMaster result;
            using (var pdp = new PrinterDcmProvider())
            {
                // The provider returns the removed master. Null means no master had this id, which
                // becomes a 404 below.
                result = pdp.DeleteSecurityPolicyMaster(id);
            }

            if (result != null)
            {
                Helper.AddAudit(Helper.GetClientAddress(Request), User, "SecurityPolicy", "DeleteSecurityPolicy", "dcm",
                             "dcm-sp.audit.delete", new List<string> { result.MasterId.ToString() });
                return result;
            }
            else
            {
                throw new McWebApiException(HttpStatusCode.NotFound, "");
            }
        }

        [Authorize(Roles = "Admin,Manager,API")]
        [Route("masters/{id}/duplicate")]
        [HttpPost]
        public Guid DuplicateMaster(Guid id)
        {                                    
            // Null if no Accept-Language header is sent, because FirstOrDefault() finds no
            // entry.
            var lang = Request.Headers.AcceptLanguage.FirstOrDefault()?.Value;
            SecurityPolicyMaster sp;
            using (var pdp = new PrinterDcmProvider())
            {
                var originSp = pdp.GetSecurityPolicyMaster(id);
                if (originSp == null)
                {
                    throw new McWebApiException(HttpStatusCode.NotFound, "");
                }

                sp = originSp.Duplicate();

                // string.Format below puts the counter into the placeholder in the localized
                // postfix texts to build each candidate name.
                var format = sp.Name + " " + L10N.X("base", "common.copy.postfix", lang) + " " + L10N.X("base", "common.copy.postfix.number", lang);
                // Holds the names of every existing master, including the source, which candidate
                // names must avoid.
                var used = pdp.GetSecurityPolicyMasters().Select(m => m.Name);
                var counter = 1;
                // The loop tries counter values 1, 2, 3 and so on, and keeps the first name not
                // already in use. For example, if the names built with 1 and 2 exist, the copy
                // gets the name built with 3.
                while (true)
                {
                    var name = string.Format(format, counter);
                    if (!used.Contains(name))
                    {
                        sp.Name = name;
                        break;
                    }
                    counter++;
                }

                pdp.SetSecurityPolicyMaster(sp);

                // The audit records the new master id first and the source id second.
                Helper.AddAudit(Helper.GetClientAddress(Request), User, "SecurityPolicy", "AddSecurityPolicy", "dcm",
                              "dcm-sp.audit.duplicate", new List<string> { sp.MasterId.ToString(), id.ToString() });
            }                                     

            return sp.MasterId;
        }
    }
}
