/*
 * Serves one read-only endpoint that returns the actual and desired security policy log for an id,
 * using a PrinterDcmProvider that is opened and disposed per request.
 */
using System;
using System.Web.Http;
using Selnevel.BRIDEMEX.MC.Manager.WebApp.Libraries;
using Selnevel.BRIDEMEX.MC.Plugin.PrinterDcm.Manager;
using Selnevel.BRIDEMEX.MC.Plugin.PrinterDcm.Manager.Model;

namespace Selnevel.BRIDEMEX.MC.Manager.WebApp.Plugin.PrinterDcm.Controllers
{
    [McWebApiHandleError]   // use custom error attribute handler for api controllers
    [RoutePrefix("api/v1/plugin/dcm/securitypolicylog")]
    public class SecurityPolicyLogController : ApiController
    {
        [Authorize(Roles = "Admin,Manager,User,API")]
        [Route("{id}")]
        [HttpGet]
        public SecurityPolicyLogActualAndDesired GetLogActualAndDesiredLog(Guid id)
        {
            using (var printerDcmProvider = new PrinterDcmProvider())
            {
                // The provider's result is returned as it is. Unlike the master lookups, a null is
                // not turned into a 404 here.
                return printerDcmProvider.GetLogActualAndDesiredLog(id);
            }
        }
    }
}
