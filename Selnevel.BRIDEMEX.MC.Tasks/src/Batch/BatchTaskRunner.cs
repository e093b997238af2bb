/*
 * Runs a batch scheduled task, which is a tree of child tasks joined by "succeed" and "failed"
 * branches, and converts that tree between its stored forms. GoAsync starts Go on a background
 * task. Go creates the parent instance and, through CreateChildren, one child instance for each
 * unit. It then picks the managed target devices, adds per-device subtasks and notifies their
 * agents. It re-reads the instance at several points so that a cancel made meanwhile ends the run
 * as failed. StringifyTaskInstanceContents and CopyContentsForRecover walk the stored DTO tree and
 * hand each child to the runner named by its OwnerClass.
 */
namespace Selnevel.BRIDEMEX.MC.Tasks.Batch {
    using Selnevel.BRIDEMEX.MC.Commons;
    using Selnevel.BRIDEMEX.MC.Commons.ReflectionUtils;
    using Selnevel.BRIDEMEX.MC.DTO.MA;
    using Selnevel.BRIDEMEX.MC.ManagerCore.Region;
    using Selnevel.BRIDEMEX.MC.Node.Model;
    using Selnevel.BRIDEMEX.MC.TaskControl;
    using Selnevel.BRIDEMEX.MC.TaskControl.DBModel;
    using Selnevel.BRIDEMEX.MC.TaskControl.Model;
    using Newtonsoft.Json;
    using NLog;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Selnevel.BRIDEMEX.MC.Tasks.ScheduleTaskRunner;

    public class BatchTaskRunner : TaskRunner {
        /// <summary>
        /// Resolves the runner for a child unit from its OwnerClass, so each child is built,
        /// stringified and copied by its own runner type, and nested batches recurse through this
        /// class. Postfix is a const, so it is already set when this static initializer runs.
        /// </summary>
        private static readonly NamedInstanceFactory<TaskRunner> s_runnerFactory = new NamedInstanceFactory<TaskRunner>(Postfix);
        private static Logger s_logger = LogManager.GetCurrentClassLogger();
        private const string Postfix = "TaskRunner";
        private const string OwnerClassExit = "Exit Task";
        private const string OwnerClassErrorExit = "Error Exit Task";
        private const string TaskNameExit = "Exit batch task";
        private const string TaskNameErrorExit = "Error exit batch task";

        /// <summary>
        /// Returns once Go is queued. Go's result and any exception it throws are not passed back
        /// to the caller.
        /// </summary>
        public override void GoAsync(ScheduledTask i_task) {
            if (i_task.OwnerClass != "Batch") {
                throw new InvalidOperationException();
            }

            System.Threading.Tasks.Task.Factory.StartNew(() => this.Go(i_task));
        }

