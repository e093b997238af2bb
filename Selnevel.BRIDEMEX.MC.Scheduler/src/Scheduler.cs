/*
 * Runs a periodic background cycle over stored task-control and node data that starts due tasks,
 * cancels task instances, delivers agent notifications and monitors agents. A repeating timer
 * starts due tasks, cancels instances that have both a start and a cancel notification, pushes
 * pending notifications to each agent over HTTP, and on every third tick pings active agents to
 * refresh their status. A second, one-shot timer is re-armed after each run and cleans up work
 * older than three hours: old start notifications are deleted and unfinished subtasks are marked
 * TIMEOUT or CANCELED. Both timers use the same interval, given in seconds.
 */
using Selnevel.BRIDEMEX.MC.Commons.DbUtils;
using Selnevel.BRIDEMEX.MC.DTO.MA;
using Selnevel.BRIDEMEX.MC.DTO.MA.Events;
using Selnevel.BRIDEMEX.MC.Node;
using Selnevel.BRIDEMEX.MC.Node.Model;
using Selnevel.BRIDEMEX.MC.SelfHostHTTPServer;
using Selnevel.BRIDEMEX.MC.Commons;
using Selnevel.BRIDEMEX.MC.Commons.DateTimeUtils;
using DateTimeUtils = Selnevel.BRIDEMEX.MC.Commons.DateTimeUtils;
using Selnevel.BRIDEMEX.MC.TaskControl;
using Selnevel.BRIDEMEX.MC.TaskControl.Model;
using static Selnevel.BRIDEMEX.MC.TaskControl.Model.ScheduledTask;
using NLog;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using System.Timers;

namespace Selnevel.BRIDEMEX.MC.Scheduler
{
    public sealed class Scheduler : IDisposable
    {
        /// <summary>
        /// Interval in seconds, used when the constructor receives a negative value.
        /// </summary>
        private const int DefaultInterval = 73;
        private readonly Timer m_timer;
        private readonly Timer m_updateTimeout;
        /// <summary>
        /// Age limit of three hours shared by both cleanup passes, for notifications, task
        /// instances and subtask end times.
        /// </summary>
        private readonly TimeSpan TaskTimeoutSpan = new TimeSpan(3, 0, 0);
        private bool disposedValue;
        private static NLog.Logger s_logger = NLog.LogManager.GetCurrentClassLogger();

        private const string AgentNotificationsPath = "api/v1/agentnotifications/";
        private const string ClockErrMsg = "clock mismatch";
        /// <summary>
        /// Thirty minutes scaled by 1.1, which is 33 minutes, expressed in ticks; a ping clock
        /// difference above this sets ClockDiffWarning.
        /// </summary>
        private static readonly long DiffClockWarning = (long)(new TimeSpan(0, 30, 0).Ticks * 1.1);
        /// <summary>
        /// Tick counter that only PingToAgents increments, so pings go out on every third tick of
        /// m_timer.
        /// </summary>
        private ulong hb_count;
        private const string AgentPingPath = "api/v1/ping";

        /// <summary>
        /// The interval is in seconds and is multiplied by 1000 for the timers, so 60 gives 60000
        /// ms; a zero interval is passed through unchanged, and System.Timers.Timer rejects a
        /// non-positive interval with ArgumentException.
        /// </summary>
        public Scheduler(int interval)
        {
            if (interval < 0)
            {
                interval = DefaultInterval;
            }
            m_timer = new Timer(interval * 1000);
            m_timer.Elapsed += OnTimedEvent;
            m_timer.AutoReset = true;
            // Enabling the timer here starts it at once, so ticks begin as soon as the object is
            // constructed, even if Start is never called.
            m_timer.Enabled = true;

            // AutoReset is false, so this timer fires once and OnUpdateTimeoutEvent re-arms it;
            // the next cleanup is therefore one interval after the previous one finished, and two
            // cleanups never overlap.
            m_updateTimeout = new Timer(interval * 1000) { AutoReset = false, Enabled = true };
            m_updateTimeout.Elapsed += OnUpdateTimeoutEvent;
        }

        /// <summary>
        /// The disposedValue guard turns repeated calls into no-ops; both timers are stopped before
        /// they are disposed.
        /// </summary>
        private void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                if (disposing)
                {
                    m_timer.Stop();
                    m_timer.Dispose();

                    m_updateTimeout.Stop();
                    m_updateTimeout.Dispose();
                }

