/*
 * Turns a scheduled printer power task into one stored task instance with one subtask for each
 * distinct target device. The parent instance is saved before any subtasks, which then refer to
 * its InstanceId. Subtasks are inserted in batches, each batch through its own
 * TaskControlProvider.
 */
using Selnevel.BRIDEMEX.MC.TaskControl;
using Selnevel.BRIDEMEX.MC.TaskControl.Model;
using Selnevel.BRIDEMEX.MC.Tasks.ScheduleTaskRunner;
using System;
using System.Linq;
using Selnevel.BRIDEMEX.MC.Node.Model;

namespace Selnevel.BRIDEMEX.MC.Plugin.PrinterPlugin.Manager.Restart
{
    public class PrinterPowerTaskRunner : ScheduleTaskRunner
    {
        /// <summary>
        /// The value returned by GetOwnerKlass to identify this runner's schedule task model.
        /// </summary>
        private readonly string OWNER_CLASS = "PrinterPower"; //スケジュールタスクモデル・表示名
        public override Guid MakeBatchTaskInstance(ScheduledTask i_task, Guid i_batchTaskId, Guid i_batchTaskInstanceId,
                                                   string regions = "*")
        {
            // The instance id is fixed here, so the subtasks built below can point to it before
            // any of them is stored.
            var taskInstance = i_task.CreateTaskInstance(regions, i_batchTaskInstanceId);
            var allDevices= GetBatchTarget(i_batchTaskId, regions);
            using (var provider = new TaskControlProvider())
            {
                // The parent instance is stored first, in its own provider scope, before any
                // subtask that references it is inserted.
                provider.AddTaskInstance(taskInstance);
            }
            //一度に500台以上を処理できないので、100台ずつ処理。
            foreach (var dev in allDevices.DistinctByDeviceId().ToList().SliceIntoChunk(100))
            {
                // Every subtask copies the scheduled task's Contents unchanged. The Select is lazy
                // and is enumerated only by BulkAddSubtaskInstances.
                var subtasks = dev.Select(dev1 => new SubtaskInstance
                {
                    //Copy AgentId, DeviceId from device
                    AgentId = dev1.AgentId,
                    InstanceId = taskInstance.InstanceId,
                    DeviceId = dev1.DeviceId,
                    Contents = i_task.Contents
                });
                using (var provider = new TaskControlProvider())
                {
                    provider.BulkAddSubtaskInstances(subtasks);
                }
            }
            return taskInstance.InstanceId;
        }
        protected override string GetOwnerKlass()
        {
            return OWNER_CLASS;
        }
    }
}
