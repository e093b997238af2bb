/*
 * Periodically probes the printer devices known to the router over SNMP and turns each reply into
 * a status subtask for every printer at the replying address. Go opens paired receivers and
 * senders, then starts a one-shot cycle timer whose handler BeginRetrieve loads settings, splits
 * the printer list into groups and starts a faster scan timer. Each scan tick takes one group and
 * sends a v1 sysObjectID request or a v3 engine-ID discovery, parking a RetrySetting in a delayed
 * queue. A reply on any receiver enqueues a subtask; a printer that stays silent through its
 * retries, or has no credentials, gets a high-priority subtask anyway. The scan countdown, the
 * group list and the subtasked-address set are shared across timer, receiver and queue threads
 * under separate locks, and successful subtask results are posted back through OnSubtaskEnd.
 */
using System;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using System.Timers;
using Selnevel.BRIDEMEX.MC.Plugin.Printer.Agent.Commons;
using Selnevel.BRIDEMEX.MC.Plugin.Printer.Agent.Commons.Snmp;
using System.Runtime.CompilerServices;
using Selnevel.BRIDEMEX.MC.Agent.Task;
using Selnevel.BRIDEMEX.MC.Agent.Router;
using Selnevel.BRIDEMEX.MC.DTO.MA;
using Selnevel.BRIDEMEX.MC.MCAgent;
using Selnevel.BRIDEMEX.MC.Plugin.PrinterPlugin.Dto.Ma;
using Selnevel.BRIDEMEX.MC.Commons;
using Selnevel.BRIDEMEX.MC.Commons.Flagger;
using Selnevel.BRIDEMEX.MC.Commons.DateTimeUtils;
using Selnevel.BRIDEMEX.MC.Commons.ReflectionUtils;
using Newtonsoft.Json;
using NLog;
using Selnevel.BRIDEMEX.MC.Commons.CollectionUtils;
using System.Text;
using Selnevel.PelneNex.Protocol.Snmp;
using Selnevel.PelneNex.Protocol.Snmp.Message;
using static Selnevel.PelneNex.Protocol.Snmp.Message.Constants;
using Selnevel.PelneNex.Protocol.Snmp.Message.Pdu;
using Selnevel.PelneNex.Protocol.Snmp.Message.Security;
using Selnevel.PelneNex.Protocol.Snmp.Message.VarBind;
using Selnevel.PelneNex.Protocol.Snmp.Communication;
using static Selnevel.BRIDEMEX.MC.DTO.MA.DeviceAuthInfoDto;
using Selnevel.BRIDEMEX.MC.DTO.MA.DeviceCredential;

namespace Selnevel.BRIDEMEX.MC.Plugin.PrinterPlugin.Agent.StatusMonitor
{
    [AutoStartAttribute]
    public class PrinterStatusMonitorTask : TaskBase, IDisposable
    {
        /// <summary>
        /// Standard MIB-2 sysObjectID instance; the probe only needs some answer to it.
        /// </summary>
        private const string SYSOBJECTID_MIB = "1.3.6.1.2.1.1.2.0";
        /// <summary>
        /// Seconds a RetrySetting waits in the delayed queue. With RETRY_COUNT 2, a silent printer
        /// gets its first probe at 0 s, resends at about 31 s and 62 s, and a fallback subtask at
        /// about 93 s.
        /// </summary>
        private const int RETRY_INTERVAL = 31; /*31[sec]*/
        private const int RETRY_COUNT = 2;
        /// <summary>
        /// Minutes. This constant is also the exclusive upper bound for several config values (so 1
        /// to 9) and the every-tenth-printer pause step in simulation mode.
        /// </summary>
        private const int DefaultInterval = 10; /*10[min]*/
        /// <summary>
        /// The constructor adds a random 0 to 9999 ms, so the first cycle starts 5 to 15 seconds
        /// after the timer is started.
        /// </summary>
        private const double DelayToFirst = 5 * 1000; /*5[sec]*/
        /// <summary>
        /// Starting tick of the scan timer; SetBaseGroup may replace it, and the new value persists
        /// into later cycles.
        /// </summary>
        private const double SCAN_INTERVAL = 997; /*997[ms] (faster than per second)*/
        /// <summary>
        /// Group size used when the "pps" task config is missing or not positive.
        /// </summary>
        private const int DefaultPPS = 4;
        /// <summary>
        /// Upper limit on the group size SetBaseGroup computes from the interval.
        /// </summary>
        private const int MaxPPS = 5;
        private static Logger s_logger = LogManager.GetCurrentClassLogger();
        /// <summary>
        /// Parsed once at type load and reused by every v1 message.
        /// </summary>
        private static uint[] OID_SysObjectId = GetSysObjectOid();

