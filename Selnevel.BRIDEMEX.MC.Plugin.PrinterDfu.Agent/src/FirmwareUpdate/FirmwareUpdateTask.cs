/*
 * Runs a firmware-update task on the agent. Go loads the task's subtasks into a pre-queue, reads
 * the transport settings, builds a FirmwareUpdater and arms a one-shot timer. When the task uses
 * target time zones, that queue is ordered by each device's computed UTC time. Each timer tick in
 * UpdateFirmware takes at most one due subtask and starts its update, then rearms the timer for
 * the next due time. A shared count of unprocessed devices is lowered by the updater callback,
 * OnSubtaskEnd, the stop path and cancellation, and a ten-second end monitor ends the task once it
 * reaches zero.
 */
using Selnevel.BRIDEMEX.MC.Agent.Task;
using Selnevel.BRIDEMEX.MC.Commons.Util;
using Selnevel.BRIDEMEX.MC.DTO.MA;
using Selnevel.BRIDEMEX.MC.MCAgent;
using Selnevel.BRIDEMEX.MC.Plugin.Base.Agent.McTaskbase;
using Selnevel.BRIDEMEX.MC.Plugin.Printer.Agent.Commons;
using NLog;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Timer = System.Timers.Timer;

namespace Selnevel.BRIDEMEX.MC.Plugin.PrinterDfu.Agent.FirmwareUpdate
{
    public class FirmwareUpdateTask : TaskBase, IDisposable
    {
        private static Logger s_logger = LogManager.GetCurrentClassLogger();
        /// <summary>
        /// Upper bound Cancel puts on the wait before the next tick: a timer due in ten minutes is
        /// cut to 30 seconds.
        /// </summary>
        private static readonly TimeSpan TimerOffset = new TimeSpan(0, 0, 30);

        /// <summary>
        /// Added to every interval in SetUpdateTimer, so a requested 0 ms becomes 1000 ms and a
        /// computed wait lands just after the due time.
        /// </summary>
        private readonly double MarginForUpdateTimerInterval = 1000;

        /// <summary>
        /// Set by Stop and Cancel and acted on only by UpdateFirmware at its next tick.
        /// </summary>
        private bool m_stopped = false;
        private bool m_canceling = false;
        /// <summary>
        /// Guards the timer interval and m_timerFires so Cancel and SetUpdateTimer do not
        /// interleave their read and write.
        /// </summary>
        private readonly object m_locker = new object();
        private Timer m_instructToUpdateTimer;
        /// <summary>
        /// UTC time the update timer is expected to fire, recorded in SetUpdateTimer and compared
        /// against now in Cancel.
        /// </summary>
        private DateTime m_timerFires;

        private Timer m_endMonitor = null;
        /// <summary>
        /// Starts at the queue count in Go and is changed only through Interlocked, since timer
        /// callbacks, updater callbacks and OnSubtaskEnd can run on different threads.
        /// </summary>
        private long m_unprocessedDevicesCount;
        private ISubtaskPreQueue m_unprocessedSubtasks;
        private FirmwareUpdater m_updater = null;
        public const string ConfigLCdsHttpsPort = "LCdsHttpsPort";
        public const string ConfigLCdsHttpPort = "LCdsHttpPort";

        internal bool IsHttps { get; set; }
        internal bool DistributeCert { get; set; }
        internal bool DowngradeToHttp { get; set; }
        internal string[] LcdsAddrs { get; set; }
        internal string[] LcdsProxyAddrs { get; set; }
        public byte[] DeviceCertificate { get; set; }
        internal CommSettingsDTO CommSettings { get; set; }

