/*
 * Gives routed task code access to the server's task endpoints: reading task and subtask
 * instances, fetching task configuration, and reporting subtask results. Reads go through a pool
 * of ten shared clients and return deserialized DTOs. Results are either handed to the shared
 * Postman or, in SendSubtaskResult, posted directly; for successful Status and Counter posts, the
 * elapsed time is passed to Program.PaceMaker. Subtask lists and posted results carry the AgentId
 * setting, which is read on every call.
 */
using System;
using Selnevel.BRIDEMEX.MC.Commons.ReflectionUtils;
using System.Linq;
using Newtonsoft.Json;
using System.Collections.Generic;
using Selnevel.BRIDEMEX.MC.Agent.Router;
using Selnevel.BRIDEMEX.MC.MCAgent.Poster;
using Selnevel.BRIDEMEX.MC.Agent.Task;
using Selnevel.BRIDEMEX.MC.DTO.MA;
using Selnevel.BRIDEMEX.MC.Commons.Pooling;
using System.Threading.Tasks;
using System.Net.Http;
using System.Net;
using System.Diagnostics;

namespace Selnevel.BRIDEMEX.MC.MCAgent.TaskAPI
{
    public class TaskAPIController : AgentController, ITaskApi
    {
        private const string RestAPIVersion = "v1/";
        private const string APIPath = RestAPIVersion + "tasks/";

        /// <summary>
        /// Pool of ten shared clients.
        /// </summary>
        private static readonly Pool<MaHttpClient> s_clientPool = new Pool<MaHttpClient>(ClientPoolSize, () => new MaHttpClient());
        private const int ClientPoolSize = 10;

        /// <summary>
        /// The client goes back to the pool whether the GET returns or throws.
        /// </summary>
        public T GetObjectOf<T>(string path) where T : class
        {
            var client = s_clientPool.Acquire();
            try
            {
                return client.GetObjectOf<T>(path);
            }
            finally
            {
                s_clientPool.Release(client);
            }
        }

        [Routable]
        public ICollection<SubtaskInstanceDTO> GetAllSubtaskInstances(Guid instanceId)
        {
            // The agent id is inserted as the raw configured string, giving a path of the form
            // v1/tasks/subtask/{instanceId}/{agentId}.
            var path = string.Format(PathGetSubtaskInstances, instanceId, GetAgentId());
            // ToList copies the answer into a new list; a null answer from GetObjectOf makes this
            // call throw ArgumentNullException.
            return this.GetObjectOf<ICollection<SubtaskInstanceDTO>>(path).ToList();
        }

        [Routable]
        public ICollection<SubtaskInstanceDTO> GetSubtaskInstances(Guid instanceId)
        {
            var path = string.Format(PathGetSubtaskInstances, instanceId, GetAgentId());
            // Sends the same request as GetAllSubtaskInstances but keeps only subtasks that are
            // still NEW or WAITING.
            return this.GetObjectOf<ICollection<SubtaskInstanceDTO>>(path)
                .Where(t => IsSubtaskNotFinished(t)).ToList();
        }

        [Routable]
        public ICollection<SubtaskInstanceDTO> GetSubtaskInstancesForBatch(Guid instanceId)
        {
            // Returns every subtask regardless of status, unlike GetSubtaskInstances.
            return this.GetAllSubtaskInstances(instanceId);
        }

        private const string PathGetSubtaskInstances = "v1/tasks/subtask/{0}/{1}";

        [Routable]
        public SubtaskInstanceDTO GetSubtaskInstance(Guid instanceId)
        {
            var path = string.Format(PathGetDirectSubtaskInstances, instanceId);
            var o = this.GetObjectOf<SubtaskInstanceDTO>(path);
            // A subtask in any status other than NEW or WAITING is reported as null, the same as
            // one the server did not return.
            if (((o != null) && IsSubtaskNotFinished(o)))
            {
                return o;
            }

            return null;
        }

        private static bool IsSubtaskNotFinished(SubtaskInstanceDTO t)
        {
            return t.Status == SubtaskInstanceDTO.TaskStatus.NEW || t.Status == SubtaskInstanceDTO.TaskStatus.WAITING;
        }

        private const string PathGetDirectSubtaskInstances = "v1/tasks/directsubtask/{0}";