        /// <summary>
        /// Printers sent per scan tick. Set by SetBaseGroup and used to chunk the printer list in
        /// BeginRetrieve.
        /// </summary>
        private int m_baseGroup;

        private System.Timers.Timer m_timer;
        private readonly object m_timerLocker = new object();
        /// <summary>
        /// UTC start of the current interval; Update measures the rescheduled run from it.
        /// </summary>
        private DateTime m_timerStart;
        private double m_interval = DefaultInterval * 60 * 1000;
        /// <summary>
        /// Set by Stop; a group loop already running keeps decrementing the countdown but sends
        /// nothing.
        /// </summary>
        private bool m_stopped;

        /// <summary>
        /// Used only to number groups in the log; reset at each cycle.
        /// </summary>
        private int m_groupCounter;

        private static uint[] GetSysObjectOid()
        {
            uint[] oid;
            Utility.StringOidToUintArray(SYSOBJECTID_MIB, out oid);
            return oid;
        }

        /// <summary>
        /// Default number of receiver and sender pairs per address family; PrnSttMonitorNRx can
        /// change it.
        /// </summary>
        private const int NUM_OF_RECEIVERS = 8;

        /// <summary>
        /// Each sender is created with the source port of the receiver at the same index, so the
        /// four lists are index-aligned and all have m_numOfReceivers entries.
        /// </summary>
        private readonly IList<Sender> m_ipV4Senders = new List<Sender>();
        private readonly IList<Sender> m_ipV6Senders = new List<Sender>();
        private readonly IList<Receiver> m_ipV4Receivers = new List<Receiver>();
        private readonly IList<Receiver> m_ipV6Receivers = new List<Receiver>();
        private int m_numOfReceivers = NUM_OF_RECEIVERS;

        private System.Timers.Timer m_scanTimer;
        /// <summary>
        /// Printers left to process in the current cycle. It is decremented once per printer, even
        /// for skipped ones, and reaching zero ends the scan.
        /// </summary>
        private int m_scanCount;
        /// <summary>
        /// True between cycles; BeginRetrieve refuses to start a new cycle while it is false.
        /// </summary>
        private bool m_scanFinished = true;
        /// <summary>
        /// Static and shared by all instances; it supplies the low 16 bits of v3 message IDs.
        /// </summary>
        private static int m_msgIdLowerCounter = 0;
        /// <summary>
        /// Addresses whose reply already produced a subtask this cycle. SendSNMPMessage stops
        /// retrying any address found here. Both sets are replaced at the start of each cycle.
        /// </summary>
        private HashSet<IPAddress> m_subtaskedAddrs = new HashSet<IPAddress>();
        private HashSet<IPAddress> m_skippedAddrs = new HashSet<IPAddress>();
        private readonly object m_subtaskedAddrsLocker = new object();

        /// <summary>
        /// Keyed by address string. A lookup is used because several devices can share one address,
        /// and a reply must fan out to all of them.
        /// </summary>
        private ILookup<string, DeviceDTO> m_allPrintersMap;
        /// <summary>
        /// Groups not yet sent. Each scan tick removes the head under m_groupedPrintersLocker.
        /// </summary>
        private List<IEnumerable<DeviceDTO>> m_groupedPrinters;
        private readonly object m_groupedPrintersLocker = new object();

        /// <summary>
        /// Recreated each cycle. It calls SendSNMPMessage for each RetrySetting after
        /// RETRY_INTERVAL.
        /// </summary>
        private DelayedQueue<RetrySetting> m_delayedQueue;
        private PrivateMibSettings m_privateMibs;
        /// <summary>
        /// Round-robin position into the sender lists.
        /// </summary>
        private int m_senderIndex;
        private readonly object m_senderIndexLocker = new object();

        /// <summary>
        /// Passed to CreateMsgId as engineBoots, so discovery message IDs have zero high bits.
        /// </summary>
        private const int MSGID_FOR_ENGINEID_DISCOVERY = 0;

        /// <summary>
        /// The scan timer auto-resets and repeats until the final group stops it. The cycle timer
        /// is one-shot and is restarted by BeginRetrieve or by the end-of-scan logic.
        /// </summary>
        public PrinterStatusMonitorTask()
        {
            m_scanTimer = new System.Timers.Timer() { AutoReset = true, Interval = SCAN_INTERVAL };
            m_scanTimer.Elapsed += SendPacketByGroup;

            m_timer = new System.Timers.Timer
            {
                Interval = DelayToFirst + (new Random()).Next(10000),
                AutoReset = false
            };
            m_timer.Elapsed += BeginRetrieve;
        }

