using System;
using System.Collections.Concurrent;
using System.Linq;
using Newtonsoft.Json;
using Selnevel.BRIDEMEX.MC.Agent.Task;
using Selnevel.BRIDEMEX.MC.DTO.MA;
using Selnevel.BRIDEMEX.MC.MCAgent.FileCache;
using Selnevel.BRIDEMEX.MC.MCAgent.TaskAPI;
using Selnevel.BRIDEMEX.MC.Plugin.Base.Agent.McTaskbase;
using Selnevel.BRIDEMEX.MC.Plugin.PrinterDcm.DTO.MA.DscMonitor;

namespace Selnevel.BRIDEMEX.MC.Plugin.PrinterDcm.Agent.DscMonitor
{
    /// <summary>
    /// The Manager's "DscMonitor" task: one DscMonitorSubTask per device compares the device's DCM
    /// settings with the masters (DCM files the subtasks' requests name), read once through the task's
    /// file cache.
    /// </summary>
    public class DscMonitorTask : ScheduleTaskbase
    {
        private DscMonitorTaskDto m_contents;
        private string[] m_ignorePathes;
        private readonly ConcurrentDictionary<Guid, DscMonitorRequest> m_requests = new ConcurrentDictionary<Guid, DscMonitorRequest>();
        private readonly ConcurrentDictionary<Guid, DscMaster> m_masters = new ConcurrentDictionary<Guid, DscMaster>();

        public FileCacheAction FileAction { get; set; }

        public override SubtaskQueues.QueueName BeforeEnqueueSubtask(Subtask subtask)
        {
            return SubtaskQueues.QueueName.LongTerm;
        }

        public override void BatchPrepare(string i_taskId, object i_instance)
        {
            base.BatchPrepare(i_taskId, i_instance);
            CommSettings = RouterAPIFacade.GetCommSettings();
            foreach (var subtask in RouterAPIFacade.GetSubtaskInstancesForBatch(Guid.Parse(TaskId)).Select(MapToSubTask).ToList())
            {
                AddBatchSubtask(Guid.Parse(subtask.Target), subtask);
            }
        }

        protected override string GetHookerName()
        {
            return DscMonitorTaskDto.OWNERCLASS;
        }

        protected override Subtask MapToSubTask(SubtaskInstanceDTO subtaskInstanceDto)
        {
            if (FileAction == null)
            {
                FileAction = FileCacheManager.GetFileCacheAction(TaskId);
            }
            var request = JsonConvert.DeserializeObject<DscMonitorSubtaskRequestDto>(subtaskInstanceDto.Contents);
            foreach (var r in request.Requests ?? Enumerable.Empty<DscMonitorRequest>())
            {
                m_requests[r.DcmId] = r;
            }
            return new Subtask(TaskId,
                subtaskInstanceDto.DeviceId.ToString(),
                typeof(DscMonitorSubTask).FullName,
                subtaskInstanceDto.DeviceId.ToString(),
                request,
                TaskAPIController.StatusToStatus(subtaskInstanceDto.Status));
        }

        protected override bool OnSubtaskEnd(SubtaskResult i_result, bool isLastSubtask)
        {
            if (isLastSubtask && FileAction != null)
            {
                FileAction.Delete();
                FileAction = null;
            }
            return base.OnSubtaskEnd(i_result, isLastSubtask);
        }

        public bool NeedRevise()
        {
            if (m_contents == null)
            {
                m_contents = JsonConvert.DeserializeObject<DscMonitorTaskDto>(RouterAPIFacade.GetTaskInstance(Guid.Parse(TaskId)).Contents);
            }
            return m_contents.NeedRevise;
        }

        /// <summary>
        /// The master of the DCM file; its commands are the settings sections its elements lie in.
        /// Null when no request names it or its data does not decrypt.
        /// </summary>
        public DscMaster GetMaster(Guid dcmId)
        {
            if (m_masters.TryGetValue(dcmId, out var cached))
            {
                return cached;
            }
            if (!m_requests.TryGetValue(dcmId, out var request))
            {
                return null;
            }
            var master = DscMaster.Create(dcmId, request.GetPass(), request.CommandCategory, GetData(request.FilePath));
            if (master == null)
            {
                return null;
            }
            master.Commands = master.XmlElements.Select(e => e.Path.Split('.')[0]).Distinct().ToList();
            return m_masters.GetOrAdd(dcmId, master);
        }

        public byte[] GetData(string path)
        {
            return FileAction.GetResource(path);
        }

        /// <summary>
        /// The setting paths the comparison skips, as the Manager's DscMonitor configuration lists them.
        /// </summary>
        public string[] GetIgnorePathes()
        {
            if (m_ignorePathes == null)
            {
                var json = RouterAPIFacade.GetTaskConfig(Guid.Parse(TaskId), DscMonitorTaskDto.OWNERCLASS, "IgnoreXmlPathes");
                m_ignorePathes = json == null ? new string[0] : JsonConvert.DeserializeObject<string[]>(json);
            }
            return m_ignorePathes;
        }
    }
}
