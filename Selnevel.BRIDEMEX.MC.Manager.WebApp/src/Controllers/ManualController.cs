/*
 * Serves the online manual anonymously at help/manual from the html\manual folder through a shared
 * FilesController. It passes the caller's first Accept-Language value and a debug flag captured
 * once at type initialization.
 */
using System;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Web;
using System.Web.Http;
using Selnevel.BRIDEMEX.MC.Commons;
using Selnevel.BRIDEMEX.MC.Manager.WebApp.Libraries;
using Selnevel.BRIDEMEX.MC.SelfHostHTTPServer.APIs;

namespace Selnevel.BRIDEMEX.MC.Manager.WebApp.Controllers
{
    [McWebApiHandleError]
    [RoutePrefix("help")]
    public class ManualController : ApiController
    {
        private static bool s_isDebuggingEnabled = _IsDebuggingEnabled();

        private static readonly FilesController m_controller =
            new FilesController(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, @"html\manual"));

        [HttpGet]
        [AllowAnonymous]
        [Route("manual")]
        public HttpResponseMessage Index()
        {
            // The empty path targets the root of html\manual.
            return m_controller.Get("", Request.Headers.AcceptLanguage?.FirstOrDefault()?.Value,
                IsDebuggingEnabled);
        }

        private static bool _IsDebuggingEnabled()
        {
            try
            {
                // With no current HTTP context the dereference throws, and the catch reports
                // false.
                return HttpContext.Current.IsDebuggingEnabled;
            }
            catch (Exception)
            {
                return false;
            }
        }

        private static bool IsDebuggingEnabled => s_isDebuggingEnabled;
    }
}