        /// <summary>
        /// Sockets are opened before the timer starts, so replies to the first probes land on
        /// listening receivers.
        /// </summary>
        protected override void Go()
        {
            s_logger.Info("start task.");

            m_timerStart = DateTime.UtcNow;
            SetupReceivers();

            m_timer?.Start();

            s_logger.Trace("leave.");
        }

        internal DefaultSettings DefaultSettings { get; set; }

        /// <summary>
        /// Worked example with the 10-minute interval (600000 ms): 200 printers give
        /// (600000-50000)/200 = 2750 ms per printer, so the tick becomes 2750 ms with one printer
        /// each. 1000 printers give 550 ms, so ceil(1000/550) = 2 printers per 1000 ms tick.
        /// Sending is spread over the interval minus 50 seconds.
        /// </summary>
        private void SetBaseGroup(int numOfPrinters)
        {
            int pps = GetPPS();
            m_baseGroup = pps == 0 ? DefaultPPS : pps;

            // With no printers, or an interval of one minute or less, the group stays at the pps
            // value or DefaultPPS and the tick keeps its current value.
            if (0 < numOfPrinters && 60 * 1000 < m_interval)
            {
                var intervalPerPrinter = (m_interval - 50 * 1000) / numOfPrinters;
                if (1000 < intervalPerPrinter)
                {
                    m_scanTimer.Interval = intervalPerPrinter;
                    m_baseGroup = 1;
                }
                else
                {
                    var floatingPPS = Math.Ceiling(1000 / intervalPerPrinter);
                    m_baseGroup = (int)Math.Min(floatingPPS, MaxPPS);
                    m_scanTimer.Interval = 1000;
                }
            }

            // A local override that wins over everything above. "N" sets only the group size (1 to
            // 9). "N/ms" sets both group size and tick, and is accepted only when ms exceeds 1000.
            // A malformed value is ignored.
            string defaultPPS = MCAgent.Program.ConfigProvider.GetConfig("PrnSttMonitorSPS");
            if (!string.IsNullOrEmpty(defaultPPS))
            {
                s_logger.Debug("PrnSttMonitorSPS = {0}", defaultPPS);
                if (defaultPPS.Contains("/"))
                {
                    string[] settings = defaultPPS.Split('/');
                    int pp2s;
                    double interval;
                    if (settings.Length == 2 &&
                        int.TryParse(settings[0], out pp2s) &&
                        1 <= pp2s && pp2s < DefaultInterval &&
                        double.TryParse(settings[1], out interval) &&
                        1000 < interval)
                    {
                        m_baseGroup = pp2s;
                        m_scanTimer.Interval = interval;
                    }
                }
                else
                {
                    int result;
                    if (int.TryParse(defaultPPS, out result) && 1 <= result && result < DefaultInterval)
                    {
                        m_baseGroup = result;
                    }
                }
            }

            s_logger.Info("Send {0} packets per {1} ms.", m_baseGroup, m_scanTimer.Interval);
        }//SetBaseGroup

        /// <summary>
        /// One-off run for a single device: the device comes from this task's subtask instance, and
        /// it is enqueued straight to the short-term queue without any SNMP probe.
        /// </summary>
        protected override void GoDirect()
        {
            var subtaskInstanceDto = RouterAPIFacade.GetSubtaskInstance(Guid.Parse(TaskId));
            var subtask = new Subtask(TaskId, subtaskInstanceDto.DeviceId.ToString(), typeof(PrinterStatusMonitorSubTask).FullName, subtaskInstanceDto.DeviceId.ToString(), null);

            DefaultSettings = new DefaultSettings();

            Enqueue(subtask, SubtaskQueues.QueueName.ShortTerm);
        }

