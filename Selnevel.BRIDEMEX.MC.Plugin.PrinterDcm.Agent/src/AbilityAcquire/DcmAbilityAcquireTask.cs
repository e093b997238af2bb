/*
 * Schedules DCM ability acquisition by building DcmAbilityAcquireSubTask subtasks from subtask
 * instance records, passing the device id string as both the identifier and the target. GoDirect
 * first sets the default communication settings, which the subtask reads through its task. It then
 * enqueues the device's subtask on the short-term queue.
 */
using Selnevel.BRIDEMEX.MC.Agent.Task;
using Selnevel.BRIDEMEX.MC.DTO.MA;
using Selnevel.BRIDEMEX.MC.MCAgent.Poster;
using Selnevel.BRIDEMEX.MC.Plugin.Base.Agent.McTaskbase;
using Selnevel.BRIDEMEX.MC.Plugin.Printer.Agent.Commons;

namespace Selnevel.BRIDEMEX.MC.Plugin.PrinterDcm.Agent.AbilityAcquire
{
    public class DcmAbilityAcquireTask : ScheduleTaskbase
    {
        public DcmAbilityAcquireTask() : base()
        {
            DigestQueue.AddVerboseCategory("DcmAbilityAcquire");
        }

        protected override string GetHookerName()
        {
            return "DcmAbilityAcquire";
        }

        protected override Subtask MapToSubTask(SubtaskInstanceDTO subtaskInstanceDto)
        {
            // The subtask later parses its Target as a GUID, so the device id must keep its Guid
            // string form here.
            var subtask = new Subtask(TaskId, subtaskInstanceDto.DeviceId.ToString(), typeof(DcmAbilityAcquireSubTask).FullName,
                subtaskInstanceDto.DeviceId.ToString(), null);

            return subtask;
        }

        protected override void GoDirect()
        {
            CommSettings = DefaultSettings.GetDefaultCommSettings();

            var subtaskInstanceDto = RouterAPIFacade.GetSubtaskInstance(System.Guid.Parse(TaskId));

            // If no subtask instance exists for this task id, nothing is enqueued and the task
            // does no work.
            if (subtaskInstanceDto != null)
            {
                var deviceId = subtaskInstanceDto.DeviceId.ToString();
                var subtask = new Subtask(TaskId, deviceId, typeof(DcmAbilityAcquireSubTask).FullName, deviceId, null);

                Enqueue(subtask, SubtaskQueues.QueueName.ShortTerm);
            }
        }
    }
}
