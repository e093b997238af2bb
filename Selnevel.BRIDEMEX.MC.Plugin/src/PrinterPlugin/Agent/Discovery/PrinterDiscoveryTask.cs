using Selnevel.BRIDEMEX.MC.Agent.Task;
using Selnevel.BRIDEMEX.MC.Commons;
using Selnevel.BRIDEMEX.MC.DTO.MA;
using Selnevel.BRIDEMEX.MC.Plugin.Printer.Agent.Commons.Snmp;
using Selnevel.BRIDEMEX.MC.Plugin.PrinterPlugin.Dto.Ma;
using Selnevel.PelneNex.Protocol.Snmp.Smop;
using Newtonsoft.Json;
using NLog;
using System;
using System.Collections.Generic;
using System.Linq;
using static Selnevel.BRIDEMEX.MC.Agent.Task.SubtaskQueues;

namespace Selnevel.BRIDEMEX.MC.Plugin.PrinterPlugin.Agent.Discovery
{
    /// <summary>
    /// The task the Manager starts as "PrinterDiscovery": the agent's subtask instance carries its
    /// DiscoverySettingsDto; one PrinterDiscoverySubtask per address (hosts, addresses, ranges) is
    /// queued, then the end marker (empty target). Each found printer is posted to the
    /// "PrinterDiscovery" hooker with the scan progress (direct runs post the PrinterPostDto
    /// itself); the last post completes the subtask instance.
    /// </summary>
    public class PrinterDiscoveryTask : TaskBase
    {
        private static Logger s_logger = LogManager.GetCurrentClassLogger();

        private readonly object m_locker = new object();
        private PrivateMibSettings m_privateMibs;
        private Guid m_deviceId;
        private bool m_endMarkerEnded;
        private long m_scanTotal;
        private long m_scanProgress;
        private long m_discovered;

        /// <summary>
        /// The default SNMP credentials (v3 first) every address is probed with.
        /// </summary>
        public ICollection<SnmpParameters> SnmpParameters { get; private set; }

        public PrivateMibSetting GetPrivateMibSetting(int vendorId)
        {
            return m_privateMibs[vendorId];
        }

        protected override void Go()
        {
            System.Threading.Tasks.Task.Factory.StartNew(() => EnqueueSubtasks(RouterAPIFacade.GetSubtaskInstances(Guid.Parse(TaskId))?.FirstOrDefault()));
        }

        protected override void GoDirect()
        {
            EnqueueSubtasks(RouterAPIFacade.GetSubtaskInstance(Guid.Parse(TaskId)));
        }

        private void EnqueueSubtasks(SubtaskInstanceDTO i_instance)
        {
            try
            {
                if (i_instance == null)
                {
                    s_logger.Warn("no subtask for discovery task: {0}", TaskId);
                    EndTask();
                    return;
                }
                m_deviceId = i_instance.DeviceId;
                var commSettings = RouterAPIFacade.GetCommSettings();
                SnmpParameters = SnmpParams.GetDefaultSnmpParameters(commSettings.Timeout, commSettings.Retries);
                m_privateMibs = new PrivateMibSettings();

                // A direct discovery (the Manager's "discover") carries one address, not settings.
                var settings = i_instance.Contents?.TrimStart().StartsWith("{") == false ? new DiscoverySettingsDto { Hostnames = new[] { i_instance.Contents } }
                    : JsonConvert.DeserializeObject<DiscoverySettingsDto>(i_instance.Contents ?? "") ?? new DiscoverySettingsDto();
                var targets = GetTargets(settings).Distinct().ToList();
                m_scanTotal = targets.Count;
                s_logger.Info("discovery task {0}: {1} addresses", TaskId, m_scanTotal);
                foreach (var target in targets.Concat(new[] { string.Empty }))
                    Enqueue(new Subtask(TaskId, Guid.NewGuid().ToString(), typeof(PrinterDiscoverySubtask).FullName, target, null), QueueName.ShortTerm);
            }
            catch (Exception e)
            {
                s_logger.Error(e, "discovery task {0} failed to start.", TaskId);
                EndTask();
            }
        }

        private static IEnumerable<string> GetTargets(DiscoverySettingsDto i_settings)
        {
            foreach (var host in i_settings.Hostnames ?? new string[0])
            {
                var address = NetUtils.GetHostAddress(host);
                if (address != null)
                    yield return address.ToString();
            }
            foreach (var address in i_settings.IPv4Addresses ?? new long[0])
                yield return NetUtils.LongToIPv4Address(address).ToString();
            foreach (var range in i_settings.IPv4AddressRanges ?? new Selnevel.BRIDEMEX.MC.Commons.IPUtils.AddressRange[0])
            {
                for (long address = range.FromAddr; address <= range.ToAddr; address++)
                    yield return NetUtils.LongToIPv4Address(address).ToString();
            }
        }

        /// <summary>
        /// Counts and posts under the lock: the last to end (all addresses and the end marker)
        /// completes, after every printer's post.
        /// </summary>
        protected override bool OnSubtaskEnd(SubtaskResult i_result, bool isLastSubtask)
        {
            var printer = i_result.Result as PrinterPostDto;
            lock (m_locker)
            {
                if (string.IsNullOrEmpty(i_result.Target))
                    m_endMarkerEnded = true;
                else
                    m_scanProgress++;
                if (printer != null)
                    m_discovered++;
                bool last = m_endMarkerEnded && m_scanProgress == m_scanTotal;
                if (IsDirect)
                {
                    // The found printer completes it; with none found, the last end fails it.
                    if (printer != null)
                        RouterAPIFacade.PostSubtaskResult(DiscoveryResultDto.HookerName, Guid.Parse(TaskId), m_deviceId, null,
                            SubtaskInstanceDTO.TaskStatus.COMPLETED, JsonConvert.SerializeObject(printer), true);
                    else if (last && m_discovered == 0)
                        RouterAPIFacade.PostSubtaskResult(DiscoveryResultDto.HookerName, Guid.Parse(TaskId), m_deviceId, null,
                            SubtaskInstanceDTO.TaskStatus.COMPLETED_FAILED, null, true);
                }
                else if (printer != null || last)
                {
                    var progress = new DiscoveryResultDto
                    {
                        Discovered = m_discovered,
                        ScanTotal = m_scanTotal,
                        ScanProgress = m_scanProgress,
                        Printers = printer != null ? new List<PrinterPostDto> { printer } : new List<PrinterPostDto>()
                    };
                    RouterAPIFacade.PostSubtaskResult(DiscoveryResultDto.HookerName, Guid.Parse(TaskId), m_deviceId, null,
                        last ? SubtaskInstanceDTO.TaskStatus.COMPLETED : SubtaskInstanceDTO.TaskStatus.RUNNING, JsonConvert.SerializeObject(progress), false);
                }
                return last;
            }
        }
    }
}