        /// <summary>
        /// PrnSttMonitorNRx is accepted only between 2 and 9. Receivers are built before senders
        /// because each sender takes its receiver's port, and port 0 lets the OS pick one.
        /// </summary>
        private void SetupReceivers()
        {
            string numOfReceivers = MCAgent.Program.ConfigProvider.GetConfig("PrnSttMonitorNRx");
            if (!string.IsNullOrEmpty(numOfReceivers) && int.TryParse(numOfReceivers, out int result) && 2 <= result && result < DefaultInterval)
            {
                m_numOfReceivers = result;
            }

            for (int i = 0; i < m_numOfReceivers; i++)
            {
                var ipV4Receiver = new Receiver(0, AddressFamily.InterNetwork);
                ipV4Receiver.StartReceiveMessage(ReceiveSnmpResponse);
                m_ipV4Receivers.Add(ipV4Receiver);
                s_logger.Debug("created ipv4 receiver with port: {0}", ipV4Receiver.SourcePort);
            }

            for (int i = 0; i < m_numOfReceivers; i++)
            {
                var ipV6Receiver = new Receiver(0, AddressFamily.InterNetworkV6);
                ipV6Receiver.StartReceiveMessage(ReceiveSnmpResponse);
                m_ipV6Receivers.Add(ipV6Receiver);
                s_logger.Debug("created ipv6 receiver with port: {0}", ipV6Receiver.SourcePort);
            }

            foreach (var ipV4Receiver in m_ipV4Receivers)
            {
                var ipV4Sender = new Sender(ipV4Receiver.SourcePort, AddressFamily.InterNetwork);
                m_ipV4Senders.Add(ipV4Sender);
                s_logger.Debug("created ipv4 sender with port: {0}", ipV4Receiver.SourcePort);
            }

            foreach (var ipV6Receiver in m_ipV6Receivers)
            {
                var ipV6Sender = new Sender(ipV6Receiver.SourcePort, AddressFamily.InterNetworkV6);
                m_ipV6Senders.Add(ipV6Sender);
                s_logger.Debug("created ipv6 sender with port: {0}", ipV6Receiver.SourcePort);
            }
        }

        /// <summary>
        /// Nulling the timers turns every later m_timer?. or m_scanTimer?. call in callbacks that
        /// are already running into a no-op.
        /// </summary>
        protected override void Stop()
        {
            m_stopped = true;

            m_timer?.Stop();
            m_timer = null;

            m_scanTimer?.Stop();
            m_scanTimer = null;

            foreach (var sender in m_ipV4Senders) { sender?.Stop(); }
            foreach (var sender in m_ipV6Senders) { sender?.Stop(); }
            foreach (var receiver in m_ipV4Receivers) { receiver?.Stop(); }
            foreach (var receiver in m_ipV6Receivers) { receiver?.Stop(); }
        }

        /// <summary>
        /// Reads the "interval" task config, a JSON string of minutes. On a fetch error or a
        /// non-integer value it falls back to 10. For example, "5" becomes 300000 ms.
        /// </summary>
        private void GetInterval()
        {
            string value = null;
            try
            {
                value = JsonConvert.DeserializeObject<string>(RouterAPIFacade.GetTaskConfig(Guid.Empty, "PrinterStatus", "interval"));
            }
            catch (Exception ex)
            {
                s_logger.Warn("failed to retrieve interval: {0}", ex.Message);
            }

            if (string.IsNullOrWhiteSpace(value) || !int.TryParse(value, out int result))
            {
                result = DefaultInterval;
            }

            s_logger.Info("status retrieve interval = {0} min.", result);
            m_interval = result * 60 * 1000;
        }

        /// <summary>
        /// Returns 0 as "not set" when the value is missing, unparsable or not positive;
        /// SetBaseGroup maps 0 to DefaultPPS.
        /// </summary>
        private int GetPPS()
        {
            string value = null;
            try
            {
                value = JsonConvert.DeserializeObject<string>(RouterAPIFacade.GetTaskConfig(Guid.Empty, "PrinterStatus", "pps"));
            }
            catch (Exception ex)
            {
                s_logger.Warn("failed to retrieve PPS: {0}", ex.Message);
            }

            if (string.IsNullOrWhiteSpace(value) || !int.TryParse(value, out int result) || result <= 0)
            {
                result = 0;
            }

            s_logger.Info("status retrieve = {0} packets per {1} ms.", result, SCAN_INTERVAL);
            return result;
        }

        /// <summary>
        /// Builds the settings only when none are loaded or the set is empty; GetPrivateMibSetting
        /// reads from it.
        /// </summary>
        private void GetPrivateMibs()
        {
            if (m_privateMibs == null || m_privateMibs.Count == 0)
            {
                m_privateMibs = new PrivateMibSettings();
            }

        }

