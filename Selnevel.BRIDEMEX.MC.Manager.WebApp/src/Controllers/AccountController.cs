/*
 * Serves the account pages (sign-in, first sign-in, forgot-password and reset-password) as files
 * from the html\account folder under the application base directory, using one shared
 * FilesController. The page actions first check whether the caller is already authenticated. If
 * so, they answer with a 302 redirect to the site root instead of the page, and SignIn also writes
 * a login audit entry. Unauthenticated callers get the index document for their first
 * Accept-Language entry and the debug flag, and SignIn also sets a fresh XSRF cookie. Every
 * response passes through AddXFrameOptions, so all of them carry X-Frame-Options SAMEORIGIN.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Security.Principal;
using System.Text;
using System.Web;
using System.Web.Http;
using Selnevel.BRIDEMEX.MC.Account;
using Selnevel.BRIDEMEX.MC.Manager.WebApp.Libraries;
using Selnevel.BRIDEMEX.MC.SelfHostHTTPServer.APIs;
using Newtonsoft.Json;
using NLog;

namespace Selnevel.BRIDEMEX.MC.Manager.WebApp.Controllers
{
    [McWebApiHandleError]
    [RoutePrefix("account")]
    public class AccountController : ApiController
    {
        private static Logger s_logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Static, so one instance serves every request, and its root path is fixed when the class
        /// is first used.
        /// </summary>
        private static readonly FilesController m_controller
            = new FilesController(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "html\\account"));

        /// <summary>
        /// Evaluated once at type initialisation and never again, so the flag reflects
        /// HttpContext.Current at that moment. It is false if there was no current context then or
        /// if reading it threw.
        /// </summary>
        private static readonly bool s_isDebuggingEnabled = _IsDebuggingEnabled();

        [AllowAnonymous]
        [HttpGet]
        [Route("signin")]
        public HttpResponseMessage SignIn()
        {
            // Each link is checked because an anonymous request may have no principal or no
            // identity.
            if (User != null && User.Identity != null &&  User.Identity.IsAuthenticated)
            {
                s_logger.Info("IsAuthenticated is true, then redirect to root.");
                // The audit is written only if an account matches the identity name; see AddAudit.
                AddAudit(Helper.GetClientAddress(Request), User, "Account", "Login", "base", "audit.user.login");
                return RedirectToRoot();
            }
            s_logger.Info("IsAuthenticated is false. Display sign-in panel.");

            // Takes the first language entry in header order, ignoring quality weights; it is null
            // when the header is absent or empty.
            var lang = Request.Headers.AcceptLanguage?.FirstOrDefault()?.Value;
            var response = AuthIndex(lang, IsDebuggingEnabled);

            // A new 32-hex-digit token (Guid format N) is made each time the panel is shown. Path
            // / covers the whole site, Secure limits the cookie to HTTPS, and because HttpOnly is
            // not set, page script can read it. It lives six days.
            var cookie = new CookieHeaderValue("RENRILIO-XSRF-TOKEN", Guid.NewGuid().ToString("N"))
            {
                Path = "/",
                Secure = true,
                Expires = DateTimeOffset.Now.AddDays(6)
            };
            response.Headers.AddCookies(new CookieHeaderValue[] { cookie });

            return response;
        }

        private static bool _IsDebuggingEnabled()
        {
            try
            {
                return HttpContext.Current?.IsDebuggingEnabled ?? false;
            }
            catch { return false; }
        }
        private static bool IsDebuggingEnabled => s_isDebuggingEnabled;

        [AllowAnonymous]
        [HttpGet]
        [Route("signincomponent")]
        public HttpResponseMessage SignInComponent()
        {
            // With no accounts at all, the first-user page is served instead of the normal sign-in
            // form.
            var r = m_controller.Get(SomeUserExists() ? "SignIn.html" : "SignInFirst.html");
            AddXFrameOptions(r);
            return r;
        }

        [AllowAnonymous]
        [HttpGet]
        [Route("forgotpassword")]
        public HttpResponseMessage ForgotPassword()
        {
            if (User != null && User.Identity != null && User.Identity.IsAuthenticated)
            {
                s_logger.Info("IsAuthenticated is true, then redirect to root.");
                return RedirectToRoot();
            }
            s_logger.Info("IsAuthenticated is false. Display forgotpassword panel.");

            var lang = Request.Headers.AcceptLanguage?.FirstOrDefault()?.Value;
            return AuthIndex(lang, IsDebuggingEnabled);
        }

        [AllowAnonymous]
        [HttpGet]
        [Route("resetpassword/{id}")]
        public HttpResponseMessage ResetPassword()
        {
            if (User != null && User.Identity != null && User.Identity.IsAuthenticated)
            {
                s_logger.Info("IsAuthenticated is true, then redirect to root.");
                return RedirectToRoot();
            }
            s_logger.Info("IsAuthenticated is false. Display resetpassword panel.");

            var lang = Request.Headers.AcceptLanguage?.FirstOrDefault()?.Value;
            return AuthIndex(lang, IsDebuggingEnabled);
        }

        private HttpResponseMessage AuthIndex(string lang, bool debug)
        {
            s_logger.Trace("enter");
            // An empty file name is passed to FilesController.Get together with the language and
            // the debug flag.
            var r = m_controller.Get("", lang, debug);
            AddXFrameOptions(r);
            return r;
        }

        private HttpResponseMessage RedirectToRoot()
        {
            // The 302 carries Location / plus a JSON ErrorContent body with the same status.
            var json = JsonConvert.SerializeObject(new ErrorContent(HttpStatusCode.Found, "redirect to root."));
            var responseMessage = new HttpResponseMessage(HttpStatusCode.Found)
            {
                Content = new StringContent(json, Encoding.UTF8, "application/json"),
                Headers = { { "Location", "/" } }
            };
            AddXFrameOptions(responseMessage);
            return responseMessage;
        }

        private static bool SomeUserExists()
        {
            using (var accountProvider = new AccountProvider())
            {
                // GetUsers is called with null, and the result is only checked for at least one
                // element.
                return accountProvider.GetUsers(null).Any();
            }
        }

        private static void AddAudit(string client, IPrincipal loginUser,
            string category, string action, string descRes, string descKey)
        {
            using (var accountProvider = new AccountProvider())
            using (var nodeProvider = new Selnevel.BRIDEMEX.MC.Node.NodeProvider())
            {
                // A name with no matching account skips the audit silently. Otherwise the entry
                // lists the user's own id as its only target.
                var user = accountProvider.GetUser(loginUser.Identity.Name);
                if (user != null)
                {
                    nodeProvider.AddAudit(client, user.UserId, user.Username, category, action,
                        descRes, descKey, new List<string> { user.UserId.ToString() }, "");
                }
            }
        }

        private static void AddXFrameOptions(HttpResponseMessage response)
        {
            // Removing the header first keeps a single value even when FilesController has already
            // set one.
            response.Headers.Remove("X-Frame-Options");
            response.Headers.Add("X-Frame-Options", "SAMEORIGIN");
        }
    }

    /// <summary>
    /// Request body for creating the first user, read from the lowercase JSON keys password and
    /// email.
    /// </summary>
    public class FirstUserDto
    {
        [JsonProperty(PropertyName = "password")]
        public string Password { get; set; }

        [JsonProperty(PropertyName = "email")]
        public string EMail { get; set; }
    }
}
