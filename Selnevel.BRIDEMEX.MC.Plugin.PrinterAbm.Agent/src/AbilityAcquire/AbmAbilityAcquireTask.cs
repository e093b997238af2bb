/*
 * Schedules the ability-acquire check as one subtask for a device, run by
 * AbmAbilityAcquireSubTask. GoDirect loads the default communication settings before fetching the
 * subtask instance for this task id, so the subtask can read CommSettings. When no instance is
 * returned, nothing is queued. The subtask goes on the short-term queue, with the device id as
 * target and no contents.
 */
using System;
using Selnevel.BRIDEMEX.MC.Agent.Task;
using Selnevel.BRIDEMEX.MC.DTO.MA;
using Selnevel.BRIDEMEX.MC.MCAgent.Poster;
using Selnevel.BRIDEMEX.MC.Plugin.Base.Agent.McTaskbase;
using Selnevel.BRIDEMEX.MC.Plugin.Printer.Agent.Commons;

namespace Selnevel.BRIDEMEX.MC.Plugin.PrinterAbm.Agent.AbilityAcquire
{
    public class AbmAbilityAcquireTask : ScheduleTaskbase
    {
        public AbmAbilityAcquireTask()
        {
            // Uses the same string that GetHookerName returns.
            DigestQueue.AddVerboseCategory("AbmAbilityAcquire");
        }

        protected override string GetHookerName()
        {
            return "AbmAbilityAcquire";
        }

        protected override Subtask MapToSubTask(SubtaskInstanceDTO subtaskInstanceDto)
        {
            return new Subtask(TaskId, subtaskInstanceDto.DeviceId.ToString(),
                typeof(AbmAbilityAcquireSubTask).FullName, subtaskInstanceDto.DeviceId.ToString(), null);
        }

        protected override void GoDirect()
        {
            CommSettings = DefaultSettings.GetDefaultCommSettings();
            var instanceDTO = RouterAPIFacade.GetSubtaskInstance(Guid.Parse(TaskId));
            if (instanceDTO != null)
            {
                var target = instanceDTO.DeviceId.ToString();
                var subtask = new Subtask(TaskId, target, typeof(AbmAbilityAcquireSubTask).FullName, target, null);
                Enqueue(subtask, SubtaskQueues.QueueName.ShortTerm);
            }
        }
    }
}
