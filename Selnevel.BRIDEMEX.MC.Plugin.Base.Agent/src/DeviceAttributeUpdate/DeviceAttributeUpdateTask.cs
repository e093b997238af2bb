/*
 * Agent task that updates device attributes, either directly for a single subtask instance or on a
 * schedule through ScheduleTaskbase. For each device, the subtask type comes from a factory named
 * "AttributeUpdateSubtask", looked up by the device's type. Results are posted under the device
 * type joined to "AttributeUpdate": a device type D gives the hooker name D + "AttributeUpdate".
 * Starts are posted under the plain "AttributeUpdate".
 */
using Selnevel.BRIDEMEX.MC.Agent.Task;
using static Selnevel.BRIDEMEX.MC.Agent.Task.SubtaskQueues;
using Selnevel.BRIDEMEX.MC.Commons.ReflectionUtils;
using Selnevel.BRIDEMEX.MC.DTO.MA;
using Selnevel.BRIDEMEX.MC.Plugin.Base.Agent.McTaskbase;
using Newtonsoft.Json;
using System;

namespace Selnevel.BRIDEMEX.MC.Plugin.Base.Agent.DeviceAttributeUpdate
{
    public class DeviceAttributeUpdateTask : ScheduleTaskbase
    {
        private const string SubTaskName = "AttributeUpdateSubtask";
        private const string SubTaskHookerName = "AttributeUpdate";

        private static NamedInstanceFactory<SubtaskBase> s_factory = new NamedInstanceFactory<SubtaskBase>(SubTaskName);

        protected override string GetHookerName()
        {
            return SubTaskHookerName;
        }

        /// <summary>
        /// Replaces the base handler so the posted name carries the device type, fetching the
        /// device again for every result. AfterPostSubtaskResult is not called here.
        /// </summary>
        protected override bool OnSubtaskEnd(SubtaskResult i_result, bool isLastSubtask)
        {
            var status = (i_result.Status == SubtaskResult.StatusCode.Success) ? SubtaskInstanceDTO.TaskStatus.COMPLETED : NotSucceed(i_result.Status);

            var device = RouterAPIFacade.GetDevice(Guid.Parse(i_result.Target));
            RouterAPIFacade.PostSubtaskResult(device.DeviceType + GetHookerName(), Guid.Parse(i_result.TaskId), Guid.Parse(i_result.Target), null, status,
                JsonConvert.SerializeObject(i_result.Result), IsDirect);

            return IsLastSubtask(isLastSubtask);
        }

        /// <summary>
        /// In a direct run, a single subtask instance is fetched by this task's id; if there is
        /// none, the task ends. The subtask goes on the ShortTerm queue, so OnSubtaskStart posts no
        /// RUNNING status.
        /// </summary>
        protected override void GoDirect()
        {
            Logger.Info("start printer attribute update.");
            var subtaskInstance = RouterAPIFacade.GetSubtaskInstance(Guid.Parse(this.TaskId));
            CommSettings = RouterAPIFacade.GetCommSettings();

            if (subtaskInstance == null)
            {
                Logger.Error("subtaskInstance is null!");
                EndTask();
                return;
            }

            var device = RouterAPIFacade.GetDevice(subtaskInstance.DeviceId);
            var type = s_factory.TypeOf(device.DeviceType);

            var subtask = new Subtask(TaskId, subtaskInstance.DeviceId.ToString(), type.FullName, subtaskInstance.DeviceId.ToString(), null);
            Enqueue(subtask, QueueName.ShortTerm);
        }

        /// <summary>
        /// Builds the same subtask as GoDirect; the base class calls it for every scheduled subtask
        /// instance it enqueues.
        /// </summary>
        protected override Subtask MapToSubTask(SubtaskInstanceDTO subtaskInstanceDto)
        {
            var device = RouterAPIFacade.GetDevice(subtaskInstanceDto.DeviceId);
            var type = s_factory.TypeOf(device.DeviceType);

            return new Subtask(TaskId, subtaskInstanceDto.DeviceId.ToString(), type.FullName, subtaskInstanceDto.DeviceId.ToString(), null);
        }
    }
}
