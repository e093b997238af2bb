/*
 * Builds the JSON payload for a dashboard tasks panel by combining upcoming scheduled tasks and
 * live task instances that the current user may see. The user's region info is fetched once per
 * request and passed to the two CanAccess overloads, which filter each task. Scheduled tasks
 * become "Waiting" entries keyed by their next run date. Waiting or running instances become
 * "Running" entries keyed by their creation date. The merged list is sorted by start time before
 * serialization.
 */
using Selnevel.BRIDEMEX.MC.Commons.DbUtils;
using Selnevel.BRIDEMEX.MC.Dashboard.Model;
using Selnevel.BRIDEMEX.MC.DTO.MA;
using Selnevel.BRIDEMEX.MC.ManagerCore.Region;
using Selnevel.BRIDEMEX.MC.Node;
using Selnevel.BRIDEMEX.MC.Node.Model;
using Selnevel.BRIDEMEX.MC.TaskControl;
using Selnevel.BRIDEMEX.MC.TaskControl.Model;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using TC = Selnevel.BRIDEMEX.MC.TaskControl;
using MN = Selnevel.BRIDEMEX.MC.Node;

namespace Selnevel.BRIDEMEX.MC.Dashboard.TasksPanel
{
    public class TasksPanelDashboardDataSource : DashboardDataSource
    {
        public TasksPanelDashboardDataSource(string lang, string userName) : base(lang, userName)
        {
        }

        public override string GetData(DataSourceRequest request)
        {
            List<PlannedTask> tasks = new List<PlannedTask>();

            // Only scheduled tasks whose OwnerClass is a key of the English localized task-name
            // map are kept; this filter is not applied to running instances.
            List<string> owners = TaskControlProvider.GetL10NTaskNames("en").Keys.ToList();

            UserRegionDto userRegionDto;

            using (var p = new NodeProvider())
            {
                userRegionDto = p.GetUserRegionInfo(Username);
            }

            using (var tcProvider = new TC.TaskControlProvider())
            {
                // A task qualifies only if it is active and NextDate is set, not in the past (UTC)
                // and earlier than Expired.
                List<PlannedTask> scheduledTasks = tcProvider.GetTasks().Where(t => CanAccess(userRegionDto, t) && t.Active && t.NextDate != null && t.NextDate >= DateTime.UtcNow && t.NextDate < Expired &&
                owners.Contains(t.OwnerClass)).Select(t => new PlannedTask
                {
                    Name = t.Name,
                    OwnerClass = t.OwnerClass,
                    Status = "Waiting",
                    Start = t.NextDate.Value
                }).ToList();
                // Both WAITING and RUNNING instances are reported with the single status
                // "Running".
                List<PlannedTask> runningTasks = tcProvider.GetTaskInstances().Where(t =>
                (t.Status == DTO.MA.SubtaskInstanceDTO.TaskStatus.WAITING || t.Status == DTO.MA.SubtaskInstanceDTO.TaskStatus.RUNNING)
                && CanAccess(userRegionDto, t)).
                Select(t => new PlannedTask
                {
                    Name = t.Name,
                    OwnerClass = t.OwnerClass,
                    Status = "Running",
                    Start = t.CreatedDate
                }).ToList();

                tasks.AddRange(scheduledTasks);
                tasks.AddRange(runningTasks);
            }

            // OrderBy is a stable sort, so on equal Start values scheduled entries stay ahead of
            // running ones.
            return JsonConvert.SerializeObject(tasks.OrderBy(d => d.Start));

        }

        /// <summary>
        /// Node-type or node-targeted tasks are always visible; otherwise region rights decide,
        /// with a per-task provider call for the region ids when the task is not bound to any
        /// region.
        /// </summary>
        private bool CanAccess(UserRegionDto userRegionDto, ScheduledTask task)
        {
            if(task.Type == TC.Model.EditableTask.TaskType.Node ||
                task.Target == ScheduledTask.TaskTarget.Nodes ||
                task.Target == ScheduledTask.TaskTarget.AllNodes)
            {
                return true;
            }

            if (!task.AnyRegion)
            {
            
                using (var tcProvider = new TC.TaskControlProvider())
                {
                    return RegionUtils.CanEdit(userRegionDto, false, tcProvider.GetTaskRegionIds(task.TaskId));
                }
            }
            else
                return RegionUtils.CanEdit(userRegionDto, true);
        }

        /// <summary>
        /// Same rule as the scheduled-task overload, but region ids come from the instance's own
        /// Regions value.
        /// </summary>
        private bool CanAccess(UserRegionDto userRegionDto, TaskInstance task)
        {
            if (task.Type == TC.Model.EditableTask.TaskType.Node ||
                task.Target == ScheduledTask.TaskTarget.Nodes ||
                task.Target == ScheduledTask.TaskTarget.AllNodes)
            {
                return true;
            }

            var regions = RegionUtils.GetRegions(task.Regions);

            if (!regions.AnyRegion)
            {

                using (var tcProvider = new TC.TaskControlProvider())
                {
                    return RegionUtils.CanEdit(userRegionDto, false, regions.RegionIds);
                }
            }
            else
                return RegionUtils.CanEdit(userRegionDto, true);
        }

        /// <summary>
        /// Upper bound on NextDate in the scheduled-task filter: 1 January 3000.
        /// </summary>
        private static DateTime Expired = new DateTime(3000, 1, 1);

    }
}
