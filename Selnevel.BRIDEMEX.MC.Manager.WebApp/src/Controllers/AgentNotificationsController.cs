/*
 * Deletes one agent notification by its id for callers in the CCA role. The id is validated as a
 * GUID before the task-control layer is touched, and the deletion then goes through a
 * TaskControlProvider that lives only for this call. On success the response is 200 with no body.
 */
using System;
using System.Net;
using System.Net.Http;
using System.Web.Http;
using Selnevel.BRIDEMEX.MC.Manager.WebApp.Libraries;
using Selnevel.BRIDEMEX.MC.SelfHostHTTPServer;
using Selnevel.BRIDEMEX.MC.TaskControl;
using NLog;

namespace Selnevel.BRIDEMEX.MC.Manager.WebApp.Controllers
{
    /// <summary>
    /// Api controller for agent notification related operations
    /// </summary>
    [McWebApiHandleError]
    [RoutePrefix("api/v1/agentnotifications")]
    public class AgentNotificationsController : ApiController
    {
        #region Public Methods
        /// <summary>
        /// Delete Agent notification
        /// </summary>
        /// <param name="id">The notification to delete</param>
        [HttpDelete]
        [Route("{id}")]
        [Authorize(Roles = "CCA")]
        public HttpResponseMessage DeleteNotification(string id)
        {
            Guid notificationGuid;

            // An empty id fails the first check, and a non-GUID such as "abc" fails TryParse; both
            // give a 400 with an empty message.
            if (string.IsNullOrEmpty(id)
                || !Guid.TryParse(id, out notificationGuid))
            {
                throw new McWebApiException(HttpStatusCode.BadRequest, "");
            }

            // The using block disposes the provider even if the deletion throws, and any such
            // exception propagates to the caller.
            using (TaskControlProvider provider = new TaskControlProvider())
            {
                provider.DeleteAgentNotification(notificationGuid);
            }

            // This line is reached only when DeleteAgentNotification returns without throwing.
            return new HttpResponseMessage(HttpStatusCode.OK);
        }
        #endregion
    }
}
