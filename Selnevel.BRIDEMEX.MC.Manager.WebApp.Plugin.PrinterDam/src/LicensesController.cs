using System;
using System.Collections.Generic;
using System.Net;
using System.Web.Http;
using Selnevel.BRIDEMEX.MC.Manager.WebApp.Libraries;
using Selnevel.BRIDEMEX.MC.Plugin.PrinterDamPlugin.Manager;
using LicenseModel = Selnevel.BRIDEMEX.MC.Plugin.PrinterDamPlugin.Manager.Model.License;

namespace Selnevel.BRIDEMEX.MC.Manager.WebApp.Plugin.PrinterDam.Controllers
{
    /// <summary>
    /// The licence table's activation switch (LicenseTableSettings' activeToggle column).
    /// </summary>
    [McWebApiHandleError]
    [RoutePrefix("api/v1/plugin/dam")]
    public class LicensesController : ApiController
    {
        /// <summary>
        /// Sets the licence active or inactive; an active licence that another active licence
        /// conflicts with is refused.
        /// </summary>
        [HttpPost]
        [Route("licenses/{fileId:guid}/active")]
        [Authorize(Roles = "Admin, Manager, API")]
        public LicenseModel SetLicenseActive(Guid fileId, [FromBody] bool active)
        {
            using (var provider = new PrinterDamProvider())
            {
                var license = provider.GetLicense(fileId) ?? throw new McWebApiException(HttpStatusCode.NotFound, "specified license does not exist.");
                license.Active = active;
                license = provider.AddOrUpdateLicense(license) ?? throw new McWebApiException(HttpStatusCode.Conflict, "an active license conflicts with it.");
                Helper.AddAudit(Helper.GetClientAddress(Request), User, "PrinterApplication", active ? "ActivateLicense" : "DeactivateLicense", "dam",
                    active ? "dam.audit.license.activate" : "dam.audit.license.deactivate", new List<string>() { fileId.ToString() });
                return license;
            }
        }
    }
}