        public FirmwareUpdateTask()
        {
            // AutoReset is false so each tick fires once and UpdateFirmware rearms it, which keeps
            // ticks from overlapping.
            m_instructToUpdateTimer = new Timer
            {
                AutoReset = false
            };
            m_instructToUpdateTimer.Elapsed += UpdateFirmware;

            // create the end monitor.
            m_endMonitor = new Timer(10 * 1000);
            // Polls every 10 s; when no device is left it stops both timers, sends the clear
            // request and ends the task.
            m_endMonitor.Elapsed += (sender, e) => 
            {
                if (Interlocked.Read(ref m_unprocessedDevicesCount) == 0)
                {
                    m_endMonitor?.Stop();
                    s_logger.Info("[" + TaskId + "] End timer stoped.");
                    m_instructToUpdateTimer?.Stop();
                    m_instructToUpdateTimer = null;
                    Clear();
                    EndTask();
                }
            };
            m_endMonitor.AutoReset = true;
        }

        protected override void Go()
        {
            // Work runs on a thread-pool task so Go returns at once; any exception during setup
            // ends the task.
            Task.Run(() =>
            {
                try
                {
                    var task = RouterAPIFacade.GetTaskInstance(Guid.Parse(TaskId));
                    var subtasks = RouterAPIFacade.GetSubtaskInstances(Guid.Parse(TaskId));

                    // Validate subtasks.
                    if (subtasks == null || subtasks.Count == 0)
                    {
                        s_logger.Info("[" + TaskId + "] No subtasks for task.");
                        EndTask();
                        return;
                    }

                    // Target-time-zone tasks get a time-ordered queue built from per-device UTC
                    // times; others use a plain queue.
                    m_unprocessedSubtasks = task.UseTargetTZ ? 
                        new SubtaskPreQueueInOrderTime(CreateSubtasksWithExecUtcTime(subtasks, task.LocalDate)) :
                        new SubtaskPreQueue(subtasks);
                    // Counter is set before any timer starts, so the end monitor cannot see a
                    // premature zero.
                    m_unprocessedDevicesCount = m_unprocessedSubtasks.Count;

                    SetSchema();
                    SetLCdsAddresses();
                    if (IsHttps)
                    {
                        DeviceCertificate = (new AgentAPIController()).GetCetificateForDevice();
                    }
                    CommSettings = DefaultSettings.GetDefaultCommSettings();

                    m_updater = new FirmwareUpdater(LcdsAddrs, LcdsProxyAddrs, IsHttps, DistributeCert, DowngradeToHttp, DeviceCertificate, CommSettings);

                    // No argument means the first tick comes after the 1000 ms margin alone.
                    SetUpdateTimer();

                    // start the end monitor.
                    m_endMonitor.Start();
                }
                catch (Exception ex)
                {
                    s_logger.Error(ex, "[" + TaskId + "] Start failed.");
                    EndTask();
                }
            });
        }

        public override void OnSubtaskStart(Subtask i_subtask, SubtaskQueues.QueueName i_queueName)
        {
            // Only subtasks placed in the long-term queue, which UpdateFirmware does for accepted
            // requests, are reported as RUNNING.
            if (i_queueName == SubtaskQueues.QueueName.LongTerm)
            {
                RouterAPIFacade.PostSubtaskResult("FirmwareUpdate", Guid.Parse(i_subtask.TaskId), Guid.Parse(i_subtask.Target), i_subtask.Contents, 
                    SubtaskInstanceDTO.TaskStatus.RUNNING, "", false);
            }
        }

        /// <summary>
        /// Returns true, after sending the clear request, once the counter reaches zero; the
        /// decrement sits in finally so it happens even if posting the result throws.
        /// </summary>
        protected override bool OnSubtaskEnd(SubtaskResult result, bool isLastSubtask)
        {
            try
            {
                // Success maps to COMPLETED; Failed and any other status map to
                // COMPLETED_FAILED.
                var status = result.Status == SubtaskResult.StatusCode.Success ? SubtaskInstanceDTO.TaskStatus.COMPLETED :
                    (result.Status == SubtaskResult.StatusCode.Failed ? SubtaskInstanceDTO.TaskStatus.COMPLETED_FAILED :
                    SubtaskInstanceDTO.TaskStatus.COMPLETED_FAILED);
                RouterAPIFacade.PostSubtaskResult("FirmwareUpdate", Guid.Parse(result.TaskId), Guid.Parse(result.Target), null, status,
                    JsonConvert.SerializeObject(result.Result), IsDirect);
            }
            finally
            {
                s_logger.Info("[" + TaskId + "] Subtask Ended.");
                Interlocked.Decrement(ref m_unprocessedDevicesCount);
            }
            if (Interlocked.Read(ref m_unprocessedDevicesCount) == 0)
            {
                Clear();
                return true;
            }
            return false;
        }

