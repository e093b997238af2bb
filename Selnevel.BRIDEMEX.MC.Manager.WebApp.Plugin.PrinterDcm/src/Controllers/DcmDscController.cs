/*
 * Serves the SSDB settings route. GET builds a DTO from several static SsdbProvider queries, and
 * DELETE resets the provider and then writes an audit entry tagged with the caller's address.
 */
using Selnevel.BRIDEMEX.MC.Manager.WebApp.Libraries;
using Selnevel.BRIDEMEX.MC.Plugin.PrinterDcm.DTO.MA;
using Selnevel.BRIDEMEX.MC.Plugin.PrinterDcm.Manager.SsDb;
using System.Collections.Generic;
using System.Web.Http;

namespace Selnevel.BRIDEMEX.MC.Manager.WebApp.Plugin.PrinterDcm.Controllers
{
    [RoutePrefix("api/v1/plugin/dcm/dsc")]
    [McWebApiHandleError]
    public class DcmDscController : ApiController
    {
        [Route("settings")]
        [HttpGet]
        [Authorize(Roles = "Admin,Manager,API")]
        public DcmDscSettingsDto GetSettings()
        {
            return new DcmDscSettingsDto()
            {
                ModelDataVersion = SsdbProvider.GetModelDataVersion(),
                SupportRegion = SsdbProvider.GetSupportRegion(),
                ProductNames = SsdbProvider.GetSupportProductNames(),
                MissingSsdbs = SsdbProvider.GetMissingSsdbs(),
                ResourceDb = SsdbProvider.ResourceDbExists(),
            };
        }

        [Route("settings")]
        [HttpDelete]
        [Authorize(Roles = "Admin,API")]
        public void DeleteSettings()
        {
            // The reset runs before the audit call, so if Reset throws, no audit entry is written.
            SsdbProvider.Reset();

            // Audit - delete ssdb files
            var ip = Helper.GetClientAddress(Request);
            Helper.AddAudit(ip, this.User, "DeviceConfiguration", "DeleteSsdbFiles",
                "dcm", "dcm-ssdb.audit.reset", new List<string>() {});
        }
    }
}