        /// <summary>
        /// Runs on the cycle timer. If the previous scan is still sending, it stops the timer, and
        /// the end of that scan restarts it one minute later. If retries are still pending, it
        /// tries again in a minute.
        /// </summary>
        private void BeginRetrieve(object _source, ElapsedEventArgs _e)
        {
            s_logger.Info("start retrieve status from devices.");

            #region check if there is remaining subtask in queue
            lock (m_timerLocker)
            {
                if (!m_scanFinished)
                {
                    s_logger.Warn("status retrieving is now in progress. status moniter interval may be too short.");
                    m_timer?.Stop();
                    return;
                }

                if (m_delayedQueue != null && m_delayedQueue.Count != 0)
                {
                    s_logger.Warn("delayed queue is not empty. status moniter interval may be too short.");
                    s_logger.Info("retry after a minute later.");
                    if (m_timer != null)
                    {
                        m_timer.Stop();
                        m_timer.Interval = 1000 * 60;
                        m_timer.Start();
                    }
                    return;
                }
            }
            #endregion check if there is remaining subtask in queue

            ICollection<DeviceDTO> printerList;
            try
            {
                //retrieve available printers
                printerList = RouterAPIFacade.GetDevices("Printer");
            }
            catch (Exception ex)
            {
                s_logger.Warn("exception on RouterAPIFacade.GetDevices: {0}", ex.Message);
                return;
            }

            // GetInterval must run before SetBaseGroup, which spreads the printers over
            // m_interval.
            GetPrivateMibs();

            GetInterval();

            SetBaseGroup(printerList.Count);

            // caches default settings
            DefaultSettings = new DefaultSettings { };

            // task context initialization
            m_subtaskedAddrs = new HashSet<IPAddress>();
            m_skippedAddrs = new HashSet<IPAddress>();
            m_groupCounter = 0;

            lock (m_timerLocker)
            {
                // The next cycle is scheduled from now, before sending, so sending time counts
                // inside the interval.
                if (m_timer != null) { m_timer.Interval = m_interval; }
            }
            m_timerStart = DateTime.UtcNow;

            m_timer?.Start();

            try
            {
                //create Printers Map
                m_allPrintersMap = printerList.ToLookup(p => p.GetAddress().ToString(), p => p);

                // Simulation mode skips SNMP and enqueues each printer's IPv4 address directly,
                // pausing 5 to 7 seconds after every tenth printer. If this task still has
                // subtasks in the short-term queue, it retries in 30 seconds instead.
                if (Flagger.IsEnabled("simulation"))
                {
                    if (((Routing<AgentController>)Routing).FuncCall<SubtaskQueues.QueueName, string, int>("Task", "CountSubtasksInQueue", SubtaskQueues.QueueName.ShortTerm, TaskId) != 0)
                    {
                        lock (m_timerLocker)
                        {
                            if (m_timer != null) { m_timer.Interval = 30 * 1000; }
                        }
                        m_timer?.Start();
                        return;
                    }
                    var rand = new Random(Guid.NewGuid().GetHashCode());
                    int i = 0;
                    foreach (var printer in printerList)
                    {
                        i++;
                        if (i % DefaultInterval == 0)
                        {
                            Thread.Sleep(rand.Next(5000, 7000));
                        }
                        EnqueueSubtask(printer.IPv4Address);
                    }
                    return;
                }

                s_logger.Info("number of printers to retrieve status: {0}", printerList.Count);

                if (printerList.Count == 0)
                {
                    s_logger.Debug("no printers to retrieve status.");
                    return;
                }

                // Interlocked because scan-timer threads decrement the count concurrently.
                Interlocked.Exchange(ref m_scanCount, printerList.Count);
                m_scanFinished = false;

                m_delayedQueue = new DelayedQueue<RetrySetting>(RETRY_INTERVAL * 1000, delegate (RetrySetting setting)
                {
                    SendSNMPMessage(setting);
                });

                //create Printers group
                m_groupedPrinters = printerList
                    .Select((printer, index) => new { Index = index, Value = printer })
                    .GroupBy(x => x.Index / m_baseGroup)
                    .Select(groupItem => groupItem.Select(val => val.Value)).ToList();

                // The first group goes out at once. With a single group, the tick started next
                // finds an empty list, sends nothing and stops the timer.
                SendPacketByGroup();
                m_scanTimer?.Start();
            }
            catch (Exception ex)
            {
                s_logger.Warn("exception on timer process: {0}", ex.Message);
            }
        }

        private void SendPacketByGroup(object sender, ElapsedEventArgs e)
        {
            SendPacketByGroup();
        }

        /// <summary>
        /// An exhausted list yields an empty array rather than null. The tick that takes the last
        /// group stops the scan timer before sending.
        /// </summary>
        private void SendPacketByGroup()
        {
            int groupNum = ++m_groupCounter;
            s_logger.Debug("enter: {0}", groupNum);

            bool isFinal = false;
            IEnumerable<DeviceDTO> group;
            lock (m_groupedPrintersLocker)
            {
                group = m_groupedPrinters.FirstOrDefault() ?? new DeviceDTO[0];
                m_groupedPrinters.Remove(group);
                isFinal = m_groupedPrinters.Count == 0;
            }

            if (isFinal)
            {
                lock (m_timerLocker)
                {
                    m_scanTimer?.Stop();
                }
            }

            SendPacketsToPrinters(group);

            s_logger.Trace("leave: {0}, isLast = {1}", groupNum, isFinal);
        }