        protected override void Stop()
        {
            // Nulling the timers makes later SetUpdateTimer calls and end-monitor checks no-ops; a
            // tick already running still sees m_stopped.
            m_stopped = true;
            m_instructToUpdateTimer?.Stop();
            m_instructToUpdateTimer = null;
            m_endMonitor?.Stop();
            m_endMonitor = null;
        }

        /// <summary>
        /// Does not drain the queue itself; it sets the flag and pulls the next tick forward so
        /// UpdateFirmware can run CancelSubtasks.
        /// </summary>
        protected override void Cancel()
        {
            m_canceling = true;

            lock (m_locker)
            {
                // Only shortens, never lengthens: a tick due in 10 minutes gets a 30000 ms
                // interval, while one due in 20 s is left alone.
                if (m_instructToUpdateTimer != null && m_instructToUpdateTimer.Enabled &&
                    (m_timerFires - DateTime.UtcNow > TimerOffset))
                {
                    m_instructToUpdateTimer.Interval = TimerOffset.TotalMilliseconds;
                }
            }
        }

        private void SetUpdateTimer(double intervalMs = 0)
        {
            lock (m_locker)
            {
                if (m_instructToUpdateTimer != null)
                {
                    // Example: intervalMs 5000 gives Interval 6000 and m_timerFires now plus 6 s.
                    m_instructToUpdateTimer.Interval = intervalMs + MarginForUpdateTimerInterval;
                    m_timerFires = DateTime.UtcNow.AddMilliseconds(intervalMs + MarginForUpdateTimerInterval);
                }
            }
            // Started outside the lock; the null check makes this a no-op after Stop.
            m_instructToUpdateTimer?.Start();
        }

        /// <summary>
        /// Prepare Subtasks on each batch Interval
        /// </summary>
        /// <param name="i_taskId"></param>
        /// <param name="i_instance"></param>
        public override void BatchPrepare(string i_taskId, object i_instance)
        {
            // Base preparation runs first, then the schema, addresses, certificate and settings
            // are reloaded as in Go.
            base.BatchPrepare(i_taskId, i_instance);

            SetSchema();
            SetLCdsAddresses();
            if (IsHttps)
            {
                DeviceCertificate = (new AgentAPIController()).GetCetificateForDevice();
            }
            CommSettings = DefaultSettings.GetDefaultCommSettings();

            var subtasks = RouterAPIFacade.GetSubtaskInstancesForBatch(Guid.Parse(TaskId));
            // Select is deferred, so each GetDevice call happens as the foreach below walks the
            // sequence.
            IEnumerable<Subtask> newSubtasks = subtasks.Select(instance =>
            {
                var device = RouterAPIFacade.GetDevice(instance.DeviceId);
                UpdateRequestResult firmwareUpdateDTO = new UpdateRequestResult(0, device.SerialNumber);
                return new Subtask(TaskId, instance.DeviceId.ToString(), typeof(FirmwareUpdateSubtask).FullName,
                    instance.DeviceId.ToString(), firmwareUpdateDTO);
            });

            foreach (var newSubtask in newSubtasks)
            {
                base.AddBatchSubtask(Guid.Parse(newSubtask.Target), newSubtask);
            }
        }