        /// <summary>
        /// The order matters: the parent instance is stored as NEW before its children are made,
        /// because each child is created with the parent's InstanceId.
        /// </summary>
        private void Go(ScheduledTask i_task) {
            s_logger.Info("start batch task: {0}", i_task.TaskId);
            IEnumerable<Guid> targetRegionIds;
            IEnumerable<Guid> targetDeviceIds = null;

            TaskInstance instance;
            string regions;
            using (TaskControlProvider provider = new TaskControlProvider()) {
                targetRegionIds = provider.GetTaskRegionIds(i_task.TaskId);
                // The same region string is stored on the parent and on every child instance made
                // by CreateChildren.
                regions = RegionUtils.GetRegionsStr(targetRegionIds, i_task.AnyRegion);

                instance = i_task.CreateTaskInstance(regions);
                instance.Status = SubtaskInstanceDTO.TaskStatus.NEW;
                provider.AddTaskInstance(instance);
            }

            // CreateChildren replaces instance.Contents with the tree of child instance ids, so
            // the update below stores that tree and not the schedule's unit list.
            instance = this.CreateChildren(i_task, instance, regions);

            using (TaskControlProvider provider = new TaskControlProvider()) {
                provider.UpdateTaskInstance(instance);
            }

            using (TaskControlProvider provider = new TaskControlProvider()) {
                IEnumerable<DeviceBase> devices = provider.GetTaskTargetDevices(i_task.TaskId);
                devices = RegionUtils.FilterTargetByRegionIds(i_task.AnyRegion, targetRegionIds, devices, d => targetRegionIds.Contains(d.RegionId))
                    .Where(d => d.State == DeviceBase.DeviceState.Managed);
                targetDeviceIds = devices?.Select(d => d.DeviceId);
            }

            // Devices left after the filter are those in the allowed regions and in the Managed
            // state. If none are left, the batch ends as FAIL.
            if (targetDeviceIds == null || !targetDeviceIds.Any()) {
                s_logger.Info("can not start task since no target devices : batchTask={0}", i_task.TaskId);
                this.CancelChildren(instance.InstanceId);
                CancelTask(instance, ScheduleTaskErrMsg.NoTargetDevice);
                return;
            }

            using (TaskControlProvider provider = new TaskControlProvider()) {
                // Re-read from the store because the instance may have been canceled while
                // children and devices were being set up.
                instance = provider.GetTaskInstance(instance.InstanceId);
                if (instance.Status == SubtaskInstanceDTO.TaskStatus.CANCELED) {
                    this.CancelChildren(instance.InstanceId);
                    CancelTask(instance, ScheduleTaskErrMsg.Canceled);
                    return;
                }

                List<Guid> activedAgents = provider.AddDeviceSubtaskInstances(
                        new SubtaskInstance { InstanceId = instance.InstanceId },
                        d => targetDeviceIds.Contains(d.DeviceId)).ToList();

                instance = provider.GetTaskInstance(instance.InstanceId);

                // A cancel can also arrive while subtasks are being added. Those subtasks already
                // exist here, so they are marked COMPLETED_FAILED before the parent ends.
                if (instance.Status == SubtaskInstanceDTO.TaskStatus.CANCELED) {
                    this.CancelChildren(instance.InstanceId);
                    IEnumerable<SubtaskInstanceEntity> entities = provider.GetSubtaskInstancesEntities(instance.InstanceId);
                    provider.BulkUpdateSubtaskInstancesByStatus(entities, SubtaskInstanceDTO.TaskStatus.COMPLETED_FAILED);

                    CancelTask(instance, ScheduleTaskErrMsg.Canceled);
                    return;
                }

                instance.Status = SubtaskInstanceDTO.TaskStatus.RUNNING;
                // CreatedDate is reset to the moment the batch enters RUNNING.
                instance.CreatedDate = DateTime.UtcNow;
                provider.UpdateTaskInstance(instance);

                if (activedAgents.Count != 0) {
                    // Both the owner class and the instance id are sent JSON-serialized, so the id
                    // arrives as a quoted string.
                    provider.AddAgentNotifications(activedAgents, "Task", "Start", JsonConvert.SerializeObject(instance.OwnerClass), JsonConvert.SerializeObject(instance.InstanceId.ToString()));
                } else {
                    s_logger.Info("can not start task since no agents actived : batchTask={0}", i_task.TaskId);
                    this.CancelChildren(instance.InstanceId);
                    IEnumerable<SubtaskInstanceEntity> entities = provider.GetSubtaskInstancesEntities(instance.InstanceId);
                    provider.BulkUpdateSubtaskInstancesByStatus(entities, SubtaskInstanceDTO.TaskStatus.COMPLETED_FAILED);
                    CancelTask(instance, ScheduleTaskErrMsg.NoTargetAgent);
                }
            }
        }

        /// <summary>
        /// For each child instance of the parent, marks all of its subtasks COMPLETED_FAILED and
        /// ends the child with the Canceled message, whatever reason the parent itself ends with.
        /// </summary>
        private void CancelChildren(Guid instanceId) {
            using (TaskControlProvider provider = new TaskControlProvider()) {
                foreach (var childInstanceId in provider.GetChildrenTaskInstance(instanceId).Select(c => c.InstanceId)) {
                    IEnumerable<SubtaskInstanceEntity> entities = provider.GetSubtaskInstancesEntities(childInstanceId);
                    provider.BulkUpdateSubtaskInstancesByStatus(entities, SubtaskInstanceDTO.TaskStatus.COMPLETED_FAILED);
                    provider.TaskEnded(childInstanceId, SubtaskInstanceDTO.TaskStatus.COMPLETED_FAILED, ScheduleTaskErrMsg.Canceled);
                }
            }
        }