        /// <summary>
        /// Each printer decrements the countdown before any skip check, so the group holding the
        /// last printer always sees index 0. Printers outside their service period, judged in their
        /// own timezone, or reported sleeping or down get no probe and no subtask. A v1 community
        /// is preferred over v3. Printers with neither credential get a high-priority subtask
        /// immediately, without retries.
        /// </summary>
        private void SendPacketsToPrinters(IEnumerable<DeviceDTO> printers)
        {
            int index = -1;
            foreach (var printer in printers)
            {
                index = Interlocked.Decrement(ref m_scanCount);

                if (m_stopped) { continue; }

                bool inService = RouterAPIFacade.IsInServicePeriods(TZ.UtcToLocalTime(DateTime.UtcNow, printer.Timezone));
                if (!inService)
                {
                    continue;
                }

                DevStatus devStatus = RouterAPIFacade.GetDevicePowerState(printer.DeviceId);
                if (IsPowerDownOrSleep(devStatus))
                {
                    s_logger.Debug("skip send packet to {0} because power is {1}", printer.DeviceId, devStatus);
                    continue;
                }

                IPAddress ipAddress = printer.GetAddress();

                string Community = null;
                bool requireV3 = false;
                string snmpV1 = RouterAPIFacade.GetDeviceCredential(printer.DeviceId, "snmpv1", DeviceAuthInfoDto.AccessPrivilege.ReadOnly)?.AuthData;
                if (!string.IsNullOrEmpty(snmpV1))
                {
                    var snmpV1Credential = JsonConvert.DeserializeObject<SnmpV1CredentialDto>(snmpV1);
                    Community = snmpV1Credential.Community;
                    // The first v1 probe is a GetNext on sysObjectID; retries in SendSNMPMessage
                    // use Get.
                    SendMessage(ipAddress, MakeV1Message(snmpV1Credential.Community, OID_SysObjectId, new GetNextRequest()));
                }
                else
                {
                    string snmpV3 = RouterAPIFacade.GetDeviceCredential(printer.DeviceId, "snmpv3", DeviceAuthInfoDto.AccessPrivilege.ReadOnly)?.AuthData;
                    if (!string.IsNullOrEmpty(snmpV3))
                    {
                        requireV3 = true;
                        SendMessage(ipAddress, MakeV3GetEngineIdMessage());
                    }
                }

                if (Community != null || requireV3)
                {
                    m_delayedQueue.Enqueue(new RetrySetting(printer.DeviceId, ipAddress, Community, requireV3, RETRY_COUNT));
                }
                else
                {
                    s_logger.Debug("subtask {0}/{1} because no credentials", ipAddress, printer.DeviceId);
                    EnqueueSubtask(printer, SubtaskQueues.QueueName.HighPriority);
                }
            }

            // Only the last printer's group gets here. If BeginRetrieve found the scan busy and
            // stopped the timer, the next cycle is restarted one minute out.
            if (index == 0)
            {
                lock (m_timerLocker)
                {
                    m_scanFinished = true;
                    if (m_timer != null && !m_timer.Enabled)
                    {
                        s_logger.Info("status retrieve will be started after a minute.");
                        m_timer.Interval = 60 * 1000;
                        m_timer.Start();
                    }
                }
            }
        }

