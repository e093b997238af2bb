/*
 * Serves the agent installer MSI as a binary download to callers in the Admin or Manager role. The
 * file's existence is checked first, and a missing file is reported as 404. Any failure while
 * opening it becomes a 500 that carries only the exception type name.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Web.Http;
using NLog;
using Selnevel.BRIDEMEX.MC.Manager.WebApp.Libraries;
using Selnevel.BRIDEMEX.MC.SelfHostHTTPServer;

namespace Selnevel.BRIDEMEX.MC.Manager.WebApp.Controllers
{
    /// <summary>
    /// Provides the agent installer for download.
    /// </summary>
    [RoutePrefix("agent")]
    public class AgentController : ApiController
    {
        #region Public Methods

        [Route("agent_installer.msi")]
        [Authorize(Roles = @"Admin, Manager")]
        public HttpResponseMessage GetAgentInstaller()
        {
           // The path is built from the AppDomain base directory rather than the process working
           // directory, so the lookup does not depend on how the host was started.
           FileInfo fileInfo = new FileInfo(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "resource/agent/agent_installer.msi"));

            if (!fileInfo.Exists)
            {
                throw new AgentWebApiException(HttpStatusCode.NotFound, "invalid path.");
            }

            HttpResponseMessage response = new HttpResponseMessage(HttpStatusCode.OK);

            try
            {
                var fileStream = fileInfo.Open(FileMode.Open, FileAccess.Read);
                response.Content = new StreamContent(fileStream);
                response.Content.Headers.ContentType = new MediaTypeHeaderValue("application/octet-stream");
                // The length comes from the opened stream rather than the earlier FileInfo, so the
                // header matches what is actually sent.
                response.Content.Headers.ContentLength = fileStream.Length;

                return response;
            }
            catch (Exception ex)
            {
                // Only the exception's type name, such as "IOException", reaches the client; the
                // message and stack are not included.
                throw new AgentWebApiException(HttpStatusCode.InternalServerError, ex.GetType().Name);
            }
        }

        #endregion
    }
}