                disposedValue = true;
            }
        }

        public void Dispose()
        {
            Dispose(true);
        }

        /// <summary>
        /// Resumes both timers after Stop; they are already running after construction.
        /// </summary>
        public void Start()
        {
            m_timer?.Start();
            m_updateTimeout?.Start();
        }

        public void Stop()
        {
            m_timer?.Stop();
            m_updateTimeout?.Stop();
        }

        /// <summary>
        /// Elapsed is raised on a thread-pool thread, and with AutoReset on, a new tick can begin
        /// before the previous one returns. Due tasks are started first, then cancel/start pairs
        /// are removed, and only then does Notify send what remains, so a cancelled start is never
        /// delivered.
        /// </summary>
        private void OnTimedEvent(Object source, ElapsedEventArgs e)
        {
            s_logger.Info("OnTimedEvent");
            StartTasks();
            UpdateCancelTaskNotifications();
            Notify();
            PingToAgents();
        }

        private void OnUpdateTimeoutEvent(object sender, ElapsedEventArgs e)
        {
            s_logger.Info("OnUpdateTimeoutEvent");
            // The one-shot timer is started again even when a cleanup throws, so the next check
            // still runs.
            try
            {
                // Old start notifications are deleted first, because UpdateTimeoutTaskInstances
                // skips any instance that still has a start notification; deleting them first
                // makes those instances eligible in the same run.
                DeleteTimeoutTaskNotifications();
                UpdateTimeoutTaskInstances();
            }
            finally
            {
                m_updateTimeout.Start();
            }
        }

        /// <summary>
        /// Pairs each cancel notification with a start notification for the same task instance. For
        /// each pair, both notifications are deleted, and NEW or WAITING subtasks of that instance
        /// and of its child instances are set to CANCELED. Subtasks in any other status keep it.
        /// </summary>
        private void UpdateCancelTaskNotifications()
        {
            using (var provider = new TaskControlProvider())
            {
                // Materialized once so that both the start filter and the cancel filter read the
                // same snapshot.
                var allNotifications = provider.GetAgentNotifications().ToList();
                // In a start notification the instance id is in Arguments[1]; in a cancel
                // notification it is in Arguments[0].
                var startedNotifications = allNotifications
                    .Where(n => n.ToDto().IsStartTaskNotification())
                    .CombineTaskInstanceId(n => n.Arguments[1]);

                // The join yields one pair for each matching cancel/start combination, so two
                // start notifications for one instance produce two pairs that share the same
                // cancel id.
                var op_pairs = allNotifications
                    .Where(n => n.ToDto().IsCancelTaskNotification())
                    .CombineTaskInstanceId(n => n.Arguments[0])
                    .Join(
                        startedNotifications, // join itself
                        tid => tid.TaskInstanceId,
                        tid => tid.TaskInstanceId,
                        (canceled, start) => new { canceledNid = canceled.AgentNotification.NotificationId, startedNid = start.AgentNotification.NotificationId, instanceId = canceled.TaskInstanceId });

                foreach (var pair in op_pairs)
                {
                    provider.DeleteAgentNotification(pair.canceledNid);
                    provider.DeleteAgentNotification(pair.startedNid);

                    // ToList fixes the matching set before any subtask is updated, so the updates
                    // do not run during enumeration.
                    foreach (var subtask in provider.GetSubtaskInstances(pair.instanceId)
                        .Where(subtask => subtask.Status == SubtaskInstanceDTO.TaskStatus.NEW ||
                                         subtask.Status == SubtaskInstanceDTO.TaskStatus.WAITING)
                        .ToList())
                    {
                        subtask.Status = SubtaskInstanceDTO.TaskStatus.CANCELED;
                        subtask.EndedDate = DateTime.UtcNow;
                        provider.UpdateSubtaskInstance(subtask);
                    }

                    foreach (var t in provider.GetChildrenTaskInstance(pair.instanceId))
                    {
                        foreach (var subtask in provider.GetSubtaskInstances(t.InstanceId)
                            .Where(subtask => subtask.Status == SubtaskInstanceDTO.TaskStatus.NEW ||
                                             subtask.Status == SubtaskInstanceDTO.TaskStatus.WAITING)
                            .ToList())
                        {
                            subtask.Status = SubtaskInstanceDTO.TaskStatus.CANCELED;
                            subtask.EndedDate = DateTime.UtcNow;
                            provider.UpdateSubtaskInstance(subtask);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Deletes start notifications older than TaskTimeoutSpan. For example, a notification
        /// created at 10:00 is removed at 13:01 but kept at exactly 13:00, because the comparison
        /// is strictly greater. Every subtask of the notified instance is then ended, as CANCELED
        /// if a cancel notification for that instance is pending and as TIMEOUT otherwise.
        /// </summary>
        private void DeleteTimeoutTaskNotifications()
        {
            var now = DateTime.UtcNow;
            using (var provider = new TaskControlProvider())
            {
                var startNotifications = provider.GetAgentNotifications()
                    .Where(n => n.ToDto().IsStartTaskNotification())
                    .Where(n => (now - n.CreatedDate) > TaskTimeoutSpan)
                    .ToList();

                // Cancel notifications of any age are collected here, each with the instance id
                // taken from Arguments[0].
                var cancelNotifications = provider.GetAgentNotifications()
                    .Where(n => n.ToDto().IsCancelTaskNotification())
                    .CombineTaskInstanceId(n => n.Arguments[0])
                    .ToList();

                // The notifications are deleted before any subtask is updated; if parsing or an
                // update throws afterwards, they stay deleted.
                startNotifications.ForEach(n => provider.DeleteAgentNotification(n.NotificationId));
                s_logger.Info("delete {0} notifications.", startNotifications.Count);

                foreach (var n in startNotifications)
                {
                    // Arguments[1] holds a JSON string that is unwrapped and then parsed as a
                    // Guid; a value that is not a Guid throws here and ends this cleanup run.
                    var instanceId = Guid.Parse(JsonConvert.DeserializeObject<string>(n.Arguments[1]));
                    // The query is given the notification's agent id together with the instance
                    // id.
                    var subtasks = provider.GetSubtaskInstances(instanceId, n.AgentId).ToList();

                    // Unlike the other passes, this loop overwrites every returned subtask,
                    // whatever its current status.
                    var endStatus = SubtaskInstanceDTO.TaskStatus.TIMEOUT;
                    if (cancelNotifications.Any(n_with_tid => n_with_tid.TaskInstanceId == instanceId))
                    {
                        endStatus = SubtaskInstanceDTO.TaskStatus.CANCELED;
                        // delete task cancel notification immediately as no notification send agent corresponding to this task.
                        cancelNotifications.Where(n_with_tid => n_with_tid.TaskInstanceId == instanceId).ToList().ForEach(
                            n_with_tid => provider.DeleteAgentNotification(n_with_tid.AgentNotification.NotificationId));
                    }

                    foreach (var subtask in subtasks)
                    {
                        subtask.Status = endStatus;
                        subtask.EndedDate = DateTime.UtcNow;
                        provider.UpdateSubtaskInstance(subtask);
                    }
                }
            }
        }

        /// <summary>
        /// Times out task instances that have no pending start notification, have no EndedDate,
        /// were created more than three hours ago, are not terminated and are not NEW. A task is
        /// skipped if its latest subtask end falls within the limit, or, for UseTargetTZ tasks, if
        /// its local date converted to UTC does. Otherwise NEW or WAITING subtasks of its child
        /// instances, and then of the task itself, are set to TIMEOUT, and each instance is closed
        /// if all of its subtasks have ended. Every step opens its own provider.
        /// </summary>
        private void UpdateTimeoutTaskInstances()
        {
            List<Guid> instanceIds;
            var now = DateTime.UtcNow;
            TimeZoneInfo devTZ, agentTZ;
            ICollection<TaskInstance> tasks;
            using (var nodeProvider = new NodeProvider())
            {
                // Each list of zones is reduced to a single zone by MinOffsetTimezone; GetLastUTC
                // then uses that zone for tasks targeting agents or managers.
                devTZ = DateTimeUtils.TZ.MinOffsetTimezone(nodeProvider.GetDeviceTimezones().ToList());
                agentTZ = DateTimeUtils.TZ.MinOffsetTimezone(nodeProvider.GetAgentTimezones().ToList());
            }
            using (var provider = new TaskControlProvider())
            {
                // These instances still have a start notification and are left to
                // DeleteTimeoutTaskNotifications.
                instanceIds = provider.GetAgentNotifications()
                  .Where(n => n.ToDto().IsStartTaskNotification())
                  .Select(n => Guid.Parse(JsonConvert.DeserializeObject<string>(n.Arguments[1])))
                  .ToList();
                // getting tasks without start notifications and no end date and all subtask had ended, Should clean up these tasks.
                tasks = provider.GetTaskInstances().Where(t => !instanceIds.Contains(t.InstanceId) && !t.EndedDate.HasValue && (now - t.CreatedDate > TaskTimeoutSpan))
                     .Where(t => !t.IsTerminated() && t.Status != SubtaskInstanceDTO.TaskStatus.NEW).ToList();
            }
            foreach (var task in tasks)
            {
                DateTime? lastEnd;
                using (var provider = new TaskControlProvider())
                {
                    try
                    {
                        // If no subtask has an EndedDate, the nullable Max can yield null. The
                        // lifted comparison below is then false, and the task goes on to be timed
                        // out. If the query throws InvalidOperationException, the task is skipped
                        // instead.
                        lastEnd = provider.GetSubtaskInstances(task.InstanceId).Where(s => s.EndedDate.HasValue).Max(s => s.EndedDate);
                    }
                    catch (InvalidOperationException)
                    {
                        continue;
                    }
                }

                // If the last end was at 11:00 and it is now 13:00, the gap is 2h, below the 3h
                // limit, so the task is skipped; a last end at 09:00 gives a 4h gap, so the task
                // is timed out.
                if (!(now - lastEnd < TaskTimeoutSpan))
                {
                    if (task.UseTargetTZ)
                    {
                        // UseTargetTZ tasks get a second check: their LocalDate, read in the
                        // target's zone and converted to UTC, must also be more than three hours
                        // ago.
                        var end = GetLastUTC(task, devTZ, agentTZ);
                        if (now - end < TaskTimeoutSpan)
                            continue;
                    }
                    s_logger.Info(string.Format("update subtask status of task '{0}' to Timeout.", task.InstanceId));
                    ICollection<Guid> childTaskIds;
                    using (var provider = new TaskControlProvider())
                    {
                        // The filter checks each child task instance's own status, so only NEW or
                        // WAITING children are processed.
                        childTaskIds = provider.GetChildrenTaskInstance(task.InstanceId)
                                .Where(subtask => subtask.Status == SubtaskInstanceDTO.TaskStatus.NEW ||
                                                    subtask.Status == SubtaskInstanceDTO.TaskStatus.WAITING)
                                .Select(t => t.InstanceId)
                                .ToList();
                    }

                    // Child instances are closed before the parent; each one gets a fresh
                    // provider.
                    foreach (var ctid in childTaskIds)
                    {
                        using (var provider = new TaskControlProvider())
                        {
                            var updated_subtasks = provider.GetSubtaskInstancesEntities(ctid)
                           .Where(subtask => subtask.Status == SubtaskInstanceDTO.TaskStatus.NEW ||
                                            subtask.Status == SubtaskInstanceDTO.TaskStatus.WAITING)
                           .ToList();

                            provider.BulkUpdateSubtaskInstancesByStatus(updated_subtasks, SubtaskInstanceDTO.TaskStatus.TIMEOUT);
                            provider.TaskEndedIfAllSubtaskEnded(ctid);
                        }
                    }
                    using (var provider = new TaskControlProvider())
                    {
                        var updated_subtasks = provider.GetSubtaskInstancesEntities(task.InstanceId)
                       .Where(subtask => subtask.Status == SubtaskInstanceDTO.TaskStatus.NEW ||
                                        subtask.Status == SubtaskInstanceDTO.TaskStatus.WAITING)
                       .ToList();

                        provider.BulkUpdateSubtaskInstancesByStatus(updated_subtasks, SubtaskInstanceDTO.TaskStatus.TIMEOUT);
                        provider.TaskEndedIfAllSubtaskEnded(task.InstanceId);
                    }
                }
            }
        }

        /// <summary>
        /// Chooses the zone by target: the agent zone for Agent, the device zone for Manager, and
        /// the node's local zone otherwise. A null zone also falls back to local. task.LocalDate is
        /// converted to UTC in the chosen zone.
        /// </summary>
        private static DateTime GetLastUTC(TaskInstance task, TimeZoneInfo devTZ, TimeZoneInfo agentTZ)
        {
            var tz = TimeZoneInfo.Local; // time on node.
            if (task.Target == TaskTarget.Agent)
                tz = agentTZ;
            else if (task.Target == TaskTarget.Manager)
                tz = devTZ;

            return DateTimeUtils.TZ.LocalTimeToUtc(task.LocalDate, tz ?? TimeZoneInfo.Local);
        }

        private void StartTasks()
        {
            using (var provider = new TaskControlProvider())
            {
                s_logger.Info("start on time tasks.");
                provider.RunOnTimeTasks();
            }
        }

        /// <summary>
        /// Notifications for agents that are not active are deleted first, so they are never
        /// grouped or sent. Each agent's batch is sent on a background task that is not awaited, so
        /// this method returns before any HTTP call completes.
        /// </summary>
        private void Notify()
        {
            s_logger.Info("send notifications to agent.");
            IDictionary<Guid, ICollection<AgentNotification>> notifications;
            using (var provider = new TaskControlProvider())
            {
                // delete notification for no active agent
                provider.DeleteAgentNotificationsForNonActiveAgents();
                notifications = provider.GetAgentNotificationsGroupByAgent();
            }
            if (notifications == null)
                return;
            using (var nodeProvider = new NodeProvider())
            {
                foreach (var kv in notifications)
                {
                    var agent = nodeProvider.GetAgent(kv.Key);
                    // should not happens. agent cant delete before delete notifications.
                    if (agent == null) continue;
                    s_logger.Info("notify to {0}, {1} notifications.", agent.AgentId, kv.Value.Count);
                    // don't wait notification response,let it running on backgroud.
                    Task.Factory.StartNew(() => SendAgentNotifications(agent, kv.Value));
                }
            }

        }

        /// <summary>
        /// Only an agent whose status equals ClockError or NoResponse is skipped. At most the first
        /// 10 notifications go out in one POST; with 25 pending, the other 15 are not sent by this
        /// call.
        /// </summary>
        private static void SendAgentNotifications(Agent agent, ICollection<AgentNotification> notifies)
        {
            if (agent.Status == AgentDTO.AgentStatus.ClockError || agent.Status == AgentDTO.AgentStatus.NoResponse)
            {
                s_logger.Info("send notifications to {0} has been skipped by agent status is NoResponse or ClockError.", agent.IPAddress);
                return;
            }
            var url = NetUtils.ReplaceHostByAddr(agent.GetUrl() + AgentNotificationsPath);
            var sendNotifications = notifies.Take(10).ToList();    // send 10 notification one time
            if (sendNotifications.Any())
            {
                using (var client = new HttpClient(new MessageHandler(agent)))
                {
                    _SendAgentNotifications(agent, sendNotifications, url, client);
                }
            }
        }

        /// <summary>
        /// Sends a single notification synchronously and returns true only on a success status
        /// code; it returns false when the agent's status causes a skip or the POST fails.
        /// </summary>
        public static bool SendAgentNotification(Agent agent, AgentNotification notify)
        {
            if (agent.Status == AgentDTO.AgentStatus.ClockError || agent.Status == AgentDTO.AgentStatus.NoResponse)
            {
                s_logger.Info("send notifications to {0} has been skipped by agent status is NoResponse or ClockError.", agent.IPAddress);
                return false;
            }
            string url = NetUtils.ReplaceHostByAddr(agent.GetUrl() + AgentNotificationsPath);
            using (var client = new HttpClient(new MessageHandler(agent)))
            {
                return _SendAgentNotifications(agent, new[] { notify }, url, client);
            }
        }

        /// <summary>
        /// Serializes the notifications as a JSON array of DTOs and blocks on the POST. A 400
        /// response whose body has the clock-mismatch message marks the agent ClockError. Any
        /// exception, including an error body that cannot be read as ErrorContent, marks the agent
        /// NoResponse and returns false.
        /// </summary>
        private static bool _SendAgentNotifications(Agent agent, ICollection<AgentNotification> notifies, string url, HttpClient client)
        {
            s_logger.Info("send notification to url: {0}", url);

            if (s_logger.IsDebugEnabled)
            {
                s_logger.Debug("send notification {0} to url: {1}",
                    String.Join(",", notifies.Select(n => n.ObserverClass + ":" + n.Operation)),
                    url);
            }
            try
            {
                using (var stringContent = new StringContent(JsonConvert.SerializeObject(notifies.Select(n => n.ToDto())), System.Text.Encoding.UTF8, "application/json"))
                using (var result = client.PostAsync(url, stringContent).Result)
                {
                    if (result.StatusCode == HttpStatusCode.BadRequest &&
                        JsonConvert.DeserializeObject<ErrorContent>(result.Content.ReadAsStringAsync().Result).Message == ClockErrMsg)
                    {
                        // force keeps its default here, while the ping path passes true.
                        UpdateAgentStatus(agent.AgentId, AgentDTO.AgentStatus.ClockError);
                    }
                    return result.IsSuccessStatusCode;
                }
            }
            catch (Exception e)
            {
                s_logger.Warn("exception in Post notification to agent {0}: {1}", agent.AgentId, e.Message);
                UpdateAgentStatus(agent.AgentId, AgentDTO.AgentStatus.NoResponse);
            }
            return false;
        }

        /// <summary>
        /// force is passed unchanged to NodeProvider.UpdateAgentStatus.
        /// </summary>
        public static void UpdateAgentStatus(Guid agentId, AgentDTO.AgentStatus status, bool force=false)
        {
            using (var nodeProvider = new NodeProvider())
            {
                // Clears the flags a ping sets (clock and no-response) from the stored status and
                // keeps every other flag. The new status is then OR-ed in, so a ping result replaces
                // an older ping result instead of adding to it.
                var origin = (nodeProvider.GetAgent(agentId).Status) & ~(AgentDTO.AgentStatus.ClockDiffWarning | AgentDTO.AgentStatus.ClockError | AgentDTO.AgentStatus.NoResponse);
                nodeProvider.UpdateAgentStatus(agentId, status | origin, force);
            }
        }

        /// <summary>
        /// The pre-increment makes the first ping happen on the third tick; with a 60-second
        /// interval, active agents are pinged every 180 seconds.
        /// </summary>
        private void PingToAgents()
        {
            if (++hb_count % 3 == 0)
            {
                using (var nodeProvider = new NodeProvider())
                {
                    var agents = nodeProvider.GetAgents().Where(a => a.State == AgentDTO.AgentState.ACTIVE);

                    foreach (var agent in agents)
                    {
                        // don't wait notification response,let it running on backgroud.
                        Task.Factory.StartNew(() => SendPingToAgent(agent));
                    }
                }
            }
        }

        /// <summary>
        /// Sends a GET to the agent's ping path. A 400 response carrying the clock-mismatch message
        /// sets ClockError. A 200 response whose body has a parseable "utc" value sets
        /// ClockDiffWarning or Normal, and a 200 response without one sets NoResponse. Other status
        /// codes leave the status unchanged, and exceptions set NoResponse.
        /// </summary>
        private static void SendPingToAgent(Agent agent)
        {
            var url = NetUtils.ReplaceHostByAddr(agent.GetUrl() + AgentPingPath);

            s_logger.Info("send ping to url: {0}", url);

            try
            {
                using (var client = new HttpClient(new MessageHandler(agent)))
                using (var result = client.GetAsync(url).Result)
                {
                    // The body is read once because both the 400 check and the 200 check parse it.
                    var content = result.Content.ReadAsStringAsync().Result;

                    if (result.StatusCode == HttpStatusCode.BadRequest &&
                        JsonConvert.DeserializeObject<ErrorContent>(content).Message == ClockErrMsg)
                    {
                        UpdateAgentStatus(agent.AgentId, AgentDTO.AgentStatus.ClockError, true);
                    }

                    if (result.StatusCode == HttpStatusCode.OK)
                    {
                        string utcStr;
                        DateTime utc;
                        if (JsonConvert.DeserializeObject<Dictionary<string, string>>(content).TryGetValue("utc", out utcStr) &&
                            DateTime.TryParse(utcStr, out utc))
                        {
                            // If the agent reports 12:00 and server UTC is 12:40, the 40-minute
                            // difference exceeds 33 minutes and gives ClockDiffWarning; a
                            // 20-minute difference gives Normal.
                            var diff = Math.Abs((DateTime.UtcNow - utc).Ticks);
                            UpdateAgentStatus(agent.AgentId, (diff > DiffClockWarning) ? AgentDTO.AgentStatus.ClockDiffWarning : AgentDTO.AgentStatus.Normal, true);
                        }
                        else
                        {
                            s_logger.Warn("ping to agent returns unexpected response: {0}", agent.AgentId);
                            UpdateAgentStatus(agent.AgentId, AgentDTO.AgentStatus.NoResponse, true); 
                        }
                    }
                }
            }
            catch(Exception e)
            {
                s_logger.Warn(e, string.Format("exception in send ping to agent {0}", agent.AgentId));
                UpdateAgentStatus(agent.AgentId, AgentDTO.AgentStatus.NoResponse, true);
            }
        }

    }
}
