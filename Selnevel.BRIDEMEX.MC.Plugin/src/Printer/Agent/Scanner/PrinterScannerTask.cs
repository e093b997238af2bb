/*
 * Runs printer scans either for every known device or for a single device on direct request. Go
 * schedules BeginScan once after 1 ms. BeginScan refreshes the communication settings, loads
 * private MIB settings if none are held, and enqueues one PrinterScannerSubtask per device;
 * GoDirect does the same setup and enqueues a single subtask. OnSubtaskEnd posts each outcome and
 * tells the base class when the task is done. It reads m_enqueueFinished under m_locker so the
 * task does not end while devices are still being queued.
 */
using Selnevel.PelneNex.Protocol.Snmp;
using Selnevel.PelneNex.Protocol.Snmp.Smop;
using Selnevel.BRIDEMEX.MC.Agent.Router;
using Selnevel.BRIDEMEX.MC.Agent.Task;
using Selnevel.BRIDEMEX.MC.Commons;
using Selnevel.BRIDEMEX.MC.Commons.ReflectionUtils;
using Selnevel.BRIDEMEX.MC.DTO.MA;
using Selnevel.BRIDEMEX.MC.MCAgent.Poster;
using Selnevel.BRIDEMEX.MC.Plugin.Printer.Agent.Commons;
using Selnevel.BRIDEMEX.MC.Plugin.Printer.Agent.Commons.Snmp;
using Selnevel.BRIDEMEX.MC.Plugin.PrinterPlugin.Dto.Ma;
using Newtonsoft.Json;
using NLog;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Timers;

namespace Selnevel.BRIDEMEX.MC.Plugin.Printer.Agent.Scanner
{
    /// <summary>
    /// background task to scan printers.
    /// </summary>
    public class PrinterScannerTask : TaskBase
    {
        private const string TASK_NAME = "PrinterScanner";
        private static Logger s_logger = LogManager.GetCurrentClassLogger();
        /// <summary>
        /// Read by PrinterScannerSubtask through its TaskBase; set in BeginScan and GoDirect before
        /// any subtask is enqueued.
        /// </summary>
        internal CommSettingsDTO CommSettings { get; set; }
        private readonly object m_locker = new object();
        /// <summary>
        /// Set by Stop and checked in the enqueue loop, which then stops queuing further devices.
        /// </summary>
        private bool m_stopped = false;
        /// <summary>
        /// True once every device has been queued; OnSubtaskEnd needs it so a last subtask that
        /// finishes early does not end the task.
        /// </summary>
        private bool m_enqueueFinished = false;
        /// <summary>
        /// Keyed by vendor id and filled by InitializePrivateMibSettings.
        /// </summary>
        private Dictionary<int, PrivateMibSetting> PrivateMibSettings= new Dictionary<int, PrivateMibSetting>();
        /// <summary>
        /// True when GoDirect finds no subtask instance for TaskId; it turns off the last argument
        /// of PostSubtaskResult.
        /// </summary>
        private bool m_isScanOne;

        /// <summary>
        /// Initializes a new instance of the <see cref="PrinterScannerTask"/> class.
        /// </summary>
        public PrinterScannerTask() : base()
        {
            DigestQueue.AddVerboseCategory(TASK_NAME);
        }

        /// <summary>
        /// Starts the task.
        /// </summary>
        protected override void Go()
        {
            var delay = 1;
            s_logger.Info("start task after {0} ms.", delay);
            // once is true, so AutoReset is false and BeginScan runs a single time.
            StartTimer(delay, (_sender, _args) => BeginScan(), true);
        }

        /// <summary>
        /// Starts direct task.
        /// </summary>
        protected override void GoDirect()
        {
            s_logger.Info("start scan devices.");
            CommSettings = DefaultSettings.GetDefaultCommSettings();
            InitializePrivateMibSettings();
            SubtaskInstanceDTO instance = RouterAPIFacade.GetSubtaskInstance(Guid.Parse(TaskId));
            // Without a stored instance, TaskId itself is used as both the subtask id and its
            // target.
            var deviceId = instance?.DeviceId.ToString() ?? TaskId;
            var subtask = new Subtask(TaskId, deviceId, typeof(PrinterScannerSubtask).FullName, deviceId, null);
            m_isScanOne = instance == null;
            Enqueue(subtask, SubtaskQueues.QueueName.HighPriority);
        }

        /// <summary>
        /// Ends this task.
        /// </summary>
        protected override void Stop()
        {
            m_stopped = true;
        }