        /// <summary>
        /// Changes the given instance in place and returns it. task.Contents must be a JSON array
        /// of units, each with a "task", a "unitType" and "succeed"/"failed" branches.
        /// </summary>
        private TaskInstance CreateChildren(ScheduledTask task, TaskInstance instance, string regions) {
            var units = JsonConvert.DeserializeObject<IList<BatchTaskUnit>>(task.Contents)
                .Select(t => MakeChildTaskInstances(t, task.TaskId, instance.InstanceId, regions)).ToList();

            instance.Contents = JsonConvert.SerializeObject(units);
            return instance;
        }

        /// <summary>
        /// Builds the stored node for one unit. A non-exit unit gets a real child instance from its
        /// runner, and its branches recurse with the same batch task id, parent id and regions.
        /// </summary>
        private static BatchTaskUnitDto MakeChildTaskInstances(
            BatchTaskUnit batchUnit, Guid batchScheduledTaskId, Guid parentTaskInstanceId, string regions) {
            var unit = new BatchTaskUnitDto {
                If = new List<BatchTaskUnitDto>(),
                Else = new List<BatchTaskUnitDto>(),
                UnitType = batchUnit.UnitType
            };
            // Exit units have no task. They get a fresh Guid that names no stored instance, and
            // their branches are dropped.
            if (batchUnit.UnitType == BatchTaskUnitDto.BatchUnitType.Exit ||
                batchUnit.UnitType == BatchTaskUnitDto.BatchUnitType.ExitWithError) {
                unit.TaskId = Guid.NewGuid();
                return unit;
            }
            unit.TaskId = s_runnerFactory.Create(batchUnit.ScheduledTask.OwnerClass).
                            MakeBatchTaskInstance(batchUnit.ScheduledTask, batchScheduledTaskId, parentTaskInstanceId, regions);

            // Empty placeholder nodes are skipped, so they never get a child instance and never
            // reach the stored tree.
            foreach (var node in batchUnit.If.Where(u => !IsEmptyNode(u))) {
                unit.If.Add(MakeChildTaskInstances(node, batchScheduledTaskId, parentTaskInstanceId, regions));
            }

            foreach (var node in batchUnit.Else.Where(u => !IsEmptyNode(u))) {
                unit.Else.Add(MakeChildTaskInstances(node, batchScheduledTaskId, parentTaskInstanceId, regions));
            }

            return unit;
        }

        /// <summary>
        /// Both conditions must hold: a NotSpecified node that still carries a ScheduledTask is
        /// kept.
        /// </summary>
        private static bool IsEmptyNode(BatchTaskUnit node) {
            return node.UnitType == BatchTaskUnitDto.BatchUnitType.NotSpecified &&
                   node.ScheduledTask == null;
        }

        /// <summary>
        /// Returns the contents unchanged when they are empty or the tree is not yet expanded.
        /// Otherwise it swaps each child id for the full child TaskInstance, whose own contents are
        /// stringified by its runner.
        /// </summary>
        public override string StringifyTaskInstanceContents(string contents) {
            if (string.IsNullOrEmpty(contents)) {
                return contents;
            }
            var batchUnits = JsonConvert.DeserializeObject<IList<BatchTaskUnitDto>>(contents);
            // A NotSpecified unit with Guid.Empty marks a tree whose children were never made, so
            // there are no instances to look up.
            if (ContainsEmptyTasks(batchUnits)) {
                return contents;
            }
            IEnumerable<BatchTaskInstanceUnit> units = null;
            using (var provider = new TaskControlProvider()) {
                // One provider serves the whole recursive walk, and ToList ends the walk before
                // the provider is disposed.
                units = batchUnits.Select(dto => GetChildTaskInstances(dto, provider)).ToList();
            }

            return JsonConvert.SerializeObject(units);
        }

        /// <summary>
        /// A null collection counts as empty. For contents "null" the top-level list is null, so
        /// the raw contents are returned. Null If or Else lists inside a unit are checked first and
        /// do not count.
        /// </summary>
        private static bool ContainsEmptyTasks(ICollection<BatchTaskUnitDto> units) {
            if (units != null) {
                return units.Any(u => (u.UnitType == BatchTaskUnitDto.BatchUnitType.NotSpecified &&
                                       u.TaskId == Guid.Empty) ||
                                      (u.If != null && ContainsEmptyTasks(u.If)) ||
                                      (u.Else != null && ContainsEmptyTasks(u.Else)));
            }

            return true;
        }

