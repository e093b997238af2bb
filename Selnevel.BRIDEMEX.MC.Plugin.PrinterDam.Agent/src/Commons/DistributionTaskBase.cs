/*
 * Abstract base for an agent task that hands out one subtask per device at a time, paced by a
 * one-shot timer. Go runs StartDistribution in the background; it loads the task's subtasks from
 * the router, builds a pre-queue (ordered by per-device execution time when the task uses target
 * time zones), sets the device counters and storage settings, and arms the timer. Each
 * DistributeEvent tick moves at most one subtask into the high-priority queue and re-arms the
 * timer. Stop and Cancel only set flags, and change the timer, for the next tick to act on.
 * OnSubtaskEnd posts each result and reports completion once every counted device is processed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Timers;

using NLog;
using Newtonsoft.Json;

using Selnevel.BRIDEMEX.MC.Agent.Task;
using Selnevel.BRIDEMEX.MC.Commons;
using Selnevel.BRIDEMEX.MC.DTO.MA;
using Selnevel.BRIDEMEX.MC.MCAgent;
using Selnevel.BRIDEMEX.MC.Plugin.Base.Agent.McTaskbase;
using Selnevel.BRIDEMEX.MC.Plugin.Printer.Agent.Commons;

using Timer = System.Timers.Timer;

namespace Selnevel.BRIDEMEX.MC.Plugin.PrinterDam.Agent.Commons
{
    /// <summary>
    /// Installbase for printer-dam-agent
    /// </summary>
    public abstract class DistributionTaskBase : TaskBase, IDisposable
    {
        #region Constants

        /// <summary>
        /// logger instance
        /// </summary>
        private static Logger s_logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// offset time for cancel request without time zone
        /// </summary>
        static TimeSpan TimerOffset = new TimeSpan(0, 0, 30);

        #endregion Constants


        #region Member Instance

        /// <summary>
        /// Guards the timer interval and m_timerFires, which SetDistributeTimer and Cancel can
        /// change from different threads.
        /// </summary>
        private readonly object m_locker = new object();

        /// <summary>
        /// Set by Stop and read by DistributeEvent, which then discards subtasks instead of
        /// starting them.
        /// </summary>
        private bool m_stopped = false;

        /// <summary>
        /// Set by Cancel; the next DistributeEvent tick sees it and calls CancelSubtasks.
        /// </summary>
        private bool m_canceling = false;

        /// <summary>
        /// the margin added to the interval of the timer to instruct to distribute next subtask
        /// </summary>
        private readonly double MarginForDistributeTimerInterval = 1000.0;

        /// <summary>
        /// One-shot timer, so every tick must re-arm it through SetDistributeTimer; Stop sets it to
        /// null, after which the null checks in SetDistributeTimer, Cancel and Dispose skip it.
        /// </summary>
        private Timer m_instructToDistributeTimer;

        /// <summary>
        /// UTC time the timer is expected to fire; Cancel compares it with the current time to
        /// decide whether to shorten the wait.
        /// </summary>
        private DateTime m_timerFires;

        /// <summary>
        /// the counter of unprocessed devices
        /// </summary>
        long m_unprocessedDevicesCount = 0;

        /// <summary>
        /// Incremented once per posted result in OnSubtaskEnd and once per subtask drained in
        /// CancelSubtasks.
        /// </summary>
        long m_processedDevicesCount = 0;

        /// <summary>
        /// Number of subtasks in the pre-queue at start; the task is complete when processed
        /// reaches this value and unprocessed is zero.
        /// </summary>
        long m_totalprocessedDevicesCount = 0;

        /// <summary>
        /// devices queue to process
        /// </summary>
        ISubtaskPreQueue m_unprocessedSubtasks = null;

        #endregion Member Instance


        #region Fields

        /// <summary>
        /// storage  url http
        /// </summary>
        public string StorageUrlHttp { get; protected set; }

        /// <summary>
        /// storage  url https
        /// </summary>
        public string StorageUrlHttps { get; protected set; }

        /// <summary>
        /// is https mode
        /// </summary>
        public bool IsHttps { get; protected set; }

        /// <summary>
        /// the certificate for device
        /// </summary>
        public byte[] DeviceCertificate { get; set; }
        #endregion Fields


        #region Properties
        /// <summary>
        /// The Comm Settings
        /// </summary>
        internal CommSettingsDTO CommSettings { get; set; }

        /// <summary>
        /// Name sent to the router with every posted subtask status and written into log lines.
        /// </summary>
        internal abstract string HookerName { get; }

        #endregion Properties


        #region Abstract Methods

        /// <summary>
        /// obtain contents object for the instance
        /// </summary>
        /// <param name="contents">the string of subtask contents</param>
        /// <returns>the instance of contents</returns>
        abstract protected object DeserializeContents(string contents);

        /// <summary>
        /// obtain subtask class name
        /// </summary>
        abstract protected string SubtaskFullName { get; }

        #endregion Abstract Methods


        #region Constructor

        /// <summary>
        /// constructor
        /// </summary>
        public DistributionTaskBase()
        {
            // AutoReset false raises Elapsed once per Start, so ticks never overlap unless
            // re-armed.
            this.m_instructToDistributeTimer = new Timer() { AutoReset = false };
            this.m_instructToDistributeTimer.Elapsed += new ElapsedEventHandler(DistributeEvent);
        }

        #endregion Constructor


        #region Override Methods

        /// <summary>
        /// main task starter
        /// </summary>
        protected override void Go()
        {
            // Runs on the thread pool so Go returns at once; the task is not awaited, so failures
            // are caught inside.
            var task = Task.Run(() =>
            {
                try
                {
                    StartDistribution();
                }
                catch (Exception ex)
                {
                    // Ending the task on failure keeps it from waiting on a timer that was never
                    // started.
                    s_logger.Error("start distribution failed: {0}({1}): {2}", this.TaskId, HookerName, ex);
                    EndTask();
                }
            });
        }

        /// <summary>
        /// Reports RUNNING only for subtasks from the high-priority queue, which is the queue
        /// DistributeEvent enqueues into; the contents are echoed back with an empty result.
        /// </summary>
        public override void OnSubtaskStart(Subtask i_subtask, SubtaskQueues.QueueName i_queueName)
        {
            if (i_queueName == SubtaskQueues.QueueName.HighPriority)
            {
                RouterAPIFacade.PostSubtaskResult(
                    HookerName,
                    Guid.Parse(i_subtask.TaskId),
                    Guid.Parse(i_subtask.Target),
                    i_subtask.Contents,
                    SubtaskInstanceDTO.TaskStatus.RUNNING,
                    "",
                    false);
            }
        }

        /// <summary>
        /// all subtasks end handler
        /// </summary>
        protected override bool OnSubtaskEnd(SubtaskResult i_result, bool isLastSubtask)
        {
            /**
             *      SubtaskResult.StatusCode        |    SubtaskInstanceDTO.TaskStatus                    |
            ============================================|======================================================
                               OK                       | Complete                                            |
                               Canceled                 | Canceled                                            |
                                else                    | Error                                               |
             */
            SubtaskInstanceDTO.TaskStatus subtaskStatus;
            // Success maps to COMPLETED, Cancel to CANCELED, and any other status code to
            // COMPLETED_FAILED.
            if (i_result.Status == SubtaskResult.StatusCode.Success)
            {
                subtaskStatus = SubtaskInstanceDTO.TaskStatus.COMPLETED;
            }
            else if (i_result.Status == SubtaskResult.StatusCode.Cancel)
            {
                subtaskStatus = SubtaskInstanceDTO.TaskStatus.CANCELED;
            }
            else
            {
                subtaskStatus = SubtaskInstanceDTO.TaskStatus.COMPLETED_FAILED;
            }
            
            // The subtask result object is sent as JSON; contents are sent as null.
            RouterAPIFacade.PostSubtaskResult(
                HookerName,
                Guid.Parse(i_result.TaskId),
                Guid.Parse(i_result.Target),
                null,
                subtaskStatus,
                Newtonsoft.Json.JsonConvert.SerializeObject(i_result.Result),
                IsDirect);

            // count up processed devices for install 
            Interlocked.Increment(ref m_processedDevicesCount);
            // Completion check: with 3 devices, after 3 ticks unprocessed is 0, and the third
            // result raises processed to 3, so Clear runs and true is returned.
            var unprocessedDevicesCount = Interlocked.Read(ref m_unprocessedDevicesCount);
            var processedDevicesCount = Interlocked.Read(ref m_processedDevicesCount);
            s_logger.Debug("Unprocessed/Processed/Total for {0}: {1}, {2}, {3}", HookerName, unprocessedDevicesCount, processedDevicesCount, m_totalprocessedDevicesCount);
            if ((unprocessedDevicesCount == 0) && (processedDevicesCount == m_totalprocessedDevicesCount))
            {
                Clear();
                return true;
            }
            return false;
        }

        /// <summary>
        /// handler to stop running install task 
        /// </summary>
        protected override void Stop()
        {
            // The flag is set before the timer is dropped so a tick already in progress sees it.
            this.m_stopped = true;
            m_instructToDistributeTimer?.Stop();
            m_instructToDistributeTimer = null;
        }

        /// <summary>
        /// handler to cancel running install task
        /// </summary>
        protected override void Cancel()
        {
            // The flag is set outside the lock; the next tick reads it and cancels the remaining
            // subtasks.
            this.m_canceling = true;
            lock (this.m_locker)
            {
                // If remain time is longer than the offset time, decrease the distribute timer interval.
                if (m_instructToDistributeTimer != null && m_instructToDistributeTimer.Enabled && m_timerFires - DateTime.UtcNow > TimerOffset)
                {
                    // Setting Interval on an enabled System.Timers.Timer restarts its count, so a
                    // timer due in 10 minutes now fires in 30 seconds; one due in 20 seconds is
                    // left alone.
                    m_instructToDistributeTimer.Interval = TimerOffset.TotalMilliseconds;
                }
            }
        }

        /// <summary>
        /// Cancel the all subtasks.
        /// </summary>
        private void CancelSubtasks()
        {
            // DequeueForce drains the queue regardless of execution times until it returns null.
            SubtaskInstanceDTO subtask;
            while ((subtask = m_unprocessedSubtasks.DequeueForce()) != null)
            {
                // Each never-started subtask is reported as CANCELED for its device under this
                // task's id.
                RouterAPIFacade.PostSubtaskResult(
                    HookerName,
                    Guid.Parse(this.TaskId),
                    subtask.DeviceId,
                    null,
                    SubtaskInstanceDTO.TaskStatus.CANCELED,
                    null,
                    IsDirect
                );
                // Moving each drained item from unprocessed to processed keeps the completion
                // check in step with OnSubtaskEnd.
                Interlocked.Decrement(ref m_unprocessedDevicesCount);
                Interlocked.Increment(ref m_processedDevicesCount);
            }
            var unprocessedDevicesCount = Interlocked.Read(ref m_unprocessedDevicesCount);
            var processedDevicesCount = Interlocked.Read(ref m_processedDevicesCount);
            s_logger.Debug("Unprocessed/Processed/Total for {0}: {1}, {2}, {3}", HookerName, unprocessedDevicesCount, processedDevicesCount, m_totalprocessedDevicesCount);
            // If subtasks already handed out are still running, processed stays below the total
            // here, and the last OnSubtaskEnd call performs Clear instead; otherwise EndTask is
            // called directly.
            if ((unprocessedDevicesCount == 0) && (processedDevicesCount == m_totalprocessedDevicesCount))
            {
                Clear();
                EndTask();
            }
        }

        #endregion Override Methods


        #region Distribution Methods

        /// <summary>
        /// distributor starter
        /// </summary>
        private void StartDistribution()
        {
            s_logger.Info("start distribution: {0}", HookerName);

            // Set default communications settings
            CommSettings = DefaultSettings.GetDefaultCommSettings();

            // obtain task and subtasks
            var task = RouterAPIFacade.GetTaskInstance(Guid.Parse(this.TaskId));
            // A null or empty list ends the task at once without arming the timer.
            ICollection<SubtaskInstanceDTO> subtasks = RouterAPIFacade.GetSubtaskInstances(Guid.Parse(this.TaskId));
            if (subtasks == null || subtasks.Count == 0)
            {
                s_logger.Info("no subtasks for task: {0}({1})", this.TaskId, HookerName);
                EndTask();
                return;
            }

            // prepare distribution queue
            this.m_unprocessedSubtasks = task.UseTargetTZ
                ? (ISubtaskPreQueue)new SubtaskPreQueueInOrderTime(CreateSubtasksWithExecUtcTime(subtasks, task.LocalDate))
                : new SubtaskPreQueue(subtasks);
            // The pre-queue can be empty even with subtasks, because the time-zone path drops
            // subtasks whose device is not returned by the router.
            if (this.m_unprocessedSubtasks.Count == 0)
            {
                s_logger.Info("no subtasks for known devices in task: {0}({1})", this.TaskId, HookerName);
                EndTask();
                return;
            }

            // set counter of unprocessed subtasks (devices)
            this.m_totalprocessedDevicesCount = this.m_unprocessedSubtasks.Count;
            // Both counters start from the queued count, not from subtasks.Count, so devices that
            // were filtered out are never waited for.
            this.m_unprocessedDevicesCount = m_totalprocessedDevicesCount;
            // Logs subtasks.Count, which can exceed the queued count when devices were filtered
            // out.
            s_logger.Info(string.Format("number of devices to distributte {0}: {1}", HookerName, subtasks.Count));

            // Storage URLs and the https flag are set before the timer starts, so every subtask
            // created later sees them.
            StorageUrlHttp  = CreateStorageUrlHttp();
            StorageUrlHttps = CreateStorageUrlHttps();
            IsHttps = GetIsHttps();
            if (IsHttps)
            {
                // The device certificate is fetched only in https mode.
                DeviceCertificate = new AgentAPIController().GetCetificateForDevice();
            }

            // start distribution
            SetDistributeTimer();
        }

        /// <summary>
        /// start to distribute to each device
        /// </summary>
        /// <param name="intervalMs">the time to start to dsitribute in the device (milliseconds)</param>
        private void SetDistributeTimer(double intervalMs = 0d)
        {
            // The lock keeps Interval and m_timerFires consistent with each other for Cancel's
            // comparison.
            lock (this.m_locker)
            {
                if (this.m_instructToDistributeTimer != null)
                {
                    // A 1000 ms margin is always added: the default 0 gives a first tick after
                    // about 1 second, and a next time 5000 ms away gives 6000 ms.
                    this.m_instructToDistributeTimer.Interval = intervalMs + MarginForDistributeTimerInterval;
                    this.m_timerFires = DateTime.UtcNow.AddMilliseconds(intervalMs + MarginForDistributeTimerInterval);
                }
            }
            // Started outside the lock; the null-conditional call skips the start once Stop has
            // dropped the timer.
            this.m_instructToDistributeTimer?.Start();
        }

        /// <summary>
        /// distribute handler to install
        /// </summary>
        private void DistributeEvent(object sender, ElapsedEventArgs e)
        {
            // With the queue empty the timer is not re-armed, so ticks stop.
            if (this.m_unprocessedSubtasks.Count == 0)
            {
                s_logger.Info($"[{TaskId}][{HookerName}] All install requests have ended.");
                return;
            }
            // While stopped, each tick discards one subtask and lowers the unprocessed counter
            // without starting it.
            if (this.m_stopped)
            {
                try
                {
                    // A failing Dequeue ends this tick without re-arming the timer.
                    this.m_unprocessedSubtasks.Dequeue();
                }
                catch
                {
                    return;
                }
                Interlocked.Decrement(ref m_unprocessedDevicesCount);
                s_logger.Info($"[{TaskId}][{HookerName}] task stopped. remaining counters: {Interlocked.Read(ref m_unprocessedDevicesCount)}");
                SetDistributeTimer();   // Still set timer, because EndTask event has chance to occur early.
                return;
            }
            // Canceling takes priority over normal distribution but comes after the stop check.
            if (this.m_canceling)
            {
                // stop all subtasks
                CancelSubtasks();
                return;
            }
            // Because of short-circuiting, TryFetch is only asked when a subtask is due; if none
            // is due or fetching is refused, the timer waits for the next execution time.
            if (!this.m_unprocessedSubtasks.HasExecutable() || !TryFetch())
            {
                SetDistributeTimer(this.m_unprocessedSubtasks.IntervalToNextTime());
                return;
            }

            SubtaskInstanceDTO subtaskInstance;
            try
            {
                // A failing Dequeue returns without re-arming the timer.
                subtaskInstance = this.m_unprocessedSubtasks.Dequeue();
            }
            catch
            {
                return;
            }
            // Decremented before the subtask is enqueued, so the counter is already updated when
            // its result arrives in OnSubtaskEnd.
            Interlocked.Decrement(ref m_unprocessedDevicesCount);

            // begin subtask
            var contents = DeserializeContents(subtaskInstance.Contents);
            // The device id serves both as target and as subtask key; the result later carries it
            // back as Target for Guid parsing.
            Enqueue(new Subtask(this.TaskId, subtaskInstance.DeviceId.ToString(), SubtaskFullName, subtaskInstance.DeviceId.ToString(), contents), SubtaskQueues.QueueName.HighPriority);
            // Re-arms for the next due subtask, so subtasks are started one per tick.
            SetDistributeTimer(m_unprocessedSubtasks.IntervalToNextTime());
        }

        /// <summary>
        /// distributor starter for re-delivery
        /// </summary>
        public override void BatchPrepare(string i_taskId, Object i_instance)
        {
            // The base is called first; the lines below read this.TaskId.
            base.BatchPrepare(i_taskId, i_instance);

            // Re-delivery takes its subtasks from the batch endpoint instead of the pre-queue, and
            // the timer and counters are not used here.
            ICollection<SubtaskInstanceDTO> subtaskInstances = RouterAPIFacade.GetSubtaskInstancesForBatch(Guid.Parse(this.TaskId));

            StorageUrlHttp = CreateStorageUrlHttp();
            StorageUrlHttps = CreateStorageUrlHttps();
            IsHttps = GetIsHttps();
            if (IsHttps)
            {
                DeviceCertificate = new AgentAPIController().GetCetificateForDevice();
            }            
            CommSettings = DefaultSettings.GetDefaultCommSettings();

            // The query is deferred, so DeserializeContents runs per item during the loop below.
            var subtasks = from instance in subtaskInstances
                           let contents = DeserializeContents(instance.Contents)
                           select new Subtask(TaskId, instance.DeviceId.ToString(), SubtaskFullName, instance.DeviceId.ToString(), contents);

            foreach (var subtask in subtasks)
            {
                // Each batch subtask is keyed by its device Guid parsed from Target.
                AddBatchSubtask(Guid.Parse(subtask.Target), subtask);
            }
        }

        /// <summary>
        /// create pairs of subtask and exec time in utc
        /// </summary>
        private IEnumerable<Tuple<SubtaskInstanceDTO, DateTime>> CreateSubtasksWithExecUtcTime(IEnumerable<SubtaskInstanceDTO> subtasks, DateTime local)
        {
            // The device list is fetched once and searched for each subtask.
            var devices = RouterAPIFacade.GetDevices();

            // Each subtask is paired with the first device with the same id; unmatched subtasks
            // are dropped. A device with no time zone uses the task's local date as is, otherwise
            // that local date is converted to UTC in the device's time zone.
            return from x in subtasks
                   let relatives = new Tuple<SubtaskInstanceDTO, DeviceDTO>(x, devices.FirstOrDefault(y => y.DeviceId == x.DeviceId))
                   where relatives.Item2 != null
                   select new Tuple<SubtaskInstanceDTO, DateTime>(
                       relatives.Item1,
                       ((relatives.Item2.Timezone == null) ? local : MC.Commons.DateTimeUtils.TZ.LocalTimeToUtc(local, relatives.Item2.Timezone))
                       );
        }

        /// <summary>
        /// Create the StorageUrlHttp
        /// </summary>
        private string CreateStorageUrlHttp()
        {
            //obtain the host from HostUrl in McAgent
            string host = new Uri(Program.ConfigProvider.GetConfig("HostUrl")).Host;

            //obtain the httpPort and httpsPort from AgentConfig
            string httpPort = JsonConvert.DeserializeObject<string>(
                    RouterAPIFacade.GetTaskConfig(
                    Guid.Empty, 
                    "Dam", 
                    "httpport",  
                    new string[] { }));


            //prohibit creating the StorageUrlHttp from null of the host or httpPort
            if (string.IsNullOrWhiteSpace(host) || 
                string.IsNullOrWhiteSpace(httpPort)) {
                // Returns null rather than a URL with an empty host or port.
                return null;
            }

            return "http://" + host + ":" + httpPort.Trim() + "/api/v1/storages/";
        }

        /// <summary>
        /// Create the StorageUrlHttps
        /// </summary>
        private string CreateStorageUrlHttps()
        {
            //obtain the host from HostUrl in McAgent
            string host = new Uri(Program.ConfigProvider.GetConfig("HostUrl")).Host;

            //obtain the httpPort and httpsPort from AgentConfig
            string httpsPort = JsonConvert.DeserializeObject<string>(
                    RouterAPIFacade.GetTaskConfig(
                    Guid.Empty,
                    "Dam",
                    "httpsport",
                    new string[] { }));

            //prohibit creating the StorageUrlHttps from null of the host or httpsPort
            if (string.IsNullOrWhiteSpace(host) || string.IsNullOrWhiteSpace(httpsPort))
            {
                // Returns null rather than a URL with an empty host or port.
                return null;
            }

            // Same shape as the http URL, with the https port and scheme.
            return "https://" + host + ":" + httpsPort.Trim() + "/api/v1/storages/";
        }

        /// <summary>
        /// Returns false for a blank setting or exactly "http"; the comparison is case-sensitive,
        /// so "HTTP" or "https" both give true.
        /// </summary>
        private bool GetIsHttps()
        {
            string setting = JsonConvert.DeserializeObject<string>(
                                RouterAPIFacade.GetTaskConfig(
                                Guid.Empty,
                                "Dam",
                                "httptype",
                                new string[] { }));

            //return IsHttps=false when the setting is null or empty or "http",
            if (string.IsNullOrWhiteSpace(setting) || setting.Equals("http"))
            {
                return false;
            }
            else
            {
                return true;
            }
        }

        #region Cache Public File Methods
        /// <summary>
        /// With public-file caching enabled no fetch is needed and true is returned; otherwise the
        /// task's "fetch" config decides, and a null answer also counts as true.
        /// </summary>
        public bool TryFetch()
        {
            if (Program.IsCachePublicFilesEnabled()) return true;

            string resultFetch = RouterAPIFacade.GetTaskConfig(Guid.Parse(this.TaskId), "Dam", "fetch", new string[] { });

            return resultFetch != null ? JsonConvert.DeserializeObject<bool>(resultFetch) : true;
        }


        /// <summary>
        /// The router call is made for its effect; the returned value is not used.
        /// </summary>
        public void Release()
        {
            if (Program.IsCachePublicFilesEnabled()) return;

            var resultRelease = RouterAPIFacade.GetTaskConfig(Guid.Parse(this.TaskId), "Dam", "release", new string[] { });
        }

        /// <summary>
        /// Called once all devices are processed; skipped when public-file caching is enabled.
        /// </summary>
        public void Clear()
        {
            if (Program.IsCachePublicFilesEnabled()) return;

            var resultClear = RouterAPIFacade.GetTaskConfig(Guid.Parse(this.TaskId), "Dam", "clear", new string[] { });
        }
        #endregion
        #endregion Distribution Methods

        #region IDisposable Implementation
        /// <summary>
        /// Public implementation of Dispose pattern callable by consumers.
        /// </summary>
        public void Dispose()
        {
            // Suppressing finalization is harmless here since the class declares no finalizer.
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Member instanceof bool that has already been disposed
        /// </summary>
        private bool m_disposed = false;

        /// <summary>
        /// Protected implementation of Dispose pattern.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            // The flag makes repeated Dispose calls do nothing.
            if (!m_disposed)
            {
                if (disposing)
                {
                    // The timer is disposed only on the explicit path, and the null check covers a
                    // timer already dropped by Stop.
                    m_instructToDistributeTimer?.Dispose();
                }
                m_disposed = true;
            }
        }
        #endregion IDisposable Implementation

    }
}