        /// <summary>
        /// Set LCDS WebService addresses.
        /// </summary>
        private void SetLCdsAddresses()
        {
            // The stored value is a JSON string that itself holds a JSON array, hence the two
            // deserialize calls.
            string config = RouterAPIFacade.GetTaskConfig(Guid.Parse(TaskId), "FirmwareUpdate", "lcdswsurls");
            string json = JsonConvert.DeserializeObject<string>(config);
            LcdsAddrs = JsonConvert.DeserializeObject<string[]>(json);

            // MC address.
            if (!Program.IsLocalAgent && Program.IsLCdsProxyEnabled())
            {
                string port = Program.ConfigProvider.GetConfig(ConfigLCdsHttpPort);
                string portHttps = Program.ConfigProvider.GetConfig(ConfigLCdsHttpsPort);
                var myIp = Program.GetMyAddress();
                LcdsProxyAddrs = new string[]
                                    {
                                        $"http://{myIp}:{port}/ws",
                                        $"https://{myIp}:{portHttps}/ws",
                                    };
            }
            else
            {
                LcdsProxyAddrs = new string[2];
            }
        }

        private void SetSchema()
        {
            string config = RouterAPIFacade.GetTaskConfig(Guid.Parse(TaskId), "FirmwareUpdate",
                "schema");
            // Format is scheme:cert:downgrade, e.g. "https:1:0" gives IsHttps true, DistributeCert
            // true, DowngradeToHttp false; missing parts read as false.
            var json = JsonConvert.DeserializeObject<string>(config);
            if (string.IsNullOrWhiteSpace(json))
            {
                IsHttps = DistributeCert = DowngradeToHttp = false;
            }
            // A null value becomes an empty array, so all three flags end false.
            var schema = json?.Split(':') ?? Array.Empty<string>();

            IsHttps = schema.Length > 0 && schema[0] == "https";
            DistributeCert = schema.Length > 1 && schema[1] == "1";
            DowngradeToHttp = schema.Length > 2 && schema[2] == "1";
        }

        private IEnumerable<Tuple<SubtaskInstanceDTO, DateTime>> CreateSubtasksWithExecUtcTime(
            IEnumerable<SubtaskInstanceDTO> subtasks, DateTime local)
        {
            // Subtasks whose device is not found are dropped; a device without a time zone uses
            // the task's local date unchanged, others have it converted to UTC for their zone.
            var devices = RouterAPIFacade.GetDevices();
            return subtasks
                .Select(x => new Tuple<SubtaskInstanceDTO, DeviceDTO>(x, devices.FirstOrDefault(y => y.DeviceId == x.DeviceId)))
                .Where(x => x.Item2 != null)
                .Select(x => new Tuple<SubtaskInstanceDTO, DateTime>(x.Item1,
                    x.Item2.Timezone == null ? local : Selnevel.BRIDEMEX.MC.Commons.DateTimeUtils.TZ.LocalTimeToUtc(local, x.Item2.Timezone)));
        }