        /// <summary>
        /// Only Sleep and Down suppress probing; every other state, including unknown ones, is
        /// probed.
        /// </summary>
        private bool IsPowerDownOrSleep(DevStatus state)
        {
            switch (state)
            {
                case DevStatus.Sleep:
                case DevStatus.Down:
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>
        /// A no-response status from a scheduled run goes through PostSubtaskResult with false.
        /// Every other result, and every direct run, goes through SendSubtaskResult.
        /// </summary>
        private void PostSubtaskResult(Guid deviceId, DeviceStatusDTO status)
        {
            PrinterStatusDto statusDto = JsonConvert.DeserializeObject<PrinterStatusDto>(status.StatusJson);

            if (statusDto.Status == DevStatus.Noresponse && !IsDirect)
            {
                RouterAPIFacade.PostSubtaskResult(DeviceStatusDTO.HookerName, Guid.Parse(TaskId), deviceId, null,
                SubtaskInstanceDTO.TaskStatus.COMPLETED, JsonConvert.SerializeObject(status), false);
            }
            else
            {
                RouterAPIFacade.SendSubtaskResult(DeviceStatusDTO.HookerName, Guid.Parse(TaskId), deviceId, null,
                SubtaskInstanceDTO.TaskStatus.COMPLETED, JsonConvert.SerializeObject(status), IsDirect);
            }
        }

        /// <summary>
        /// Only successful results are posted; failures are only logged. It returns false in every
        /// case.
        /// </summary>
        protected override bool OnSubtaskEnd(SubtaskResult i_result, bool isLastSubtask)
        {
            s_logger.Debug("{0}: {1}", i_result.Target, i_result.Status);

            if (i_result.Status == SubtaskResult.StatusCode.Success)
            {
                PostSubtaskResult(Guid.Parse(i_result.Target), i_result.Result as DeviceStatusDTO);
            }

            return false;
        }

        /// <summary>
        /// Worked example: the cycle started 2 minutes ago and the new interval is 10 minutes, so
        /// the next run is now+8 min. That is later than now+1 min, giving 7 min + 1 min = 8 min,
        /// so the run keeps its time. If the next run falls within a minute, it is pushed to one
        /// minute from now. m_timerStart is not reset.
        /// </summary>
        public override void Update(string i_item)
        {
            if (i_item.ToLowerInvariant() == "interval")
            {
                s_logger.Info("change interval.");
                GetInterval();

                // Rescheduling Next Processing
                double interval;
                lock (m_timerLocker)
                {
                    m_timer?.Stop();
                    DateTime nextProcessTime = m_timerStart.AddMilliseconds(m_interval);
                    DateTime oneMinuteLater = DateTime.UtcNow.AddMinutes(1);

                    double timeSpan = (nextProcessTime <= oneMinuteLater) ? 0 : (nextProcessTime - oneMinuteLater).TotalMilliseconds;
                    interval = timeSpan + (1000 * 60); // a max. one minute to update set a time
                    if (m_timer != null) { m_timer.Interval = interval; }
                    m_timer?.Start();
                }

                s_logger.Info("reschedule timer: {0}", TimeSpan.FromMilliseconds(interval).ToString());
            }
        }

        /// <summary>
        /// The count is decremented first. Once it goes below zero the printer is treated as
        /// silent: it is reloaded and given a high-priority subtask. An address that already
        /// replied is not re-queued, which ends its retries, so the fallback only reaches addresses
        /// that never answered.
        /// </summary>
        private void SendSNMPMessage(RetrySetting setting)
        {
            if (--setting.Count < 0)
            {
                DeviceDTO printer = RouterAPIFacade.GetDevice(setting.DeviceId);
                EnqueueSubtask(printer, SubtaskQueues.QueueName.HighPriority);
                return;
            }

            lock (m_subtaskedAddrsLocker)
            {
                if (m_subtaskedAddrs.Contains(setting.IpAddress) || m_skippedAddrs.Contains(setting.IpAddress))
                {
                    s_logger.Debug("{0} is already sub-tasked, or not a printer.", setting.IpAddress);
                    return;
                }
            }

            if (setting.IsSnmpV1)
            {
                SendMessage(setting.IpAddress, MakeV1Message(setting.Community, OID_SysObjectId, new GetRequest()));
            }
            if (setting.IsSnmpV3)
            {
                SendMessage(setting.IpAddress, MakeV3GetEngineIdMessage());
            }
            if (0 <= setting.Count)
            {
                m_delayedQueue.Enqueue(setting);
            }
        }

        /// <summary>
        /// Round-robin over m_numOfReceivers senders, so the first call uses index 1. Both sender
        /// lists hold exactly that many entries.
        /// </summary>
        private void SendMessage(IPAddress target, byte[] message)
        {
            int index = 0;
            lock (m_senderIndexLocker)
            {
                m_senderIndex = ((m_senderIndex + 1) % m_numOfReceivers);
                index = m_senderIndex;
            }

            if (target.AddressFamily == AddressFamily.InterNetworkV6)
            {
                s_logger.Trace("send ipv6 message to {0} using sender[{1}]", target.ToString(), index);
                // The SNMP agent port (161 unless the SnmpPort setting names another).
                m_ipV6Senders[index].SendMessage(Selnevel.PelneNex.Protocol.Snmp.Constants.SNMP_PORT, target, message);
            }
            else
            {
                s_logger.Trace("send ipv4 message to {0} using sender[{1}]", target.ToString(), index);
                m_ipV4Senders[index].SendMessage(Selnevel.PelneNex.Protocol.Snmp.Constants.SNMP_PORT, target, message);
            }
        }

        /// <summary>
        /// The payload is never inspected; any datagram from an address counts as a reply. Task.Run
        /// keeps the receive callback from waiting on router calls.
        /// </summary>
        private void ReceiveSnmpResponse(IPAddress addr, byte[] data)
        {
            // do not wait any process and enqueue
            Task.Run(delegate () { EnqueueSubtask(addr, true); });
        }

        /// <summary>
        /// On the reply path, the set add deduplicates, so a second reply from the same address in
        /// a cycle is dropped. An address with no mapped printer enqueues nothing.
        /// </summary>
        internal void EnqueueSubtask(IPAddress addr, bool addToSubtaskedAddrs = false)
        {
            s_logger.Debug("enqueue {0}", addr.ToString());

            lock (m_subtaskedAddrsLocker)
            {
                if (addToSubtaskedAddrs && !m_subtaskedAddrs.Add(addr))
                {
                    s_logger.Debug("{0} is already subtasked.", addr.ToString());
                    return;
                }
            }

            foreach (var printer in GetPrintersWithAddress(addr))
            {
                EnqueueSubtask(printer, SubtaskQueues.QueueName.ShortTerm);
            }
        }

        /// <summary>
        /// The subtask is keyed by device ID, so two devices sharing an address get separate
        /// subtasks.
        /// </summary>
        internal void EnqueueSubtask(DeviceDTO printer, SubtaskQueues.QueueName queue)
        {
            var printerId = printer.DeviceId;
            var subtask = new Subtask(TaskId, printerId.ToString(), typeof(PrinterStatusMonitorSubTask).FullName, printerId.ToString(), null);

            s_logger.Debug("add {0}/{1} to subtask queue", printer.ProductName, printer.GetAddress());
            Enqueue(subtask, queue);
        }
        #region MakeMessage

        /// <summary>
        /// Builds a single var-bind with a Null value for the OID; the PDU passed in decides
        /// whether it is a Get or a GetNext.
        /// </summary>
        private static byte[] MakeV1Message(string community, uint[] oid, AbstractPdus pdu)
        {
            var snmpv1Message = new SnmpV1Message(community, Encoding.ASCII);
            snmpv1Message.RegisterPdu(pdu);
            snmpv1Message.AddVarBind(new Null(oid), out int _);
            return snmpv1Message.ToByteArray();
        }

        /// <summary>
        /// An unauthenticated discovery request with the reportable flag, so an SNMPv3 agent
        /// answers with a Report; any answer is enough to trigger the subtask.
        /// </summary>
        private static byte[] MakeV3GetEngineIdMessage()
        {
            SnmpV3UserBasedSecurityModel usm = SnmpV3UserBasedSecurityModel.GetProveInstance();

            var packet = new SnmpV3PlainFormatMessage(
                CreateMsgId(MSGID_FOR_ENGINEID_DISCOVERY), 484,
                (MsgFlags.ReportableNoAuthNoPriv), SecurityModel.UserbaseSecurityModel, usm.SecurityParameters,
                new byte[0], new byte[0]);

            var getreq = new GetRequest();
            packet.RegisterPdu(getreq);

            var snmpMessage = usm.ConvertFormat(packet);

            return snmpMessage.ToByteArray();
        }

        /// <summary>
        /// Worked example: engineBoots 1 and counter 3 give (1&lt;&lt;16)|3 = 65539. The counter
        /// wraps from 65535 back to 0, and the final mask keeps the ID non-negative.
        /// </summary>
        private static int CreateMsgId(int i_engineBoots)
        {
            int msgId = i_engineBoots << 16;
            int lowerCounter = m_msgIdLowerCounter & 0xFFFF;
            int value = (msgId | lowerCounter) & 0x7FFFFFFF;

            m_msgIdLowerCounter = (m_msgIdLowerCounter + 1) & 0xFFFF;

            return value;
        }
        #endregion

        /// <summary>
        /// Delegates to the PrivateMibSettings indexer; handling of an unknown vendorId is left to
        /// that class.
        /// </summary>
        public PrivateMibSetting GetPrivateMibSetting(int vendorId)
        {
            return m_privateMibs[vendorId];
        }

        /// <summary>
        /// An unknown address yields an empty lookup sequence. Any exception, such as a map not yet
        /// built before the first cycle, also returns an empty array.
        /// </summary>
        public ICollection<DeviceDTO> GetPrintersWithAddress(IPAddress addr)
        {
            try
            {
                return m_allPrintersMap[addr.ToString()].ToList();
            }
            catch
            {
                return new DeviceDTO[0];
            }
        }

        #region IDisposable Support
        private bool disposedValue = false;

        /// <summary>
        /// Releases the cycle timer, the retry queue and every socket once. Later calls do nothing
        /// because of disposedValue.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                if (disposing)
                {
                    m_timer?.Dispose();
                    m_delayedQueue?.Dispose();

                    foreach (var sender in m_ipV4Senders) { sender?.Dispose(); }
                    foreach (var sender in m_ipV6Senders) { sender?.Dispose(); }
                    foreach (var receiver in m_ipV4Receivers) { receiver?.Dispose(); }
                    foreach (var receiver in m_ipV6Receivers) { receiver?.Dispose(); }
                }

                disposedValue = true;
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        #endregion
    }
}
