/*
 * Serves the web UI's static files from the web folder beside the executable, without
 * authentication. The first Accept-Language value is passed to FilesController. A missing file can
 * fall back to DefaultFile, and a response for signin also sets a fresh XSRF token cookie.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Web.Http;
using Selnevel.BRIDEMEX.MC.SelfHostHTTPServer;
using Selnevel.BRIDEMEX.MC.SelfHostHTTPServer.APIs;

namespace Selnevel.BRIDEMEX.MC.MCAgent.RestAPIs
{
    [RoutePrefix (WebFilesController.RoutePrefix)]
    public class WebFilesController : ApiController
    {
        private readonly FilesController m_controller = new FilesController (Path.Combine (AppDomain.CurrentDomain.BaseDirectory, "web"));
        /// <summary>
        /// Set from outside this class; null turns off the fallback to a default file.
        /// </summary>
        public static string DefaultFile { get; set; }
        public const string RoutePrefix = "web";

        [AllowAnonymous]
        [HttpGet]
        [Route ("{*path}")]
        public HttpResponseMessage Get (string path)
        {
            string language = null;
            // Only the first Accept-Language entry is used, as given, regardless of quality
            // weights.
            if (Request.Headers.AcceptLanguage != null) {
                var first = Request.Headers.AcceptLanguage.FirstOrDefault ();
                if (first != null) language = first.Value;
            }

            HttpResponseMessage result;
            try {
                result = m_controller.Get (path, language);
            } catch (AgentWebApiException ex) {
                // Only a 404 triggers the fallback and other statuses are rethrown; if DefaultFile
                // is also missing, that second exception propagates.
                if (DefaultFile != null && ex.Status == HttpStatusCode.NotFound) {
                    result = m_controller.Get (DefaultFile, language);
                } else {
                    throw;
                }
            }

            // Matches exactly signin. Each such response gets a new 32-hex-digit token valid for 2
            // days, marked Secure and scoped to the whole site.
            if (result != null && path == "signin") {
                var token = Guid.NewGuid ().ToString ("N");
                result.Headers.AddCookies (new [] {
                    new CookieHeaderValue ("EMCAGNT-XSRF-TOKEN", token) {
                        Path = "/",
                        Secure = true,
                        Expires = DateTimeOffset.Now.AddDays (2),
                    },
                });
            }

            return result;
        }
	}
}
