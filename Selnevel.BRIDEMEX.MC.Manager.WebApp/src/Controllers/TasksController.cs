/*
 * Serves the task HTTP API: reading, creating, updating, duplicating, cancelling and deleting
 * scheduled tasks, handling their targets and regions, and returning logged task and subtask
 * instances. Each action opens a short-lived TaskControlProvider or NodeProvider in a using block,
 * and often opens a fresh one per step rather than sharing one. Writes go through a shared chain
 * of checks: ModelState and null checks, ValidateUserFunctions against the user's disabled
 * functions, ValidateContents through a per-owner-class validator, then region rights via
 * ValidateUserRegion. Writes that touch targets run inside a provider transaction, and the audit
 * entry and RunTaskIfExecuteNow come only after it commits. Task contents pass through
 * JsonEncrypt, which encrypts them on the way out and merges them with stored contents on the way
 * in.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Web.Http;
using System.Web.Http.Controllers;
using Selnevel.BRIDEMEX.MC.Commons;
using Selnevel.BRIDEMEX.MC.Commons.CustomJsonConverter;
using Selnevel.BRIDEMEX.MC.Commons.DbUtils;
using Selnevel.BRIDEMEX.MC.Commons.ReflectionUtils;
using Selnevel.BRIDEMEX.MC.DTO.MA;
using Selnevel.BRIDEMEX.MC.Manager.WebApp.Libraries;
using Selnevel.BRIDEMEX.MC.Manager.WebApp.Models.Encrypt;
using JsonEncrypt = Selnevel.BRIDEMEX.MC.Manager.WebApp.Models.Encrypt.JsonEncrypt;
using Selnevel.BRIDEMEX.MC.Manager.WebApp.Models.Task;
using Selnevel.BRIDEMEX.MC.ManagerCore.Region;
using Selnevel.BRIDEMEX.MC.Node;
using Selnevel.BRIDEMEX.MC.Node.Model;
using Selnevel.BRIDEMEX.MC.Tasks;
using Selnevel.BRIDEMEX.MC.Tasks.Report;
using Selnevel.BRIDEMEX.MC.TaskControl;
using Selnevel.BRIDEMEX.MC.TaskControl.Model;
using Newtonsoft.Json;
using NLog;

namespace Selnevel.BRIDEMEX.MC.Manager.WebApp.Controllers
{
    /// <summary>
    /// Handles every task route under api/v1/tasks; McWebApiException thrown by an action carries
    /// the HTTP status the client receives.
    /// </summary>
    [McWebApiHandleError]
    [RoutePrefix("api/v1/tasks")]
    public class TasksController : ApiController
    {
        private static Logger s_logger = LogManager.GetCurrentClassLogger();
        private const string TaskRunnerClassPostfix = "TaskRunner";
        private const string InvalidRecurrenceMsg = "Invalid Recurrence";
        /// <summary>
        /// Builds TaskRunner instances by owner-class name with the "TaskRunner" postfix;
        /// GetTaskRunner treats a name it does not know as having no runner.
        /// </summary>
        private static NamedInstanceFactory<TaskRunner> s_taskRunnerFactory
            = new NamedInstanceFactory<TaskRunner>(TaskRunnerClassPostfix);
        private const string TaskContentsValidatorPostfix = "TaskContentsValidator";
        /// <summary>
        /// Validators keyed the same way with the "TaskContentsValidator" postfix; only owner
        /// classes listed in Names get their contents checked.
        /// </summary>
        private static NamedInstanceFactory<ITaskContentsValidator> s_taskContentsValidators
            = new NamedInstanceFactory<ITaskContentsValidator>(TaskContentsValidatorPostfix);
        /// <summary>
        /// Loaded once, when the type initializes, from every *.reports.json file under
        /// resource/tasks/reports in the app base directory; later edits to those files are not
        /// seen until the app restarts.
        /// </summary>
        internal static ICollection<ReportTaskReportDef> ReportTaskReports
            = JsonHelper.FromFilesMultiple<ReportTaskReportDef>(
                Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "resource", "tasks", "reports"),
                "*.reports.json").ToList();

        #region task instance api
        [HttpGet]
        [Route("task/{instanceId}")]
        [Authorize(Roles = "CCA")]
        public TaskInstanceDTO GetTaskInstance(Guid instanceId)
        {
            using (var provider = new TaskControlProvider())
            {
                // A missing instance gives null from the ?. chain and becomes a 404 on the next
                // line.
                var task = provider.GetTaskInstance(instanceId)?.ToDto();
                if (task == null) throw new McWebApiException(HttpStatusCode.NotFound);
                return task;
            }
        }

        [HttpGet]
        [Route("config/{klass}/{instanceId}/{name}/{*extra}")]
        [Authorize(Roles = "CCA")]
        public string GetTaskConfig(string klass, string instanceId, string name, string extra)
        {
            // The catch-all segment is split on '/', so extra "a/b" becomes ["a","b"]; a blank or
            // absent tail is passed as null rather than an empty array.
            var array = string.IsNullOrWhiteSpace(extra) ? null : extra.Split('/');
            return TaskControlProvider.GetTaskConfig(klass, instanceId, name, array) ??
                    throw new McWebApiException(HttpStatusCode.NotFound);
        }

        [HttpGet]
        [Route("directsubtask/{instanceId}")]
        [Authorize(Roles = "Admin, Manager, CCA")]
        public SubtaskInstanceDTO GetDirectSubtaskInstance(Guid instanceId)
        {
            using (var provider = new TaskControlProvider())
            {
                var task = provider.GetDirectSubtaskInstance(instanceId)?.ToDto();
                if (task == null) throw new McWebApiException(HttpStatusCode.NotFound);
                return task;
            }
        }

        [HttpGet]
        [Route("subtask/{instanceId}/{agentId}")]
        [Authorize(Roles = "CCA")]
        public List<SubtaskInstanceDTO> GetSubtaskInstances(Guid instanceId, Guid agentId)
        {
            using (var provider = new TaskControlProvider())
            {
                // Each item goes through ?.ToDto(), so a null entry from the provider stays null
                // in the returned list instead of throwing.
                return provider.GetSubtaskInstances(instanceId, agentId)
                    .Select(i => i?.ToDto()).ToList();
            }
        }

        [HttpPost]
        [Route("subtask")]
        [Authorize(Roles = "CCA")]
        public HttpResponseMessage PostSubtaskResult([FromBody] SubtaskInstanceDTO result)
        {
            // A null body is accepted and answered with 200 without touching any subtask.
            if (result != null)
            {
                s_logger.Debug("{0} for {1} from {2}", result.Hooker, result.DeviceId, result.AgentId);
                try
                {
                    if (result.IsDirect) DirectHook(result);
                    else Hook(result);
                }
                catch (Exception ex)
                {
                    // Any failure while hooking, whether direct or regular, becomes a 400 whose
                    // message is the full exception text.
                    throw new McWebApiException(HttpStatusCode.BadRequest, ex.ToString());
                }
            }
            return new HttpResponseMessage(HttpStatusCode.OK);
        }

        [HttpGet]
        [Route("subtask/count/{instanceId}")]
        [Authorize(Roles = "Admin, Manager, API")]
        public IDictionary<SubtaskInstanceDTO.TaskStatus, int> CountSubtasksByStatus(Guid instanceId)
        {
            using (var provider = new TaskControlProvider())
            {
                return provider.CountSubtasksByStatus(instanceId);
            }
        }

        private void Hook(SubtaskInstanceDTO dto)
        {
            // A COMPLETED report with an empty result skips the result hook; it is stamped with
            // the UTC end time and saved as sent.
            if (dto.Status == SubtaskInstanceDTO.TaskStatus.COMPLETED
                && string.IsNullOrWhiteSpace(dto.Result))
            {
                using (var provider = new TaskControlProvider())
                {
                    dto.EndedDate = DateTime.UtcNow;
                    provider.UpdateSubtaskInstance(dto);
                }
                return;
            }

            // The static hook yields the subtask to store; when it gives null nothing is saved.
            var hooked = TaskControlProvider.HookSubtaskInstanceResult(dto);
            if (hooked != null)
            {
                if (hooked.Status == SubtaskInstanceDTO.TaskStatus.COMPLETED)
                {
                    // Only a hooked result whose status is COMPLETED gets an end time; other
                    // statuses are saved without one.
                    hooked.EndedDate = DateTime.UtcNow;
                }
                using (var provider = new TaskControlProvider())
                {
                    provider.UpdateSubtaskInstance(hooked);
                }
            }
        }

        private void DirectHook(SubtaskInstanceDTO dto)
        {
                // The using covers the whole if/else, so one provider serves either branch; a null
                // from the direct hook deletes the direct subtask instance by the incoming
                // InstanceId instead of updating it.
                var hooked = TaskControlProvider.HookDirectSubtaskInstanceResult(dto);
                using (var provider = new TaskControlProvider())
                if (hooked != null)
                {
                    provider.UpdateDirectSubtaskInstance(hooked);
                }
                else
                {
                    provider.DeleteDirectSubtaskInstance(dto.InstanceId);
                }
        }

        #endregion

        #region scheduled tasks

        [Authorize(Roles = "Admin, Manager, User, API")]
        [HttpGet]
        [Route("scheduled")]
        public ICollection<ScheduledTask> GetScheduledTasks([FromUri] string ownerClass = null)
        {
            using (var taskControlProvider = new TaskControlProvider())
            {
                // A blank ownerClass returns all tasks; otherwise only tasks whose OwnerClass
                // matches exactly, with case counted.
                return string.IsNullOrWhiteSpace(ownerClass)
                    ? taskControlProvider.GetTasks().ToList()
                    : taskControlProvider.GetTasks().Where(t => t.OwnerClass == ownerClass).ToList();
            }
        }

        [Authorize(Roles = "Admin, Manager, User, API")]
        [HttpGet]
        [Route("scheduled/{taskId}")]
        public ScheduledTaskAndRegionIdsDto GetScheduledTask(Guid taskId)
        {
            ScheduledTask scheduledTask = null;
            using (var taskControlProvider = new TaskControlProvider())
            {
                // The task is read in its own provider scope so a missing task can give 404 before
                // any region lookup.
                scheduledTask = taskControlProvider.GetTask(taskId);

            }
            if (scheduledTask == null) throw new McWebApiException(HttpStatusCode.NotFound);
            var regionIds = new List<Guid>();
            // Stored region ids are read only for region-bound tasks; an AnyRegion task keeps the
            // empty list, and a null from GetTaskRegionIds leaves regionIds null.
            if (!scheduledTask.AnyRegion)
            {
                using (var taskControlProvider = new TaskControlProvider())
                {
                    regionIds = taskControlProvider.GetTaskRegionIds(taskId)?.ToList();
                }
            }
            // Runs after the 404 check, so a task that exists but is out of the user's function or
            // region scope gives 403, not 404.
            ValidateAccessRights(scheduledTask, regionIds);

            var encrypt = new JsonEncrypt(scheduledTask.Contents);
            // Contents go out encrypted only when JsonEncrypt can parse them and reports that
            // encryption is needed; otherwise they are returned as stored.
            if (encrypt.CanParse() && encrypt.NeedEncrypt())
            {
                scheduledTask.Contents = encrypt.Encrypt();
            }

            return new ScheduledTaskAndRegionIdsDto(scheduledTask, regionIds);
        }

        [Authorize(Roles = "Admin, Manager, API")]
        [HttpPost]
        [Route("scheduled")]
        [ScheduledTaskFilter]
        public ScheduledTask CreateScheduledTask([FromBody] ScheduledTask task)
        {
            if (!ModelState.IsValid) throw new McWebApiException(HttpStatusCode.BadRequest);
            if (task == null) throw new McWebApiException(HttpStatusCode.BadRequest);
            // The function check runs before contents validation, so a user with the owner class's
            // function disabled gets 403 before contents are looked at.
            ValidateUserFunctions(task.OwnerClass);
            ValidateContents(task.OwnerClass, task.Contents);

            ScheduledTask addedTask;
            using (var taskControlProvider = new TaskControlProvider())
            {
                // The helper turns a null result or a caught data error into a 500, so addedTask
                // is never null past this line.
                addedTask = CreateScheduledTask(task, taskControlProvider);
                Helper.AddAudit(Helper.GetClientAddress(Request), User, "Task", "CreateTask", "base", "audit.task.create", new List<string> { addedTask.TaskId.ToString() });

                // Runs inside the same provider scope after the audit, so only a stored task can
                // be started at once.
                taskControlProvider.RunTaskIfExecuteNow(addedTask.TaskId);
            }
            return addedTask;
        }

        [Authorize(Roles = "Admin, Manager, API")]
        [HttpPost]
        [Route("scheduledwithtargets")]
        [ScheduledTaskWithTargetsFilter]
        public ScheduledTask CreateScheduledTaskWithTargets([FromBody] ScheduledTaskWithTargetsAndRegionsDto taskWithTargets)
        {
            if (!ModelState.IsValid) throw new McWebApiException(HttpStatusCode.BadRequest);
            if (taskWithTargets == null
                || taskWithTargets.ScheduledTaskAndTargets == null
                || taskWithTargets.ScheduledTaskAndTargets.ScheduledTask == null
                || taskWithTargets.ScheduledTaskAndTargets.Targets == null)
                throw new McWebApiException(HttpStatusCode.BadRequest);

            // A Guid.Empty among the region ids stands for all regions and switches the task to
            // AnyRegion before access rights are checked.
            if (taskWithTargets.RegionIds != null
                && taskWithTargets.RegionIds.Contains(Guid.Empty))
            {
                taskWithTargets.ScheduledTaskAndTargets.ScheduledTask.AnyRegion = true;
            }

            // Region rights are checked against the ids from the request body, since the task is
            // not stored yet.
            ValidateAccessRights(taskWithTargets.ScheduledTaskAndTargets.ScheduledTask, taskWithTargets.RegionIds?.ToList());
            ValidateContents(taskWithTargets.ScheduledTaskAndTargets.ScheduledTask.OwnerClass, taskWithTargets.ScheduledTaskAndTargets.ScheduledTask.Contents);

            ScheduledTask addedTask;
            using (var taskControlProvider = new TaskControlProvider())
            {
                using (var tran = taskControlProvider.BeginTransaction())
                {
                    try
                    {
                        addedTask = CreateScheduledTask(taskWithTargets.ScheduledTaskAndTargets.ScheduledTask, taskControlProvider);
                        // SetTaskTargets returns the task again; a null here is reported as an
                        // invalid recurrence, and the throw rolls back the task just added.
                        addedTask = taskControlProvider.SetTaskTargets(
                            addedTask.TaskId,
                            taskWithTargets.ScheduledTaskAndTargets.Targets);
                        if (addedTask == null) throw new McWebApiException(HttpStatusCode.BadRequest, InvalidRecurrenceMsg);
                        // An AnyRegion task gets a null region list, so no specific region rows
                        // are written for it.
                        if (addedTask.AnyRegion) taskWithTargets.RegionIds = null;
                        taskControlProvider.UpdateScheduledTasksRegions(addedTask.TaskId, taskWithTargets.RegionIds?.ToList());
                        tran.Commit();
                    }
                    catch (Exception ex)
                    {
                        tran.Rollback();
                        // After rollback, McWebApiExceptions keep their own status and message;
                        // every other error becomes a plain 400.
                        if (ex is McWebApiException) throw;
                        throw new McWebApiException(HttpStatusCode.BadRequest);
                    }
                }

                // Audit and immediate run happen only after commit, so a rolled-back task is
                // neither audited nor started.
                Helper.AddAudit(Helper.GetClientAddress(Request), User, "Task", "CreateTask", "base", "audit.task.create", new List<string> { addedTask.TaskId.ToString() });
                taskControlProvider.RunTaskIfExecuteNow(addedTask.TaskId);
                return addedTask;
            }
        }

        /// <summary>
        /// Adds the task through the caller's provider so it can join the caller's transaction; a
        /// null result or one of the two caught data errors is logged and becomes a 500, and any
        /// other exception propagates unchanged.
        /// </summary>
        private ScheduledTask CreateScheduledTask(ScheduledTask task, TaskControlProvider provider)
        {
            try
            {
                var scheduledTask = provider.AddTask(task);
                if (scheduledTask != null) return scheduledTask;
            }
            catch (InvalidOperationException ioe)
            {
                s_logger.Error("CreateScheduledTask InvalidOperationException: {0}", ioe.Message);
            }
            catch (System.Data.Entity.Validation.DbEntityValidationException dbe)
            {
                s_logger.Error("CreateScheduledTask DbEntityValidationException: {0}", dbe.Message);
            }
            throw new McWebApiException(HttpStatusCode.InternalServerError);
        }

        [Authorize(Roles = "Admin, Manager, API")]
        [HttpPost]
        [Route("scheduled/{taskId}")]
        [ScheduledTaskFilter]
        public ScheduledTask UpdateScheduledTask(Guid taskId, [FromBody] ScheduledTask task)
        {
            if (!ModelState.IsValid) throw new McWebApiException(HttpStatusCode.BadRequest);
            // The route id must equal the body's TaskId; a mismatch or a missing body gives 400.
            if (task == null || taskId != task.TaskId) throw new McWebApiException(HttpStatusCode.BadRequest);
            ValidateUserFunctions(task.OwnerClass);
            ValidateContents(task.OwnerClass, task.Contents);
            ScheduledTask updated;
            using (var taskControlProvider = new TaskControlProvider())
            {
                // The helper loads the stored task, checks rights on it, refuses an OwnerClass
                // change and merges encrypted contents before saving.
                updated = UpdateScheduledTask(task, taskControlProvider);
                Helper.AddAudit(Helper.GetClientAddress(Request), User, "Task", "UpdateTask", "base", "audit.task.update", new List<string> { updated.TaskId.ToString() });

                taskControlProvider.RunTaskIfExecuteNow(updated.TaskId);
            }
            return updated;
        }

        [Authorize(Roles = "Admin, Manager, API")]
        [HttpPost]
        [Route("scheduledwithtargets/{taskId}")]
        [ScheduledTaskWithTargetsFilter]
        public void UpdateScheduledTaskWithTargets(Guid taskId, [FromBody] ScheduledTaskWithTargetsAndRegionsDto taskWithTargets)
        {
            TaskInstance task;
            using (var taskControlProvider = new TaskControlProvider())
            {
                // The id is first looked up as a task instance; if one matches, the request is
                // handled as a new scheduled task built from that instance rather than as an
                // update.
                task = taskControlProvider.GetTaskInstance(taskId);
            }
            if (task != null)
            {
                ValidateInstanceAccessRights(task);
                // Reads taskWithTargets before the null and ModelState checks below, which only
                // run on the update path.
                var encrypt = new JsonEncrypt(taskWithTargets.ScheduledTaskAndTargets.ScheduledTask.Contents);
                if (encrypt.CanParse() && encrypt.NeedEncrypt())
                {
                    // Contents that need encryption are merged with the logged instance's stored
                    // contents before creating the new task.
                    taskWithTargets.ScheduledTaskAndTargets.ScheduledTask.Contents = encrypt.MergeContent(task.Contents, true);
                }

                // A fresh id is assigned so the create path stores a new task and does not collide
                // with the instance id.
                taskWithTargets.ScheduledTaskAndTargets.ScheduledTask.TaskId = Guid.NewGuid();
                // The create method repeats the ModelState, null, access and contents checks, then
                // commits, audits and may run the new task.
                CreateScheduledTaskWithTargets(taskWithTargets);
                return;
            }

            if (!ModelState.IsValid) throw new McWebApiException(HttpStatusCode.BadRequest);
            // On the update path the body's TaskId must match the route id, as in
            // UpdateScheduledTask.
            if (taskWithTargets == null
                || taskWithTargets.ScheduledTaskAndTargets == null
                || taskWithTargets.ScheduledTaskAndTargets.ScheduledTask == null
                || taskWithTargets.ScheduledTaskAndTargets.Targets == null
                || taskWithTargets.ScheduledTaskAndTargets.ScheduledTask.TaskId != taskId)
                throw new McWebApiException(HttpStatusCode.BadRequest);
            ValidateAccessRights(taskWithTargets.ScheduledTaskAndTargets.ScheduledTask, taskWithTargets.RegionIds?.ToList());
            ValidateContents(taskWithTargets.ScheduledTaskAndTargets.ScheduledTask.OwnerClass, taskWithTargets.ScheduledTaskAndTargets.ScheduledTask.Contents);
            using (var taskControlProvider = new TaskControlProvider())
            {
                ScheduledTask updated;
                using (var tran = taskControlProvider.BeginTransaction())
                {
                    try
                    {
                        // Uses the transaction's provider so the task update, targets and regions
                        // commit or roll back together.
                        updated = UpdateScheduledTask(taskWithTargets.ScheduledTaskAndTargets.ScheduledTask, taskControlProvider);
                        updated = taskControlProvider.SetTaskTargets(
                            updated.TaskId,
                            taskWithTargets.ScheduledTaskAndTargets.Targets);
                        if (updated == null) throw new McWebApiException(HttpStatusCode.BadRequest, InvalidRecurrenceMsg);
                        // As on create, an AnyRegion task stores no specific region ids.
                        if (updated.AnyRegion) taskWithTargets.RegionIds = null;
                        taskControlProvider.UpdateScheduledTasksRegions(updated.TaskId, taskWithTargets.RegionIds?.ToList());
                        tran.Commit();
                    }
                    catch (Exception ex)
                    {
                        tran.Rollback();
                        // Rolls back, then keeps the status of McWebApiExceptions such as the 404
                        // or 403 from the update helper; other errors become 400.
                        if (ex is McWebApiException) throw;
                        throw new McWebApiException(HttpStatusCode.BadRequest);
                    }
                }

                Helper.AddAudit(Helper.GetClientAddress(Request), User, "Task", "UpdateTask", "base", "audit.task.update", new List<string> { updated.TaskId.ToString() });

                taskControlProvider.RunTaskIfExecuteNow(updated.TaskId);
            }
        }

        /// <summary>
        /// Works on the caller's provider so the caller can wrap it in a transaction; it returns a
        /// non-null task or throws.
        /// </summary>
        private ScheduledTask UpdateScheduledTask(ScheduledTask task, TaskControlProvider provider)
        {
            var org = provider.GetTask(task.TaskId);
            if (org == null) throw new McWebApiException(HttpStatusCode.NotFound);
            // Rights are checked against the stored task, so a caller cannot pass the check by
            // sending a different OwnerClass or target in the body.
            ValidateAccessRights(org);
            if (org.OwnerClass != task.OwnerClass) throw new McWebApiException(HttpStatusCode.BadRequest, "cannot change OwnerClass.");

            var encrypt = new JsonEncrypt(task.Contents);
            // JsonEncrypt.MergeContent combines the incoming contents with the stored contents
            // whenever JsonEncrypt reports that encryption is needed.
            if (encrypt.CanParse() && encrypt.NeedEncrypt())
            {
                task.Contents = encrypt.MergeContent(org.Contents, true);
            }

            // Validation runs again here on the merged contents, since the caller validated the
            // contents as sent.
            ValidateContents(task.OwnerClass, task.Contents);
            try
            {
                var scheduledTask = provider.UpdateTask(task);
                if (scheduledTask != null) return scheduledTask;
                // This McWebApiException is not caught by the catches below, so a null from
                // UpdateTask reaches the client as 400, not 500.
                throw new McWebApiException(HttpStatusCode.BadRequest);
            }
            catch (InvalidOperationException ioe)
            {
                s_logger.Error("UpdateScheduledTask InvalidOperationException: {0}", ioe.Message);
            }
            catch (System.Data.Entity.Validation.DbEntityValidationException dbe)
            {
                s_logger.Error("UpdateScheduledTask DbEntityValidationException: {0}", dbe.Message);
            }
            throw new McWebApiException(HttpStatusCode.InternalServerError);
        }

        [Authorize(Roles = "Admin, Manager, API")]
        [HttpPost]
        [Route("scheduled/{taskId}/duplicate")]
        public ScheduledTask DuplicateScheduledTask(Guid taskId)
        {

            // Takes the first Accept-Language value, for example "ja-JP", or "en" when the header
            // is absent.
            var lang = Request.Headers.AcceptLanguage.FirstOrDefault()?.Value ?? "en";
            // Looks up a localized string from the "base" resource set in the request language.
            Func<string, string> X = (string key) =>
            {
                return Commons.G10NUtils.L10N.X("base", key, lang);
            };

            ScheduledTask copiedTask;
            using (var taskControlProvider = new TaskControlProvider())
            {
                var scheduledTask = taskControlProvider.GetTask(taskId);
                // A missing task reaches ValidateAccessRights as null and gives 500 there; the
                // contents of the source are validated before copying.
                ValidateAccessRights(scheduledTask);
                ValidateContents(scheduledTask.OwnerClass, scheduledTask.Contents);
                // The two localized suffixes are passed with a leading space; they are used by
                // DuplicateTask when building the copy's title.
                copiedTask = taskControlProvider.DuplicateTask(
                    taskId, " " + X("common.copy.postfix"), " " + X("common.copy.postfix.number"));
            }
            if (copiedTask != null)
            {
                Helper.AddAudit(Helper.GetClientAddress(Request), User, "Task", "DuplicateTask", "base", "audit.task.duplicate", new List<string> { copiedTask.TaskId.ToString() });
                return copiedTask;
            }
            // A null copy from the provider is reported as 404 and no audit entry is written.
            throw new McWebApiException(HttpStatusCode.NotFound);
        }

        [Authorize(Roles = "Admin, Manager, API")]
        [HttpDelete]
        [Route("scheduled/{taskId}")]
        public ScheduledTask DeleteScheduledTask(Guid taskId)
        {
            ScheduledTask deletedTask;
            using (var taskControlProvider = new TaskControlProvider())
            {
                var scheduledTask = taskControlProvider.GetTask(taskId);
                // Rights are checked on the task before it is deleted; a missing task gives 500
                // from ValidateAccessRights.
                ValidateAccessRights(scheduledTask);
                deletedTask = taskControlProvider.DeleteTask(taskId);
            }
            if (deletedTask != null)
            {
                Helper.AddAudit(Helper.GetClientAddress(Request), User, "Task", "DeleteTask", "base", "audit.task.delete", new List<string> { deletedTask.TaskId.ToString() });
                return deletedTask;
            }
            throw new McWebApiException(HttpStatusCode.NotFound);
        }

        [Authorize(Roles = "Admin, Manager, User, API")]
        [HttpGet]
        [Route("scheduled/{taskId}/targets")]
        public IDictionary<TaskTargetNode.TargetType, ICollection<Guid>> GetTaskTargets(Guid taskId)
        {
            IDictionary<TaskTargetNode.TargetType, ICollection<Guid>> targets;
            using (var taskControlProvider = new TaskControlProvider())
            {
                targets = taskControlProvider.GetTaskTargets(taskId);
            }
            return targets;
        }

        [Authorize(Roles = "Admin, Manager, API")]
        [HttpPost]
        [Route("scheduled/{taskId}/targets")]
        public HttpResponseMessage SaveTaskTargets(Guid taskId, [FromBody] IDictionary<TaskTargetNode.TargetType, ICollection<Guid>> targets)
        {
            using (var taskControlProvider = new TaskControlProvider())
            {
                var task = taskControlProvider.GetTask(taskId);
                ValidateAccessRights(task);

                // The returned task is not used, so a null from SetTaskTargets is not reported;
                // the response is 200 either way.
                taskControlProvider.SetTaskTargets(taskId, targets);

            }
            return new HttpResponseMessage(HttpStatusCode.OK);
        }

        [Authorize(Roles = "Admin, Manager, User, API")]
        [HttpGet]
        [Route("scheduled/{taskId}/targets/devices")]
        public ICollection<DeviceBase> GetTaskTargetDevices(Guid taskId)
        {
            ICollection<DeviceBase> devices;
            using (var taskControlProvider = new TaskControlProvider())
            {
                // Reads the devices through GetTaskTargetDevicesWithoutGroup and materializes them
                // before the provider is disposed.
                devices = taskControlProvider.GetTaskTargetDevicesWithoutGroup(taskId).ToList();
            }
            return devices;
        }
        #endregion

        #region task instances

        [HttpGet]
        [Route("logged")]
        [Authorize(Roles = "Admin, Manager, User, API")]
        public ICollection<TaskInstance> GetLoggedTaskInstances()
        {
            ICollection<TaskInstance> instances;
            using (var provider = new TaskControlProvider())
            {
                // ToList runs inside the using so the query is executed before the provider is
                // disposed.
                instances = provider.GetTaskInstances().ToList();
            }
            return instances;
        }

        [HttpGet]
        [Route("logged/{instanceId}")]
        [Authorize(Roles = "Admin, Manager, User, API")]
        public TaskInstance GetLoggedTaskInstance(Guid instanceId)
        {
            TaskInstance instance;
            using (var provider = new TaskControlProvider())
            {
                instance = provider.GetTaskInstance(instanceId);
            }
            if (instance == null) throw new McWebApiException(HttpStatusCode.NotFound);

            // An owner class with no registered runner leaves the contents unchanged; with a
            // runner, they are rewritten for display.
            var taskRunner = GetTaskRunner(instance?.OwnerClass);
            if (taskRunner != null)
            {
                instance.Contents = taskRunner.StringifyTaskInstanceContents(instance.Contents);
            }

            return instance;
        }

        [HttpGet]
        [Route("logged/{instanceId}/detail")]
        [Authorize(Roles = "Admin, Manager, User, API")]
        public ICollection<SubtaskInstance> GetLoggedSubtaskInstances(Guid instanceId)
        {
            // Resolves the runner through a separate instance lookup; an unknown instance or owner
            // class gives a null runner.
            var taskRunner = GetTaskRunner(instanceId);
            ICollection<SubtaskInstance> subtasks;
            using (var provider = new TaskControlProvider())
            {
                subtasks = provider.GetSubtaskInstances(instanceId, null)
                    .Select(x =>
                    {
                        // Each subtask's contents and result fall back to the stored text when
                        // there is no runner or the runner returns null.
                        x.Contents = taskRunner?.StringifyTaskInstanceContents(x.Contents) ?? x.Contents;
                        x.Result = taskRunner?.StringifySubtaskResult(x.Result) ?? x.Result;
                        return x;
                    })
                    .ToList();
            }
            return subtasks;
        }

        [HttpGet]
        [Route("logged/batch/{instanceId}/{devId}")]
        [Authorize(Roles = "Admin, Manager, User, API")]
        public Dictionary<Guid, string> GetBatchLoggedChildrenSubtaskInstances(Guid instanceId, Guid devId)
        {
            using (var provider = new TaskControlProvider())
            {
                // Maps each child subtask id to its status name; ToDictionary throws if two
                // children share an InstanceId.
                return provider.GetBatchChildrenSubtaskInstances(instanceId, devId)
                        .ToDictionary(sub => sub.InstanceId, sub => sub.Status.ToString());
            }
        }

        [HttpGet]
        [Route("logged/{instanceId}/detail/{agentId}/{deviceId}")]
        [Authorize(Roles = "Admin, Manager, User, API")]
        public SubtaskInstance GetLoggedSubtaskInstance(Guid instanceId, Guid agentId, Guid deviceId)
        {
            var taskRunner = GetTaskRunner(instanceId);
            SubtaskInstance instance;
            using (var provider = new TaskControlProvider())
            {
                instance = provider.GetSubtaskInstance(instanceId, agentId, deviceId);
            }
            if (instance == null) throw new McWebApiException(HttpStatusCode.NotFound);

            // Same display conversion as the list route; a null from the runner keeps the raw
            // text.
            instance.Contents = taskRunner?.StringifyTaskInstanceContents(instance.Contents)
                ?? instance.Contents;
            instance.Result = taskRunner?.StringifySubtaskResult(instance.Result) ?? instance.Result;
            return instance;
        }

        [Authorize(Roles = "Admin, Manager, API")]
        [HttpGet]
        [Route("logged/{instanceId}/targets/recovery")]
        public IDictionary<TaskTargetNode.TargetType, ICollection<Guid>> GetRecoveryTaskTargets(Guid instanceId)
        {
            TaskInstance task;
            using (var taskControlProvider = new TaskControlProvider())
            {
                task = taskControlProvider.GetTaskInstance(instanceId);
            }
            var taskRunner = GetTaskRunner(instanceId);
            // Both the logged instance and a runner for its owner class are required; if either is
            // missing the answer is 404.
            if (task != null && taskRunner != null)
            {
                var targets = taskRunner.GetRecoveryTaskTargets(instanceId);
                if (targets == null) throw new McWebApiException(HttpStatusCode.NotFound);
                return targets;
            }
            throw new McWebApiException(HttpStatusCode.NotFound);
        }

        [Authorize(Roles = "Admin, Manager, API")]
        [HttpGet]
        [Route("logged/{instanceId}/recovery")]
        public ScheduledTaskAndRegionIdsDto GetRecoveryScheduledTask(Guid instanceId)
        {
            TaskInstance task;
            using (var taskControlProvider = new TaskControlProvider())
            {
                task = taskControlProvider.GetTaskInstance(instanceId);
            }
            var taskRunner = GetTaskRunner(instanceId);
            if (task != null && taskRunner != null)
            {
                // The runner's CopyContentsForRecover is passed into CreateRecoveryScheduledTask
                // to copy the contents for the recovery task.
                var schedule = task.CreateRecoveryScheduledTask(taskRunner.CopyContentsForRecover);
                if (schedule == null) throw new McWebApiException(HttpStatusCode.NotFound);
                var encrypt = new JsonEncrypt(schedule.Contents);
                if (encrypt.CanParse() && encrypt.NeedEncrypt())
                {
                    schedule.Contents = encrypt.Encrypt();
                }
                List<Guid> regionIds = null;
                // Instance regions are stored as comma-separated Guids; new Guid throws on an item
                // that is not a Guid.
                if (!schedule.AnyRegion && !string.IsNullOrEmpty(task.Regions))
                {
                    regionIds = task.Regions.Split(',').Select(s => new Guid(s))?.ToList();
                    using (var provider = new NodeProvider())
                    {
                        // Keeps only region ids that still exist: stored "A,B" with B no longer
                        // returned by GetRegions yields [A].
                        var hash = new HashSet<Guid>(provider.GetRegions(null).Select(r => r.RegionId));
                        regionIds = regionIds.Where(r => hash.Contains(r)).ToList();
                    }
                }
                // Rights are checked against the filtered region list before the recovery task is
                // returned.
                ValidateAccessRights(schedule, regionIds);
                return new ScheduledTaskAndRegionIdsDto(schedule, regionIds);
            }
            throw new McWebApiException(HttpStatusCode.NotFound);
        }
        #endregion

        #region utility
        /// <summary>
        /// Returns null for a null owner class or a name the factory cannot resolve, so callers
        /// must allow for a missing runner.
        /// </summary>
        private TaskRunner GetTaskRunner(string ownerClass)
        {
            try
            {
                return ownerClass == null ? null : s_taskRunnerFactory.Create(ownerClass);
            }
            catch (KeyNotFoundException) { }
            return null;
        }

        /// <summary>
        /// Opens its own provider to read the instance's owner class; a missing instance gives
        /// null.
        /// </summary>
        private TaskRunner GetTaskRunner(Guid instanceId)
        {
            using (var provider = new TaskControlProvider())
            {
                return GetTaskRunner(provider.GetTaskInstance(instanceId)?.OwnerClass);
            }
        }
        #endregion

        #region editable task

        [HttpGet]
        [Route("editables/{type}")]
        [Authorize(Roles = "Admin, Manager, API")]
        public ICollection<EditableTaskDto> GetEditables(string type)
        {
            // Uses the first Accept-Language entry as a string, or "en" when none is sent.
            var lang = Request.Headers.AcceptLanguage.Select(x => x.ToString()).ToArray();
            var l = lang != null && lang.Length > 0 ? lang[0] : "en";

            // Editable tasks are filtered by the functions disabled for the current user name.
            var disabledFunctions = Helper.DisabledFunctions(User.Identity.Name);

            // Results are sorted by Title before being returned.
            return TaskControlProvider.GetEditableTasks(type, l, disabledFunctions)
                .OrderBy(t => t.Title).ToList();
        }
        #endregion

        [HttpPost]
        [Route("cancel/{instanceId}")]
        [Authorize(Roles = "Admin, Manager, API")]
        public void CancelTask(Guid instanceId)
        {
            TaskInstance taskInstance;
            List<Guid> taskRegionIds = null;
            bool anyRegion = false;

            using (var p = new TaskControlProvider())
            {
                taskInstance = p.GetTaskInstance(instanceId);
            }
            // Checks run in this order: instance exists (404), user function allowed (403), region
            // rights (403), then status (400).
            if (taskInstance == null) throw new McWebApiException(HttpStatusCode.NotFound);

            ValidateUserFunctions(taskInstance.OwnerClass);

            // A Regions value of "*" means all regions; otherwise it is a comma-separated Guid
            // list, for example "g1,g2" becomes [g1, g2], and empty means a null list.
            if (taskInstance.Regions == "*")
            {
                anyRegion = true;
            }
            else if (!string.IsNullOrEmpty(taskInstance.Regions))
            {
                taskRegionIds = taskInstance.Regions.Split(',').Select(s => new Guid(s))?.ToList();
            }
            ValidateUserRegion(anyRegion, taskRegionIds);

            // Only WAITING or RUNNING instances can be cancelled; any other status gives 400.
            if (taskInstance.Status != SubtaskInstanceDTO.TaskStatus.WAITING && taskInstance.Status != SubtaskInstanceDTO.TaskStatus.RUNNING)
                throw new McWebApiException(HttpStatusCode.BadRequest);

            try
            {
                taskInstance.Status = SubtaskInstanceDTO.TaskStatus.CANCELED;
                using (var p = new TaskControlProvider())
                {
                    p.UpdateTaskInstance(taskInstance);
                }

                // Notifications go out only after the CANCELED status is saved.
                Helper.SendCancelTaskNotifications(instanceId);
            }
            catch (Exception ex) when ((ex is AggregateException && ex.InnerException is System.Data.Entity.Infrastructure.DbUpdateConcurrencyException) ||
                                        ex is System.Data.Entity.Infrastructure.DbUpdateConcurrencyException)
            {
                // A concurrency conflict on save, whether bare or wrapped in an
                // AggregateException, becomes a 400; other exceptions propagate.
                throw new McWebApiException(HttpStatusCode.BadRequest);
            }
        }

        [HttpPost]
        [Route("checktarget")]
        [Authorize(Roles = "Admin, Manager, API")]
        public bool ChecktargetWithRegions([FromBody] ScheduledTaskRegionsAndTargets scheduledTaskRegionsAndTargets)
        {
            // An empty region list is never acceptable and answers false.
            if (scheduledTaskRegionsAndTargets.RegionIds.Count <= 0)
            {
                return false;
            }
            var regionIds = scheduledTaskRegionsAndTargets.RegionIds?.ToList();
            // Guid.Empty stands for all regions, so any target set passes.
            if (regionIds.Contains(Guid.Empty))
            {
                return true;
            }
            using (var nodeProvider = new NodeProvider())
            {
                // A target group bound to any region cannot fit a limited region selection and
                // fails the check.
                if (scheduledTaskRegionsAndTargets.TargetGroupIds.Any(id => nodeProvider.GetDeviceGroup(id).AnyRegion))
                {
                    return false;
                }
                // Each group's region list must pass RegionUtils.IsContainsAll against the
                // selected regions, or the whole check fails.
                if (scheduledTaskRegionsAndTargets.TargetGroupIds.Any(t => !RegionUtils.IsContainsAll(regionIds, nodeProvider.GetDeviceGroupRegionIds(t)?.ToList())))
                {
                    return false;
                }
                var devices = nodeProvider.GetDevicesInRegions(scheduledTaskRegionsAndTargets.TargetDeviceIds,
                                                                   regionIds);

                // Every requested device must come back from the region lookup: 3 requested with 2
                // inside the regions gives false.
                if (scheduledTaskRegionsAndTargets.TargetDeviceIds.Count() != devices.Count())
                {
                    return false;
                }
            }
            return true;
        }

        [HttpPost]
        [Route("supportedtargets")]
        [Authorize(Roles = "Admin, Manager, API")]
        public TargetsGroupsAndDevices GetSupportedTargets([FromBody] SelectedRegionsAndTargets selectedRegionsAndTargets)
        {
            // Region ids that were selected before but are no longer selected; e.g. Pre {A,B} and
            // Cur {A} gives {B}.
            var difRegionIds = selectedRegionsAndTargets.PreRegionIds?.Except(selectedRegionsAndTargets.CurRegionIds);
            // When no region was removed, or PreRegionIds is null, the targets are returned as
            // sent, since adding regions cannot invalidate them.
            if (difRegionIds == null || !difRegionIds.Any())
            {
                return selectedRegionsAndTargets.Targets;
            }
            // Otherwise groups and devices are filtered against the current region selection.
            return GetSupportedTargets(selectedRegionsAndTargets.CurRegionIds, selectedRegionsAndTargets.Targets);
        }

        [HttpPost]
        [Route("targets")]
        [Authorize(Roles = "Admin, Manager, API")]
        public TargetsGroupsAndDevices GetSupportedTargets([FromBody] ScheduledTaskRegionsAndTargets scheduledTaskRegionsAndTargets)
        {
            var targets = new TargetsGroupsAndDevices(
                scheduledTaskRegionsAndTargets.TargetGroupIds?.ToList(),
                scheduledTaskRegionsAndTargets.TargetDeviceIds?.ToList());
            // Guid.Empty means all regions, so the targets are returned without filtering.
            if (scheduledTaskRegionsAndTargets.RegionIds.Contains(Guid.Empty))
            {
                return targets;
            }
            return GetSupportedTargets(scheduledTaskRegionsAndTargets.RegionIds, targets);
        }

        #region report task
        [HttpGet]
        [Route("reports")]
        [Authorize(Roles = "Admin, Manager, API")]
        public IEnumerable<ReportTaskReportDef> GetReportTaskReports()
        {
            // Reports whose Function is disabled for the user are dropped, and so are those whose
            // Role the user lacks.
            var disabledFunctions = Helper.DisabledFunctions(User.Identity.Name);

            return ReportTaskReports
                .Where(r => !disabledFunctions.Contains(r.Function))
                .Where(r => string.IsNullOrEmpty(r.Role) || User.IsInRole(r.Role))
                .ToList();
        }
        #endregion

        /// <summary>
        /// Replaces the two id lists on the passed object in place and returns that same object.
        /// </summary>
        private TargetsGroupsAndDevices GetSupportedTargets(ICollection<Guid> selectedRegionIds, TargetsGroupsAndDevices targets)
        {
            using (var nodeProvider = new NodeProvider())
            {
                // Keeps only the groups that IsSupportedDeviceGroup accepts for the selected
                // regions.
                targets.TargetGroupIds = targets.TargetGroupIds.Where(id => IsSupportedDeviceGroup(nodeProvider, selectedRegionIds, id))?.ToList();

                // Keeps only devices whose own region is one of the selected regions.
                targets.TargetDeviceIds = targets.TargetDeviceIds.Where(deviceId => IsSupportedDevice(nodeProvider, selectedRegionIds, deviceId))?.ToList();
            }

            return targets;
        }

        /// <summary>
        /// A missing group, an AnyRegion group, or one with no region ids is rejected; otherwise
        /// RegionUtils.IsContainsAll decides against the selected regions.
        /// </summary>
        private bool IsSupportedDeviceGroup(NodeProvider nodeProvider, ICollection<Guid> selectedRegionIds, Guid groupId)
        {
            var deviceGroupBase = nodeProvider.GetDeviceGroup(groupId);
            if (deviceGroupBase == null || deviceGroupBase.AnyRegion)
            {
                return false;
            }
            var regionIds = nodeProvider.GetDeviceGroupRegionIds(groupId);
            if (regionIds == null || !regionIds.Any())
            {
                return false;
            }
            if (RegionUtils.IsContainsAll(selectedRegionIds?.ToList(), regionIds?.ToList()))
            {
                return true;
            }

            return false;
        }

        private bool IsSupportedDevice(NodeProvider nodeProvider, ICollection<Guid> selectedRegionIds, Guid deviceId)
        {
            var device = nodeProvider.GetDevice(deviceId);
            // A missing device, or one whose RegionId is not selected, is not supported.
            if (device == null || !selectedRegionIds.Contains(device.RegionId))
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Null gives 500; region rights are checked only for System-target tasks, using the region
        /// ids stored for this task id.
        /// </summary>
        private void ValidateAccessRights(ScheduledTask scheduledTask)
        {
            if (scheduledTask == null) throw new McWebApiException(HttpStatusCode.InternalServerError);
            ValidateUserFunctions(scheduledTask.OwnerClass);
            if (scheduledTask.Target == ScheduledTask.TaskTarget.System)
            {
                ValidateUserRegion(scheduledTask.AnyRegion, scheduledTask.TaskId);
            }
        }

        /// <summary>
        /// Same rule as the overload above, but takes region ids from the caller, for tasks not yet
        /// stored or with regions taken from the request.
        /// </summary>
        private void ValidateAccessRights(ScheduledTask scheduledTask, List<Guid> regionIds)
        {
            if (scheduledTask == null) throw new McWebApiException(HttpStatusCode.InternalServerError);
            ValidateUserFunctions(scheduledTask.OwnerClass);
            if (scheduledTask.Target == ScheduledTask.TaskTarget.System)
            {
                ValidateUserRegion(scheduledTask.AnyRegion, regionIds);
            }
        }

        /// <summary>
        /// Derives region rights from the instance's Regions string in the same "*"-or-Guid-list
        /// form that CancelTask parses.
        /// </summary>
        private void ValidateInstanceAccessRights(TaskInstance taskInstance)
        {
            ValidateUserFunctions(taskInstance.OwnerClass);
            var anyRegion = taskInstance.Regions == "*";
            List<Guid> regionIds = null;
            if (!anyRegion && !string.IsNullOrEmpty(taskInstance.Regions))
            {
                regionIds = taskInstance.Regions.Split(',').Select(s => new Guid(s)).ToList();
            }
            ValidateUserRegion(anyRegion, regionIds);
        }

        /// <summary>
        /// A null owner class gives 400; an owner class missing from the function map is allowed.
        /// </summary>
        private void ValidateUserFunctions(string ownerClass)
        {
            if (ownerClass == null) throw new McWebApiException(HttpStatusCode.BadRequest);

            var map = TaskControlProvider.GetOwnerClassToFunctionMap();
            var disabledFunctions = Helper.DisabledFunctions(User.Identity.Name);

            // 403 only when the owner class maps to a function that is disabled for the current
            // user name.
            if (map.ContainsKey(ownerClass) && disabledFunctions.Contains(map[ownerClass]))
            {
                throw new McWebApiException(HttpStatusCode.Forbidden, "user cannot edit this type of task.");
            }
        }

        private void ValidateContents(string ownerClass, string contents)
        {
            // Owner classes without a registered validator pass unchecked; a validator rejects by
            // throwing from Validate.
            if (s_taskContentsValidators.Names.Contains(ownerClass))
                s_taskContentsValidators.Create(ownerClass).Validate(contents, User);
        }

        /// <summary>
        /// Loads the task's stored region ids and asks RegionUtils.CanEdit against the user's
        /// region info; a refusal gives 403.
        /// </summary>
        private void ValidateUserRegion(bool anyRegion, Guid scheduledTaskId)
        {
            using (var nodeProvider = new NodeProvider())
            using (var provider = new TaskControlProvider())
            {
                if (!RegionUtils.CanEdit(nodeProvider.GetUserRegionInfo(User.Identity.Name),
                                         anyRegion,
                                         provider.GetTaskRegionIds(scheduledTaskId)?.ToList()))
                { throw new McWebApiException(HttpStatusCode.Forbidden, "user cannot access this task."); }
            }
        }
        /// <summary>
        /// Same 403 rule as the overload above, but with region ids given by the caller; a null
        /// list is passed on to CanEdit as is.
        /// </summary>
        private void ValidateUserRegion(bool anyRegion, List<Guid> regionIds)
        {
            using (var provider = new NodeProvider())
            {
                if (!RegionUtils.CanEdit(provider.GetUserRegionInfo(User.Identity.Name), anyRegion, regionIds))
                { throw new McWebApiException(HttpStatusCode.Forbidden, "user cannot access this task."); }
            }
        }
    }
}