        private void UpdateFirmware(object sender, System.Timers.ElapsedEventArgs e)
        {
            // An empty queue returns without rearming, so the timer stays idle from here on.
            if (m_unprocessedSubtasks.Count == 0)
            {
                s_logger.Info(String.Format("[{0}][UpdateFirmware] All update requests have ended.", TaskId));
                return;
            }

            // While stopped, each tick consumes one subtask and lowers the counter without
            // updating the device.
            if (m_stopped)
            {
                // Always dequeue to consume a subtask.
                try
                {
                    m_unprocessedSubtasks.Dequeue();
                }
                catch { return; }

                long remaining = System.Threading.Interlocked.Decrement(ref m_unprocessedDevicesCount);
                s_logger.Info(String.Format("[{0}][UpdateFirmware]task stopped. remaining counters: {1}", TaskId, remaining));
                SetUpdateTimer();
                return;
            }
            if (m_canceling)
            {
                // Cancellation drains the whole queue in one pass instead of one subtask per tick.
                CancelSubtasks();
                return;
            }

            // Short-circuit means TryFetch is asked only when a subtask is due; otherwise the tick
            // waits until the queue's next due time.
            if (!m_unprocessedSubtasks.HasExecutable() || !TryFetch())
            {
                SetUpdateTimer(m_unprocessedSubtasks.IntervalToNextTime());
                return;
            }

            SubtaskInstanceDTO subtask = null;
            try
            {
                subtask = m_unprocessedSubtasks.Dequeue();
            }
            catch { return; }

            // The callback posts COMPLETED or COMPLETED_FAILED, lowers the counter and sends the
            // release request.
            var updateRequest = m_updater.UpdateRequest(subtask.DeviceId, (subtaskResultDTO, isError) =>
            {
                if (isError)
                {
                    RouterAPIFacade.PostSubtaskResult("FirmwareUpdate", Guid.Parse(TaskId), subtask.DeviceId, null,
                        SubtaskInstanceDTO.TaskStatus.COMPLETED_FAILED, JsonConvert.SerializeObject(subtaskResultDTO),
                        IsDirect);
                }
                else
                {
                    RouterAPIFacade.PostSubtaskResult("FirmwareUpdate", Guid.Parse(TaskId), subtask.DeviceId, null,
                        SubtaskInstanceDTO.TaskStatus.COMPLETED, JsonConvert.SerializeObject(subtaskResultDTO),
                        IsDirect);
                }

                Interlocked.Decrement(ref m_unprocessedDevicesCount);
                Release();
            });
            // A nonzero request value is carried, with the device serial, into a long-term
            // subtask; zero enqueues nothing.
            if (updateRequest != 0)
            {
                var device = RouterAPIFacade.GetDevice(subtask.DeviceId);
                UpdateRequestResult result = new UpdateRequestResult(updateRequest, device.SerialNumber);
                Enqueue(new Subtask(TaskId, subtask.DeviceId.ToString(), typeof(FirmwareUpdateSubtask).FullName,
                    subtask.DeviceId.ToString(), result), SubtaskQueues.QueueName.LongTerm);
            }
            // Rearms for the next due subtask after every dispatched tick.
            SetUpdateTimer(m_unprocessedSubtasks.IntervalToNextTime());
        }

        private void CancelSubtasks()
        {
            SubtaskInstanceDTO subtask;
            // DequeueForce ignores due times and returns null when empty. Every remaining device
            // is reported as COMPLETED_FAILED.
            while ((subtask = m_unprocessedSubtasks.DequeueForce()) != null)
            {
                RouterAPIFacade.PostSubtaskResult("FirmwareUpdate", Guid.Parse(TaskId), subtask.DeviceId, null,
                    SubtaskInstanceDTO.TaskStatus.COMPLETED_FAILED, null, IsDirect);
                Interlocked.Decrement(ref m_unprocessedDevicesCount);
            }
            // Ends the task here only if no device is still counted, for example one whose update
            // callback is still pending.
            if (Interlocked.Read(ref m_unprocessedDevicesCount) == 0)
            {
                EndTask();
            }
        }

        /// <summary>
        /// Reads the fetch setting as a JSON boolean; a null reply means no permission.
        /// </summary>
        public bool TryFetch()
        {
            string json = RouterAPIFacade.GetTaskConfig(Guid.Parse(TaskId), "FirmwareUpdate", "fetch");
            if (json != null) {
                return JsonConvert.DeserializeObject<bool>(json);
            }
            return false;
        }

        public void Release()
        {
            // The config result is discarded; the request itself is the only effect.
            RouterAPIFacade.GetTaskConfig(Guid.Parse(TaskId), "FirmwareUpdate", "release");
        }

        public void Clear()
        {
            RouterAPIFacade.GetTaskConfig(Guid.Parse(TaskId), "FirmwareUpdate", "clear");
        }
        #region IDisposable

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        private bool disposed = false;
        /// <summary>
        /// The disposed flag makes repeat calls no-ops, and timers already nulled by Stop are
        /// skipped.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposed)
            {
                if (disposing)
                {
                    if (m_instructToUpdateTimer != null)
                    {
                        m_instructToUpdateTimer.Dispose();
                    }
                    if (m_endMonitor != null)
                    {
                        m_endMonitor.Dispose();
                    }
                }
                disposed = true;
            }
        }
        #endregion
    }
}