        private static BatchTaskInstanceUnit GetChildTaskInstances(BatchTaskUnitDto batchUnit, TaskControlProvider provider) {
            var unit = new BatchTaskInstanceUnit {
                If = new List<BatchTaskInstanceUnit>(),
                Else = new List<BatchTaskInstanceUnit>(),
                UnitType = batchUnit.UnitType
            };

            if (batchUnit.UnitType == BatchTaskUnitDto.BatchUnitType.Exit || batchUnit.UnitType == BatchTaskUnitDto.BatchUnitType.ExitWithError) {
                // Exit units point to no stored instance, so only their generated id is kept.
                unit.Task = new TaskInstance() { InstanceId = batchUnit.TaskId };
                return unit;
            }

            unit.Task = provider.GetTaskInstance(batchUnit.TaskId);
            var runner = s_runnerFactory.Create(unit.Task.OwnerClass);
            unit.Task.Contents = runner.StringifyTaskInstanceContents(unit.Task.Contents);

            foreach (var node in batchUnit.If) {
                unit.If.Add(GetChildTaskInstances(node, provider));
            }

            foreach (var node in batchUnit.Else) {
                unit.Else.Add(GetChildTaskInstances(node, provider));
            }

            return unit;
        }

        /// <summary>
        /// Turns the stored DTO tree back into the BatchTaskUnit shape that CreateChildren reads,
        /// so the batch can be scheduled again.
        /// </summary>
        public override string CopyContentsForRecover(string contents) {
            var units = JsonConvert.DeserializeObject<List<BatchTaskUnitDto>>(contents);
            return JsonConvert.SerializeObject(units.Select(this.CreateContentsForRecover).ToList());
        }

        private BatchTaskUnit CreateContentsForRecover(BatchTaskUnitDto dto) {
            var unit = new BatchTaskUnit {
                ScheduledTask = null,
                If = new List<BatchTaskUnit>(),
                Else = new List<BatchTaskUnit>(),
                UnitType = dto.UnitType
            };

            // Exit units get a stand-alone ScheduledTask with Guid.Empty and fixed owner class and
            // name.
            if (dto.UnitType == BatchTaskUnitDto.BatchUnitType.Exit || dto.UnitType == BatchTaskUnitDto.BatchUnitType.ExitWithError) {
                bool isExit = dto.UnitType == BatchTaskUnitDto.BatchUnitType.Exit;
                unit.ScheduledTask = new ScheduledTask() {
                    TaskId = Guid.Empty,
                    OwnerClass = isExit ? OwnerClassExit : OwnerClassErrorExit,
                    Name = isExit ? TaskNameExit : TaskNameErrorExit
                };
                return unit;
            }

            // The provider is disposed before the branches recurse, so each unit opens its own
            // provider. The rebuilt ScheduledTask keeps the default TaskId.
            using (var provider = new TaskControlProvider()) {
                TaskInstance subtaskInstance = provider.GetTaskInstance(dto.TaskId);
                unit.ScheduledTask = new ScheduledTask() {
                    OwnerClass = subtaskInstance.OwnerClass,
                    Name = subtaskInstance.Name,
                    Contents = s_runnerFactory.Create(subtaskInstance.OwnerClass).CopyContentsForRecover(subtaskInstance.Contents),
                };
            }

            foreach (var node in dto.If) {
                unit.If.Add(CreateContentsForRecover(node));
            }

            foreach (var node in dto.Else) {
                unit.Else.Add(CreateContentsForRecover(node));
            }

            return unit;
        }

        /// <summary>
        /// Ends the given instance as COMPLETED_FAILED with the message. The callers in Go run
        /// CancelChildren first.
        /// </summary>
        private static void CancelTask(TaskInstance instance, string message) {
            using (TaskControlProvider provider = new TaskControlProvider()) {
                provider.TaskEnded(instance.InstanceId, SubtaskInstanceDTO.TaskStatus.COMPLETED_FAILED, message);
            }
        }
    }
}
