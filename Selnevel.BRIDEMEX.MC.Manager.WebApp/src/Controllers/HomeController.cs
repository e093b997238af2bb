/*
 * Serves the signed-in console's start page from the html\root folder by handing the request to a
 * shared FilesController. It passes along the caller's first Accept-Language value and a debug
 * flag captured once when the class is first initialized.
 */
using System;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Web;
using System.Web.Http;
using Selnevel.BRIDEMEX.MC.Account;
using Selnevel.BRIDEMEX.MC.Commons;
using Selnevel.BRIDEMEX.MC.Commons.ConfigProvider;
using Selnevel.BRIDEMEX.MC.CoreBase.Log;
using Selnevel.BRIDEMEX.MC.Manager.WebApp.Libraries;
using Selnevel.BRIDEMEX.MC.Manager.WebApp.Models.Configs;
using Selnevel.BRIDEMEX.MC.Manager.WebApp.Models.Encrypt;
using Selnevel.BRIDEMEX.MC.Manager.WebApp.Models.Request;
using Selnevel.BRIDEMEX.MC.Manager.WebApp.Models.Response;
using Selnevel.BRIDEMEX.MC.SelfHostHTTPServer.APIs;
using Newtonsoft.Json;

namespace Selnevel.BRIDEMEX.MC.Manager.WebApp.Controllers
{
    [McWebApiHandleErrorAttribute]
    public class HomeController : ApiController
    {
        /// <summary>
        /// Read once at type initialization, so the flag reflects the HttpContext present at that
        /// moment and does not change afterwards.
        /// </summary>
        private static bool s_isDebuggingEnabled = _IsDebuggingEnabled();

        private static readonly FilesController m_controller =
            new FilesController(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, @"html\root"));

        [HttpGet]
        [System.Web.Http.Authorize(Roles = "Admin, Manager, User")]
        public HttpResponseMessage Index()
        {
            // The empty path addresses the root of html\root; a missing Accept-Language header
            // yields null here rather than an exception.
            return m_controller.Get("", Request.Headers.AcceptLanguage?.FirstOrDefault()?.Value,
                IsDebuggingEnabled);
        }

        private static bool _IsDebuggingEnabled()
        {
            try
            {
                // Without a current HTTP context the null-conditional falls through to false.
                return HttpContext.Current?.IsDebuggingEnabled ?? false;
            }
            catch
            {
                return false;
            }
        }
        private static bool IsDebuggingEnabled => s_isDebuggingEnabled;

    }
}
