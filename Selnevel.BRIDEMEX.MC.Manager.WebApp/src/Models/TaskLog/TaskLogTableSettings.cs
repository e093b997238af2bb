/*
 * Builds the task log table and decides, for each task instance, whether the current user may edit
 * or view it. GetTaskLogs loads three things once: the owner-class-to-function map, the user's
 * disabled functions and the user's region info. It then wraps each instance from
 * TaskControlProvider with two flags. The first is a function check that blocks owner classes
 * mapped to a disabled function. The second is a region check that passes every non-device task
 * and otherwise compares the task's region list with the user's regions through RegionUtils.
 */
using Selnevel.BRIDEMEX.MC.Commons.DbUtils;
using static Selnevel.BRIDEMEX.MC.DTO.MA.SubtaskInstanceDTO;
using Selnevel.BRIDEMEX.MC.Manager.TableUtils;
using Selnevel.BRIDEMEX.MC.Manager.WebApp.Libraries;
using Selnevel.BRIDEMEX.MC.Manager.WebApp.Models.Widget.Api;
using Selnevel.BRIDEMEX.MC.Node;
using Selnevel.BRIDEMEX.MC.Node.Model;
using Selnevel.BRIDEMEX.MC.TaskControl;
using Selnevel.BRIDEMEX.MC.TaskControl.DBModel;
using Selnevel.BRIDEMEX.MC.TaskControl.Model;
using Selnevel.BRIDEMEX.MC.ManagerCore.Region;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Selnevel.BRIDEMEX.MC.Manager.WebApp.Models.TaskLog
{
    public class TaskLogTableSettings : TableSettings<Selnevel.BRIDEMEX.MC.Manager.WebApp.Models.TaskLog.TaskLog, TaskInstanceEntity>
    {
        /// <summary>
        /// Separator for the comma-separated region ids in TaskInstance.Regions.
        /// </summary>
        private static char[] SplitChars = new char[] { ',' };

        private IEnumerable<Selnevel.BRIDEMEX.MC.Manager.WebApp.Models.TaskLog.TaskLog> GetTaskLogs(TaskControlProvider provider, string logType, Query query)
        {
            // for user function disabled
            var map = TaskControlProvider.GetOwnerClassToFunctionMap();
            var disabled = Helper.DisabledFunctions(this.Username);

            UserRegionDto userRegionDto;
            // for user region
            using (NodeProvider nodeProvider = new NodeProvider())
            {
                userRegionDto = nodeProvider.GetUserRegionInfo(this.Username);
            }

            // A logType of "full" passes null to GetTaskInstances, and any other value passes 0.
            // The Select is deferred, so the flags are computed when the table enumerates rows,
            // using the region info fetched above after its provider is disposed.
            return provider.GetTaskInstances(logType == "full" ? (int?)null : 0, query)
                .Select(instance => new Models.TaskLog.TaskLog(
                    instance,
                    ValidateUserFunctions(map, disabled, instance.OwnerClass) && CanUserEdit(userRegionDto, instance),
                    ValidateUserFunctions(map, disabled, instance.OwnerClass) && CanUserView(userRegionDto, instance)));
        }

        /// <summary>
        /// An owner class missing from the map is allowed; with map {X: F} and F among the disabled
        /// functions, owner class X is refused.
        /// </summary>
        private bool ValidateUserFunctions(IDictionary<string, string> map, string[] disabled, string ownerClass)
        {
            if (map.ContainsKey(ownerClass) && disabled.Contains(map[ownerClass]))
            {
                return false;
            }
            return true;
        }

        public static bool CanUserView(UserRegionDto userRegionDto, TaskInstance task)
        {
            return CanUserEditOrView(userRegionDto, task, false);
        }

        public static bool CanUserEdit(UserRegionDto userRegionDto, TaskInstance task)
        {
            return CanUserEditOrView(userRegionDto, task, true);
        }

        private static bool CanUserEditOrView(UserRegionDto userRegionDto, TaskInstance task, bool canEdit)
        {
            if (task.Target != ScheduledTask.TaskTarget.Device)
            {
                return true;
            }

            // A user limited to specific regions can neither see nor edit a device task that lists
            // no regions.
            if (userRegionDto.IsRegionEnable && !userRegionDto.RegionInfo.IsAnyRegion && string.IsNullOrEmpty(task.Regions))
            {
                return false;
            }

            List<Guid> regionIds = null;
            bool isAnyRegion = false;

            // A Regions value of "*" marks the task as covering any region and leaves regionIds
            // null for RegionUtils.
            if (task.Regions == "*")
            {
                isAnyRegion = true;
            }
            else
            {
                // Regions is a comma-separated list of GUIDs, and empty entries are dropped. A
                // malformed id makes the Guid constructor throw, which fails the whole listing.
                // A null Regions is treated as an empty list.
                regionIds = (task.Regions ?? string.Empty).Split(SplitChars, StringSplitOptions.RemoveEmptyEntries).Select(s => new Guid(s)).ToList();
            }

            // The same parsed region data feeds RegionUtils.CanView for viewing and
            // RegionUtils.CanEdit for editing.
            if (!canEdit)
            {
                return RegionUtils.CanView(userRegionDto, isAnyRegion, regionIds);
            }
            return RegionUtils.CanEdit(userRegionDto, isAnyRegion, regionIds);
        }

        public TaskLogTableSettings(string Language, string logType) : base(Language, "base")
        {
            this.DataFrom<TaskControlProvider>(
                (query, provider) => this.GetTaskLogs(provider, logType, query), "");

            // Column lambdas read the TaskLog row, while each Query lambda names the
            // TaskInstanceEntity field used for filtering or sorting. The status and recovery
            // columns both read Status, and only status carries a Query, on the Status_ field.
            this.Table(
                this.Column<string>(TaskInstance => TaskInstance.Name, this.X("tasklog.name"), Query: Query<string>(TaskInstanceEntity => TaskInstanceEntity.Name)),
                this.Column<string>(TaskInstance => TaskInstance.OwnerClass, this.X("tasklog.ownerClass"), Query: Query<string>(TaskInstanceEntity => TaskInstanceEntity.OwnerClass), Id: "ownerClass"),
                this.Column<TaskStatus>(TaskInstance => TaskInstance.Status, this.X("tasklog.status"), sortable: true, Query: Query<string>(TaskInstanceEntity => TaskInstanceEntity.Status_), Id: "status"),
                this.Column<TaskStatus>(TaskInstance => TaskInstance.Status, this.X("tasklog.recovery"), sortable: true, Id: "recovery"),
                this.Column<Guid>(TaskInstance => TaskInstance.TaskId, this.X("tasklog.taskId"), Id: "taskId"),
                this.Column<Guid>(TaskInstance => TaskInstance.InstanceId, this.X("tasklog.instanceId")),
                this.Column<ScheduledTask.TaskTarget>(TaskInstance => TaskInstance.Target, this.X("tasklog.target"), Query: Query<string>(TaskInstanceEntity => TaskInstanceEntity.Target_), Id: "target"),
                this.Column<DateTime?>(TaskInstance => TaskInstance.EndedDate, this.X("tasklog.endedDate"), Query: Query<DateTime?>(TaskInstanceEntity => TaskInstanceEntity.EndedDate), Id: "localeDate"));
        }
    }
}
