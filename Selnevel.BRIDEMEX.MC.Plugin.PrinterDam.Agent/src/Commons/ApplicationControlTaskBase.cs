/*
 * Prepares a scheduled batch by turning each subtask instance the router holds for this task into
 * a Subtask bound to its device. After base preparation it loads the default communication
 * settings, fetches the instances for the task id, maps each one and registers it under the GUID
 * parsed from its Target. Derived classes supply the subtask class name and how the raw contents
 * string is deserialized.
 */
using Selnevel.BRIDEMEX.MC.Agent.Task;
using Selnevel.BRIDEMEX.MC.DTO.MA;
using Selnevel.BRIDEMEX.MC.Plugin.Base.Agent.McTaskbase;
using Selnevel.BRIDEMEX.MC.Plugin.Printer.Agent.Commons;
using System;
using System.Linq;

namespace Selnevel.BRIDEMEX.MC.Plugin.PrinterDam.Agent.Commons
{
    /// <summary>
    /// License/Application base task
    /// </summary>
    public abstract class ApplicationControlTaskBase : ScheduleTaskbase
    {
        protected abstract string SubtaskClassFullName { get; }

        protected abstract object DeserializeContents(string contents);

        public override void BatchPrepare(string i_taskId, object i_instance)
        {
            base.BatchPrepare(i_taskId, i_instance);

            CommSettings = DefaultSettings.GetDefaultCommSettings();

            // TaskId must be a GUID string; Guid.Parse throws FormatException otherwise, and the
            // same holds for each Target on the next lines.
            var instances = RouterAPIFacade.GetSubtaskInstancesForBatch(Guid.Parse(TaskId));
            foreach (var item in instances.Select(MapToSubTask))
            {
                AddBatchSubtask(Guid.Parse(item.Target), item);
            }
        }

        protected override Subtask MapToSubTask(SubtaskInstanceDTO subtaskInstanceDto)
        {
            var contents = DeserializeContents(subtaskInstanceDto.Contents);

            // The device id string is passed twice, and the contents are the object produced by
            // the derived DeserializeContents.
            return new Subtask(
                TaskId,
                subtaskInstanceDto.DeviceId.ToString(),
                this.SubtaskClassFullName,
                subtaskInstanceDto.DeviceId.ToString(),
                contents
            );
        }
    }
}