        /// <summary>
        /// Prepares for scan.
        /// </summary>
        private void BeginScan()
        {
            s_logger.Info("start scan devices.");

            CommSettings = DefaultSettings.GetDefaultCommSettings();
            // Settings load only while the dictionary is empty, so a load that yields nothing is
            // retried on the next scan.
            if (PrivateMibSettings.Count == 0)
            {
                InitializePrivateMibSettings();
            }

            try
            {
                ICollection<DeviceDTO> devices = RouterAPIFacade.GetDevices();

                // With no devices no subtask will ever end, so the task is ended here.
                if (devices.Count == 0)
                {
                    s_logger.Info("no printers to scan, then end this task: {0}", TaskId);
                    EndTask();
                    return;
                }

                s_logger.Info("number of printers to scan: {0}", devices.Count);

                var count = devices.Count;
                foreach (var device in devices)
                {
                    if (m_stopped)
                    {
                        break;
                    }

                    var subtask = new Subtask(TaskId, device.DeviceId.ToString(), typeof(PrinterScannerSubtask).FullName, device.DeviceId.ToString(), null);
                    lock (m_locker)
                    {
                        Enqueue(subtask, SubtaskQueues.QueueName.HighPriority);
                        // The countdown sets the flag inside the same lock that OnSubtaskEnd reads
                        // it under. Example: with 3 devices, count goes 2, 1, 0 and the flag
                        // becomes true only when the third is queued.
                        m_enqueueFinished = (--count) == 0;
                    }
                }

                // Also covers a loop that exits early through m_stopped.
                m_enqueueFinished = true;

            }
            catch (Exception e)
            {
                s_logger.Warn("exception on timer process: {0}", e.Message);
                // No subtask may be left to end the task, so it ends here.
                EndTask();
            }
        }

        protected override bool OnSubtaskEnd(SubtaskResult i_result, bool isLastSubtask)
        {
            s_logger.Info("device {0} scan finished with {1} {2}", i_result.Target, i_result.Status, isLastSubtask ? ":last subtask!" : "");

            SubtaskInstanceDTO.TaskStatus status;
            string result;
            switch (i_result.Status)
            {
                case SubtaskResult.StatusCode.Success:
                    status = SubtaskInstanceDTO.TaskStatus.COMPLETED;
                    // The subtask's Result is serialized only on success; other statuses post a
                    // null result.
                    result = JsonConvert.SerializeObject(i_result.Result as ScanResultDto);
                    break;

                case SubtaskResult.StatusCode.Cancel:
                    status = SubtaskInstanceDTO.TaskStatus.CANCELED;
                    result = null;
                    break;

                default:
                    status = SubtaskInstanceDTO.TaskStatus.COMPLETED_FAILED;
                    result = null;
                    break;
            }

            // The last argument is true only for a direct run that found a subtask instance.
            RouterAPIFacade.PostSubtaskResult(TASK_NAME, Guid.Parse(TaskId), Guid.Parse(i_result.SubtaskId), null, status, result, IsDirect && !m_isScanOne);

            lock (m_locker)
            {
                // A direct run ends after its single subtask; a background run ends only on the
                // last subtask once every device has been queued.
                return IsDirect || (isLastSubtask && m_enqueueFinished);
            }
        }

        /// <summary>
        /// Starts the timer.
        /// </summary>
        /// <param name="delay">The delay.</param>
        /// <param name="handler">The handler.</param>
        /// <param name="once">if set to <c>true</c> [once].</param>
        private void StartTimer(double delay, ElapsedEventHandler handler, bool once = true)
        {
            // A non-positive delay becomes 1 ms, because Timer needs a positive interval.
            Timer timer = new Timer(((delay > 0) ? delay : 1));
            timer.Elapsed += handler;
            timer.AutoReset = !once;
            timer.Start();
        }

        /// <summary>
        /// Initializes the private mib settings.
        /// </summary>
        private void InitializePrivateMibSettings()
        {
            PrivateMibSettings = new Dictionary<int, PrivateMibSetting>();
            try
            {
                // The stored config is JSON holding a string, and that string is itself JSON
                // mapping vendor ids to serialized PrivateMibSetting values, which is why there
                // are three deserialization steps.
                var json = RouterAPIFacade.GetTaskConfig(Guid.Empty, TASK_NAME, nameof(PrivateMibSettings));
                var obj = JsonConvert.DeserializeObject<string>(json);
                var dic = JsonConvert.DeserializeObject<Dictionary<string, string>>(obj);
                foreach (var item in dic)
                {
                    // A non-numeric or duplicate key throws and stops loading, and entries added
                    // before it are kept.
                    PrivateMibSettings.Add(int.Parse(item.Key), JsonConvert.DeserializeObject<PrivateMibSetting>(item.Value));
                }
            }
            catch (Exception e)
            {
                s_logger.Warn("failed to retrieve private mib settings: {0}", e.Message);
            }

            s_logger.Info("loaded private mib settings count = {0}.", PrivateMibSettings.Count);
        }

        /// <summary>
        /// Gets the private mib setting.
        /// </summary>
        /// <param name="vendorId">The vendor identifier.</param>
        public PrivateMibSetting GetPrivateMibSetting(int vendorId)
        {
            // Returns null for a vendor without a setting.
            if (PrivateMibSettings.Keys.Contains(vendorId))
            {
                return PrivateMibSettings[vendorId];
            }
            return null;
        }

        /// <summary>
        /// Scan a device with id
        /// </summary>
        /// <param name="deviceId">The device id</param>
        public static void ScanOne(Guid deviceId)
        {
            // Guid.Empty is ignored; any other id makes a routed StartDirect call on Task with the
            // task name and the device id.
            if (deviceId != Guid.Empty)
            {
                ((Routing<AgentController>)RouterAPIFacade.Routing).ActionCall("Task", "StartDirect", TASK_NAME, deviceId.ToString());
            }
        }
    }
}