        [Routable]
        public string GetTaskConfig(string klass, Guid instanceId, string name, string[] args)
        {
            // Example: klass "Foo", name "cfg" and args {"a","b"} give
            // v1/tasks/config/Foo/{instanceId}/cfg/a/b. An empty args array leaves a trailing
            // slash, and a null args makes string.Join throw.
            var path = string.Format(PathGetTaskConfig, klass, instanceId, name, string.Join("/", args));
            // The callers decode the answer themselves: it goes to them as the JSON the Manager sent.
            var client = s_clientPool.Acquire();
            using (var response = client.GetAsync(path).Result)
            {
                // The client goes back to the pool as soon as the response arrives, before the
                // body is read. A non-success status returns null rather than throwing.
                s_clientPool.Release(client);
                return response.IsSuccessStatusCode ? response.Content.ReadAsStringAsync().Result : null;
            }
        }

        private const string PathGetTaskConfig = "v1/tasks/config/{0}/{1}/{2}/{3}";

        [Routable]
        public TaskInstanceDTO GetTaskInstance(Guid instanceId)
        {
            var path = string.Format(PathGetTaskInstance, instanceId);
            return this.GetObjectOf<TaskInstanceDTO>(path);
        }

        private const string PathGetTaskInstance = "v1/tasks/task/{0}";

        [Routable]
        public void PostSubtaskResult(string hooker, Guid instanceId, Guid deviceId, string contents, SubtaskInstanceDTO.TaskStatus status, string result, bool isDirect, Guid postId, int seq)
        {
            // AgentId is parsed from the configured string, so a missing or malformed setting
            // throws before anything is posted.
            var t = new SubtaskInstanceDTO
            {
                InstanceId = instanceId,
                AgentId = Guid.Parse(GetAgentId()),
                DeviceId = deviceId,
                Contents = contents,
                Hooker = hooker,
                Status = status,
                Result = result,
                IsDirect = isDirect
            };

            // postId and seq are forwarded to Postman along with the JSON; the overload below
            // posts without them.
            Postman.Instance.Post(PathPostSubtask, hooker, deviceId.ToString(), JsonConvert.SerializeObject(t), postId, seq);
        }

        [Routable]
        public void PostSubtaskResult(string hooker, Guid instanceId, Guid deviceId, string contents, SubtaskInstanceDTO.TaskStatus status, string result, bool isDirect)
        {
            var t = new SubtaskInstanceDTO
            {
                InstanceId = instanceId,
                AgentId = Guid.Parse(GetAgentId()),
                DeviceId = deviceId,
                Contents = contents,
                Hooker = hooker,
                Status = status,
                Result = result,
                IsDirect = isDirect
            };
            Postman.Instance.Post(PathPostSubtask, hooker, deviceId.ToString(), JsonConvert.SerializeObject(t));
        }

        [Routable]
        public void SendSubtaskResult(string hooker, Guid instanceId, Guid deviceId, string contents, SubtaskInstanceDTO.TaskStatus status, string result, bool isDirect)
        {
            var t = new SubtaskInstanceDTO
            {
                InstanceId = instanceId,
                AgentId = Guid.Parse(GetAgentId()),
                DeviceId = deviceId,
                Contents = contents,
                Hooker = hooker,
                Status = status,
                Result = result,
                IsDirect = isDirect
            };

            // Uses a new client on each call instead of the pool, and blocks until the server
            // answers.
            var client = new MaHttpClient();
            Stopwatch timer = null;
            // Only the Status and Counter hookers are timed; for every other hooker the timer
            // stays null.
            if (hooker == "Status" || hooker == "Counter")
            {
                timer = new Stopwatch();
                timer.Start();
            }
            try
            {
                var response = client.PostStringAsync(PathPostSubtask, null, JsonConvert.SerializeObject(t)).Result;
                timer?.Stop();
                // Only timed posts that return 200 feed PaceMaker, and the value is in Stopwatch
                // ticks, not milliseconds. Other statuses push nothing.
                if (timer != null && response.StatusCode == HttpStatusCode.OK)
                {
                    Program.PaceMaker.Push(timer.ElapsedTicks);
                }
            }
            catch (Exception)
            {
                // Exceptions are swallowed: the timer is stopped, nothing is pushed, the send is
                // not retried, and the caller is never told.
                timer?.Stop();
            }
        }

        private const string PathPostSubtask = "v1/tasks/subtask";

        private static string GetAgentId()
        {
            // Read from configuration on every call rather than cached, so a changed setting is
            // picked up by the next request.
            return Program.ConfigProvider.GetConfig("AgentId");
        }

        public static SubtaskResult.StatusCode StatusToStatus(SubtaskInstanceDTO.TaskStatus status)
        {
            return SubtaskResult.StatusToStatus(status);
        }
    }
}
