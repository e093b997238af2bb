/*
 * Receives batches of agent notifications from callers in the CCA role and keeps only those
 * addressed to this agent's configured id. Each kept notification is run through the router as an
 * action call, after which the server is asked to delete it. The HTTP call returns as soon as
 * processing has started, and the work continues in a background task that uses one pooled client.
 * An unreadable agent id turns every request into a logged no-op.
 */
using Selnevel.BRIDEMEX.MC.Agent.Router;
using Selnevel.BRIDEMEX.MC.Commons.Pooling;
using Selnevel.BRIDEMEX.MC.DTO.MA;
using Newtonsoft.Json;
using NLog;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using System.Web.Http;

namespace Selnevel.BRIDEMEX.MC.MCAgent.RestAPIs
{
    /// <summary>
    /// RestAPI for AgentNotifications. Please do not remove the Route prefix.
    /// </summary>
    [RoutePrefix("api/v1/agentnotifications")]
    public class AgentNotificationsController : ApiController
    {
        private static Logger s_logger = LogManager.GetCurrentClassLogger();

        private const string RestAPIVersion = @"v1/";
        private const string APIPath = RestAPIVersion + "agentnotifications/";

        /// <summary>
        /// Set only in the static constructor. Guid.Empty marks a missing or unparsable AgentId
        /// setting and makes Nofity return without doing anything.
        /// </summary>
        private static Guid s_agentId;
        private static readonly Pool<MaHttpClient> s_clientPool = new Pool<MaHttpClient>(ClientPoolSize, () => new MaHttpClient());
        private const int ClientPoolSize = 1;

        static AgentNotificationsController()
        {
            // Runs once, before the controller type is first used, so the id stays fixed for the
            // life of the process.
            if (!Guid.TryParse(Program.ConfigProvider.GetConfig("AgentId"), out s_agentId))
            {
                s_agentId = Guid.Empty;
            }
        }
        /// <summary>
        /// Notification agent to take action
        /// </summary>
        /// <param name="notifications">An array of agent notification</param>
        [Authorize(Roles = "CCA")]
        [HttpPost]
        [Route("")]
        public void Nofity([FromBody] ICollection<AgentNotificationDTO> notifications)
        {
            if (notifications is null || s_agentId.Equals(Guid.Empty))
            {
                // Example: a null body with a valid agent id logs "notification is null, agent id
                // is not empty."
                s_logger.Error(@"notification is {0}null, agent id is {1}empty.",
                    notifications is null ? "" : @"not ",
                    s_agentId.Equals(Guid.Empty) ? "" : @"not ");
                return;
            }

            s_logger.Info(@"receive {0} notifications.", notifications.Count);

            // The task is discarded rather than awaited, so the caller gets its response before
            // any action runs, and failures inside the loop reach only the log.
            _ = ProcessNotifications(notifications);
        }

        private static async Task ProcessNotifications(IEnumerable<AgentNotificationDTO> notifications)
        {
            var router = Routing.Instance;
            var client = s_clientPool.Acquire();

            // Notifications addressed to other agents are skipped silently and are not deleted
            // from the server.
            foreach (var n in notifications.Where(n => s_agentId.Equals(n.AgentId)))
            {
                s_logger.Debug(@"action call by notification: {0}", JsonConvert.SerializeObject(n));
                try
                {
                    // The delete is sent only after the action call returns without throwing. A
                    // failing action leaves its notification on the server, and the loop moves on
                    // to the next one.
                    router.SerializedActionCall(n.ObserverClass, n.Operation, n.Arguments);
                    s_logger.Info(@"remove notification: {0} {1} {2}", n.NotificationId.ToString(), n.ObserverClass, n.Operation);
                    await client.DeleteAsync(APIPath + n.NotificationId.ToString(), null);
                }
                catch (Exception e)
                {
                    s_logger.Error(e);
                }
            }

            s_clientPool.Release(client);
        }
    }
}
