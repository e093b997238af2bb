/*
 * Saves the posted mail settings into the local config store, then sends a localized test message
 * to the email address in the given user's profile. It returns whether sending reported success.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Web.Http;
using Selnevel.BRIDEMEX.MC.Account;
using Selnevel.BRIDEMEX.MC.Commons;
using Selnevel.BRIDEMEX.MC.Commons.ConfigProvider;
using Selnevel.BRIDEMEX.MC.Commons.G10NUtils;
using Selnevel.BRIDEMEX.MC.CoreBase.Log;
using Selnevel.BRIDEMEX.MC.LocalConfig;
using Selnevel.BRIDEMEX.MC.Manager.Mail;
using Selnevel.BRIDEMEX.MC.Manager.WebApp.Libraries;
using Selnevel.BRIDEMEX.MC.Manager.WebApp.Models.Encrypt;
using Newtonsoft.Json;


namespace Selnevel.BRIDEMEX.MC.Manager.WebApp.Controllers
{
    [McWebApiHandleErrorAttribute]
    [RoutePrefix("api/v1/setting/communication")]
    public class MailSettingsController : ApiController
    {
        private static readonly String ProductName = new JsonConfigProvider().GetConfig("productName") ?? "Enterprise Management Console";

        [Authorize(Roles = "Admin, Manager, API")]
        [Route("testmail/{id}")]
        [HttpPost]
        public bool SendTestMail(Guid id, [FromBody] MailSettings mailSettings)
        {
            using LocalConfigProvider lp = new();
            using AccountProvider ap = new();

            // TryGetValue leaves email null when the profile has no email entry.
            ap.GetUser(id).SProfiles.TryGetValue("email", out var email);
            var receivers = new List<string> { email };

            // Save Settings
            var oldContent = lp.GetConfig("base", "$mail$$");

            // The stored value is read first so MergeContent can combine it with the new
            // serialized settings when they need encryption. The result is saved before sending,
            // so it persists even if the test mail fails.
            var content = JsonConvert.SerializeObject(mailSettings);
            JsonEncrypt je = new(content);
            if (je.CanParse() && je.NeedEncrypt())
            {
                content = je.MergeContent(oldContent);
            }

            lp.SetConfig("base", "$mail$$", content);
            using MailSender ms = new();

            // Send Mail
            var lang = Request.Headers.AcceptLanguage.FirstOrDefault()?.Value;
            // Both localized strings are format patterns whose {0} receives the product name.
            var subject = string.Format(L10N.X("base", "setting.send-test-mail.subject", lang), ProductName);
            var body = string.Format(L10N.X("base", "setting.send-test-mail.body", lang), ProductName);

            return ms.Send(receivers, null, subject, body);
        }
    }
}
