/*
 * Answers GET requests for any path under the "script" route by passing the path and the first
 * Accept-Language value to a FilesController rooted at a "script" folder in the application's base
 * directory. When that lookup throws an AgentWebApiException with status NotFound and DefaultFile
 * is set, DefaultFile is served in its place; every other exception goes up to the caller.
 */
using Selnevel.BRIDEMEX.MC.SelfHostHTTPServer.APIs;
using System;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Web.Http;

namespace Selnevel.BRIDEMEX.MC.Manager.SelfhostService.Controllers
{
    [RoutePrefix(RoutePrefix)]
    public class ScriptController : ApiController
    {
        public const string RoutePrefix = @"script";
        /// <summary>
        /// Static, so one value is shared by every instance of this controller; null turns off the
        /// not-found fallback.
        /// </summary>
        public static string DefaultFile { get; set; } 

        [HttpGet, Route("{*path}")]
        public HttpResponseMessage Get(string path)
        {
            string acceptLanguage = null;
            if (Request.Headers.AcceptLanguage != null)
            {
                acceptLanguage = Request.Headers.AcceptLanguage.FirstOrDefault()?.Value;
            }

            try
            {
                return m_controller.Get(path, acceptLanguage);
            }
            catch (SelfHostHTTPServer.AgentWebApiException e)
            {
                if (DefaultFile != null && e.Status == System.Net.HttpStatusCode.NotFound)
                {
                    // This retry sits inside the catch, so if DefaultFile is also missing, its
                    // exception goes to the caller uncaught.
                    return m_controller.Get(DefaultFile, acceptLanguage);
                }
                throw;

            }
        }

        private readonly FilesController m_controller = new FilesController(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "script"));
    }
}
