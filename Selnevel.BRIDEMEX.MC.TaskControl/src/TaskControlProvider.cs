/*
 * Stores and drives scheduled tasks, their run instances, and the per-device, per-agent and direct
 * subtasks of those runs, along with queued notifications for agents. Each public method works
 * through the DbAccessor created in the constructor and converts between database entities and
 * models with ModelConverter. Scheduling has two phases. Under ExecuteLocker, due tasks are
 * snapshotted, given a new NextDate and saved; their runners are started only after the lock is
 * released. Subtask updates roll up: once no subtask is still pending, TaskEnded closes the
 * instance, calls the runner's OnEndTask, queues a webhook and may queue a mail. Static state
 * holds name-keyed factories, the editable-task catalogue read from JSON files, and cleaner
 * callbacks registered with NodeProvider that delete task targets pointing at a removed device,
 * group or agent.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using System.Threading.Tasks;
using System.IO;
using System.Data.Entity;
using System.Data.Entity.Infrastructure;
using Newtonsoft.Json;
using Selnevel.BRIDEMEX.MC.Commons.DbUtils;
using Selnevel.BRIDEMEX.MC.Commons.ReflectionUtils;
using Selnevel.BRIDEMEX.MC.Commons.CustomJsonConverter;
using Selnevel.BRIDEMEX.MC.Commons.G10NUtils;
using Selnevel.BRIDEMEX.MC.Commons.StringUtils;
using Selnevel.BRIDEMEX.MC.TaskControl.DBModel;
using Selnevel.BRIDEMEX.MC.TaskControl.Model;
using Selnevel.BRIDEMEX.MC.Node;
using Selnevel.BRIDEMEX.MC.Node.Model;
using Selnevel.BRIDEMEX.MC.DTO.MA;
using Selnevel.BRIDEMEX.MC.Manager.Mail.Model;
using Selnevel.BRIDEMEX.MC.TaskControl.SendMailService;
using Selnevel.BRIDEMEX.MC.Manager.WebHook;
using Selnevel.BRIDEMEX.MC.Manager.WebHook.Model;
using NLog;
using System.Globalization;
using Selnevel.BRIDEMEX.MC.Commons;
using TaskStatus = Selnevel.BRIDEMEX.MC.DTO.MA.SubtaskInstanceDTO.TaskStatus;

namespace Selnevel.BRIDEMEX.MC.TaskControl
{
    /// <summary>
    /// Each instance hands a new DbAccessor to the base class and keeps a typed reference to it.
    /// The static helpers in this class create their own instances inside using blocks and dispose
    /// them when done.
    /// </summary>
    public class TaskControlProvider : ProviderDisposable
    {
        #region Agent Notifiation

        /// <summary>
        /// Chosen once in the constructor. Every public agent-notification method forwards to this
        /// object, so a replacement implementation takes over all of them together.
        /// </summary>
        private readonly IAgentNotificate m_agentNotificater;
        /// <summary>
        /// When this factory has any registered names, the constructor creates the first one and
        /// uses it instead of the built-in AgentNotificater.
        /// </summary>
        private static readonly InstanceFactory<IAgentNotificate> s_agentNotificaterFactory = new InstanceFactory<IAgentNotificate>();

        /// <summary>
        /// Built-in notification store. It works directly on the owning provider's DbAccessor, so
        /// it shares that provider's context and lifetime.
        /// </summary>
        private class AgentNotificater : IAgentNotificate
        {
            private readonly DbAccessor db;
            public AgentNotificater(DbAccessor db)
            {
                this.db = db;
            }

            public IEnumerable<AgentNotification> GetAgentNotifications()
            {
                // The Select is deferred, so each entity is converted only when the caller
                // enumerates the result.
                return db.GetAgentNotifications().Select(ModelConverter.EntityToAgentNotification);
            }

            public IDictionary<Guid, ICollection<AgentNotification>> GetAgentNotificationsGroupByAgent()
            {
                // Groups in one pass, keeping the order in which notifications are enumerated.
                // Agents with no notifications get no key. Example: notifications n1 for A, n2 for
                // B and n3 for A give {A: [n1, n3], B: [n2]}.
                var dict = new Dictionary<Guid, ICollection<AgentNotification>>();
                foreach (var notification in GetAgentNotifications())
                {
                    if (!dict.ContainsKey(notification.AgentId))
                    {
                        dict[notification.AgentId] = new List<AgentNotification>();
                    }
                    dict[notification.AgentId].Add(notification);
                }
                return dict;
            }

            public AgentNotification AddAgentNotification(AgentNotification i_notification)
            {
                if (s_logger.IsDebugEnabled)
                {
                    // Frame 1 is the method that called AddAgentNotification, so the debug line
                    // names the caller. The stack walk sits behind IsDebugEnabled, so it runs only
                    // when debug logging is on.
                    var m = new StackTrace().GetFrame(1).GetMethod();
                    s_logger.Debug("notification {0}/{1} added by {2}.{3}",
                                   i_notification.ObserverClass, i_notification.Operation, m.ReflectedType.FullName, m.Name);
                }
                var entity = ModelConverter.AgentNotificationToEntity(i_notification, db);
                // The returned model is built from the entity that the accessor hands back after
                // adding, not from the input object.
                return ModelConverter.EntityToAgentNotification(db.AddAgentNotification(entity));
            }

            public void AddAgentNotifications(IEnumerable<Guid> i_agents, string i_observer, string i_op, params string[] i_arguments)
            {
                if (s_logger.IsDebugEnabled)
                {
                    var m = new StackTrace().GetFrame(1).GetMethod();
                    s_logger.Debug("notification {0}/{1} added by {2}.{3}",
                                   i_observer, i_op, m.ReflectedType.FullName, m.Name);
                }
                // The whole agent list and the arguments go to the accessor in a single call. The
                // caller is logged the same way as in AddAgentNotification.
                db.AddAgentNotifications(i_agents, i_observer, i_op, i_arguments);
            }

            public void DeleteAgentNotification(Guid i_id)
            {
                db.DeleteAgentNotification(i_id);
            }

            public void PurgeAgentNotifications(DateTime i_epoc)
            {
                db.PurgeAgentNotifications(i_epoc);
            }

            /// <summary>
            /// Opens its own NodeProvider to read agent states. Notifications are removed for every
            /// agent whose State is anything other than ACTIVE.
            /// </summary>
            public void DeleteAgentNotificationsForNotActiveAgents()
            {
                using (var provider = new NodeProvider())
                {
                    // The query is not materialised here. It is passed to the accessor inside the
                    // using block, so the NodeProvider is still open for any enumeration the
                    // accessor performs.
                    var nonActiveAgentIds = from a in provider.GetAgents()
                                            where a.State != AgentDTO.AgentState.ACTIVE
                                            select a.AgentId;
                    db.DeleteAgentNotifications(nonActiveAgentIds);
                }
            }
        }

        #endregion

        #region Private members

        /// <summary>
        /// Static logger, shared by every instance and by the nested AgentNotificater.
        /// </summary>
        private static NLog.Logger s_logger = NLog.LogManager.GetCurrentClassLogger();
        /// <summary>
        /// The same object as the base class's DbAccessor, cast to the concrete type so its
        /// task-specific methods can be called.
        /// </summary>
        private readonly DbAccessor db;

        /// <summary>
        /// Sort name that makes GetTaskInstances install a custom EndedDate selector before running
        /// the query.
        /// </summary>
        private const string TASKLOG_DATECOLUMN_KEY = "EndedDate";

        /// <summary>
        /// Runs once, before the type is first used and after the static field initialisers. Each
        /// registered cleaner is a static method that opens its own TaskControlProvider to delete
        /// matching target rows.
        /// </summary>
        static TaskControlProvider()
        {
            NodeProvider.RegisterDeviceCleaner(DeleteDeviceTarget);
            NodeProvider.RegisterGroupCleaner(DeleteGroupTarget);
            NodeProvider.RegisterAgentCleaner(DeleteAgentTarget);
        }

        #endregion  

        // ReSharper disable once InconsistentNaming
        private readonly object ExecuteLocker = new object();

        /// <summary>
        /// Subtask statuses that GetRecoveryTargets treats as needing recovery. COMPLETED_PARTIAL
        /// is not in the set, so partially completed subtasks are not retried.
        /// </summary>
        private readonly IReadOnlyCollection<TaskStatus> failedStautses = new HashSet<TaskStatus>
        {
            TaskStatus.COMPLETED_FAILED,
            TaskStatus.CANCELED
        };

        /// <summary>
        /// The notifier is picked here. If no IAgentNotificate names are registered, the built-in
        /// store on this provider's db is used; otherwise the factory creates the name at position
        /// 0 of its Names collection.
        /// </summary>
        public TaskControlProvider()
            : base(new DbAccessor())
        {
            // Keeps a typed handle on the accessor that the base class now holds, so both refer to
            // the same object.
            db = DbAccessor as DbAccessor;
            if (s_agentNotificaterFactory.Names.Count == 0)
            {
                m_agentNotificater = new AgentNotificater(db);
            }
            else
            {
                var first = s_agentNotificaterFactory.Names.ElementAt(0);
                m_agentNotificater = s_agentNotificaterFactory.Create(first);
            }
        }

        /// <summary>
        /// Maps each catalogue OwnerClass to its title, localised for lang. ToDictionary throws if
        /// two catalogue entries share an OwnerClass.
        /// </summary>
        public static IDictionary<string, string> GetL10NTaskNames(string lang)
        {
            return s_editableTasks.ToDictionary(t => t.OwnerClass,
                                                t => L10N.X(t.L10N, t.Title, lang));
        }

        #region Transaction

        /// <summary>
        /// The caller owns the returned transaction and must commit or dispose it. It belongs to
        /// this provider's accessor.
        /// </summary>
        public DbContextTransaction BeginTransaction()
        {
            return db.BeginTransaction();
        }

        #endregion

        #region ScheduledTask

        /// <summary>
        /// Filtering, sorting and paging come from ExecuteQuery, applied to the accessor's task set
        /// before the entities are converted.
        /// </summary>
        public IEnumerable<ScheduledTask> GetTasks(Query query = null)
        {
            return db.GetTasks()
                .ExecuteQuery(query)
                .Select(ModelConverter.EntityToScheduledTask);
        }

        public IEnumerable<ScheduledTask> GetTasks(string i_owner)
        {
            return db.GetTasks(i_owner)
                     .Select(ModelConverter.EntityToScheduledTask);
        }

        public ScheduledTask GetTask(Guid i_id)
        {
            return ModelConverter.EntityToScheduledTask(db.GetTask(i_id));
        }

        /// <summary>
        /// The task is booked (its NextDate worked out from now) before it is saved, as UpdateTask
        /// books it, so the Scheduler starts it when due.
        /// </summary>
        public ScheduledTask AddTask(ScheduledTask i_task)
        {
            // Mutates the caller's object: its NextDate is cleared and recomputed from the current
            // UTC time before the entity is built.
            Reschedule(i_task, null);
            var entity = ModelConverter.ScheduledTaskToEntity(i_task, db);
            return ModelConverter.EntityToScheduledTask(db.AddTask(entity));
        }

        /// <summary>
        /// Returns null when the source task doesn't exist or the add yields null. The copy gets a
        /// new id, starts inactive, gets contents copied by its runner, and gets a name made unique
        /// against every existing task name. Targets and regions are then copied under the new id.
        /// </summary>
        public ScheduledTask DuplicateTask(Guid i_scheduledId, string i_postfix, string i_postfixNumberTemplate)
        {
            var task = GetTask(i_scheduledId);
            if (task == null)
            {
                return null;
            }
            // A fresh id makes AddTask insert a new row instead of touching the source task.
            task.TaskId = Guid.NewGuid();
            // The duplicate is saved inactive, so it is not picked up as a due task until someone
            // enables it.
            task.Active = false;

            var allNames = db.GetTasks().Select(task1 => task1.Name).ToArray();

            // Create is not guarded here. If the runner for OwnerClass cannot be created,
            // duplication stops with an exception before anything is saved.
            task.Contents = s_runnerFactory.Create(task.OwnerClass).CopyContentsForDuplicate(task.Contents);
            // The candidate name is the original name followed by i_postfix. ToUniqueIn checks it
            // against all names loaded above, which include the source, and uses
            // i_postfixNumberTemplate to pick a free name.
            task.Name = (task.Name + i_postfix).ToUniqueIn(allNames, i_postfixNumberTemplate);
            var newTask = AddTask(task);
            if (newTask == null)
            {
                return null;
            }
            // Targets are copied only for tasks with explicit target selection. SetTaskTargets
            // also calls UpdateTask, which books and saves the new task again.
            if (task.TargetSelection)
            {
                SetTaskTargets(newTask.TaskId, GetTaskTargets(i_scheduledId));
            }
            // Region rows are copied only when the task is limited to certain regions. If the
            // source has no region rows, the list is null and UpdateScheduledTasksRegions removes
            // any regions instead.
            if (!newTask.AnyRegion)
            {
                UpdateScheduledTasksRegions(newTask.TaskId, GetTaskRegionIds(i_scheduledId)?.ToList());
            }

            // Returns the object produced by AddTask. The result of the UpdateTask run inside
            // SetTaskTargets is not returned.
            return newTask;
        }

        /// <summary>
        /// Books the task from i_epoch, or from the current UTC time when null, then saves it. If
        /// ValidateExecuteTime fails, it returns null and saves nothing, but the caller's object
        /// already holds the new NextDate.
        /// </summary>
        public ScheduledTask UpdateTask(ScheduledTask i_task, DateTime? i_epoch)
        {
            i_task.NextDate = null;
            Reschedule(i_task, i_epoch);

            if (!i_task.ValidateExecuteTime())
            {
                return null;
            }

            var entity = ModelConverter.ScheduledTaskToEntity(i_task, db);
            return ModelConverter.EntityToScheduledTask(db.UpdateTask(entity,true));
        }

        public ScheduledTask UpdateTask(ScheduledTask i_task)
        {
            return UpdateTask(i_task, null);
        }

        /// <summary>
        /// Clears NextDate, then calls Book with an epoch that defaults to the current UTC time.
        /// Book receives this provider as well.
        /// </summary>
        private void Reschedule(ScheduledTask i_task, DateTime? i_epoch)
        {
            i_task.NextDate = null;
            i_task.Book(i_epoch ?? DateTime.UtcNow, this);
        }

        public ScheduledTask DeleteTask(Guid i_id)
        {
            return ModelConverter.EntityToScheduledTask(db.DeleteTask(i_id));
        }

        /// <summary>
        /// Phase one runs under ExecuteLocker. It loads every task due at the epoch, keeps a clone
        /// for its runner, and books and saves the live task, so the same due time is not picked up
        /// by a later call. Phase two starts the runners after the lock is released.
        /// </summary>
        public void RunOnTimeTasks(DateTime? i_epoch)
        {
            s_logger.Trace("enter");
            var runners = new List<KeyValuePair<TaskRunner, ScheduledTask>>();
            lock (ExecuteLocker)
            {
                // ToList loads all due tasks before any UpdateTask call runs inside the loop.
                foreach (var task in db.GetTasksOnTime(i_epoch ?? DateTime.UtcNow)
                                       .Select(ModelConverter.EntityToScheduledTask)
                                       .ToList())
                {
                    s_logger.Info("create " + task.OwnerClass + " taskrunner.");
                    try
                    {
                        var runner = s_runnerFactory.Create(task.OwnerClass);
                        s_logger.Debug("runner created: {0}, taskId = {1}", runner.GetType().ToString(), task.TaskId);
                        // The clone is taken before Book moves NextDate, so the runner gets the
                        // task as it stood when it fell due.
                        runners.Add(new KeyValuePair<TaskRunner, ScheduledTask>(runner, task.Clone()));
                        task.Book(i_epoch ?? DateTime.UtcNow, this); //this操作改变了task的时间
                        s_logger.Info("Rescheduled task id={0}/class={1}/name={2} to {3}",
                            new object[] { task.TaskId, task.OwnerClass, task.Name, task.NextDate });
                        db.UpdateTask(ModelConverter.ScheduledTaskToEntity(task, db));
                    }
                    catch (KeyNotFoundException)
                    {
                        // No runner is registered for this class. The task is still rebooked and
                        // saved, so it does not stay due and get picked again on every call.
                        s_logger.Debug("taskrunner for " + task.OwnerClass + " does not exist.");
                        task.Book(i_epoch ?? DateTime.UtcNow, this); //this操作改变了task的时间
                        db.UpdateTask(ModelConverter.ScheduledTaskToEntity(task, db));
                    }
                    catch (Exception e) { s_logger.Debug(e.StackTrace); }
                }
            }
            // Runners start outside the lock, so starting them does not block other callers of
            // RunOnTimeTasks or RunTaskIfExecuteNow.
            foreach (var runner in runners)
            {
                try
                {
                    var task = runner.Value;
                    s_logger.Info("Start scheduled task id={0}/class={1}/name={2}",
                        new object[] { task.TaskId, task.OwnerClass, task.Name });
                    // If GoAsync throws for one runner, the exception is logged at debug level and
                    // the remaining runners still start.
                    runner.Key.GoAsync(runner.Value);
                }
                catch (Exception e) { s_logger.Debug(e.StackTrace); }
            }
        }

        public void RunOnTimeTasks()
        {
            RunOnTimeTasks(null);
        }

        /// <summary>
        /// Tolerance of one minute either side of a one-off task's start time, used by
        /// IsExecuteNow.
        /// </summary>
        private static readonly TimeSpan TimeSpan_ExecuteNow = new TimeSpan(0, 1, 0);

        /// <summary>
        /// Starts a single task straight away if it qualifies as execute-now. It uses the same
        /// snapshot, rebook and save sequence as RunOnTimeTasks, inside the same lock. The start
        /// itself is captured in a delegate and run after the lock is released.
        /// </summary>
        public void RunTaskIfExecuteNow(Guid taskId)
        {
            // Stays null unless a runner was created and the task was rebooked, so nothing runs in
            // any other case.
            Action executeTask = null;
            lock (ExecuteLocker)
            {
                TaskRunner runner;
                ScheduledTask clonedTask;
                var task = GetTask(taskId);
                if (task != null && IsExecuteNow(task))
                {
                    try
                    {
                        runner = s_runnerFactory.Create(task.OwnerClass);
                        clonedTask = task.Clone();
                        //this操作改变了task的时间
                        task.Book(DateTime.UtcNow, this);
                        //修改taskNextDate，防止多次执行task
                        //如果提前修改，也要提前update，防止因为出现异常导致修改失败
                        db.UpdateTask(ModelConverter.ScheduledTaskToEntity(task, db));
                        // The closure captures the clone and the runner. What runs after the lock
                        // is released is the pre-booking snapshot.
                        executeTask = () =>
                        {
                            s_logger.Info("Start exec now task id={0}/class={1}/name={2}", task.TaskId, task.OwnerClass, task.Name);
                            runner.GoAsync(clonedTask);
                        };
                    }
                    catch (KeyNotFoundException)
                    {
                        s_logger.Debug("taskrunner for " + task.OwnerClass + " does not exist.");
                        task.Book(DateTime.UtcNow, this); //this操作改变了task的时间
                        db.UpdateTask(ModelConverter.ScheduledTaskToEntity(task, db));
                    }
                    catch (Exception e) { s_logger.Debug(e.StackTrace); }
                }
            }
            // Runs outside ExecuteLocker, so GoAsync never runs while the lock is held.
            executeTask?.Invoke();

        }

        /// <summary>
        /// True only for an active, one-off task scheduled in UTC with no target time zone and no
        /// LocalDate, whose start is within one minute of now in either direction. Example: a
        /// StartDate of 10:00:30 with now at 10:01:10 differs by 40 s and qualifies. At 10:01:45
        /// the difference is 75 s and it does not.
        /// </summary>
        private bool IsExecuteNow(ScheduledTask task)
        {
            return task.Active &&
                   !task.UseTargetTZ &&
                   !task.LocalDate.HasValue &&
                   task.Schedule != null &&
                   task.Schedule.Recurrence == null &&
                   task.Schedule.Timezone == TimeZoneInfo.Utc &&
                   (DateTime.UtcNow - task.Schedule.StartDate).Duration() <= TimeSpan_ExecuteNow &&
                   task.ValidateExecuteTime();
        }

        #endregion

        #region EditableTask

        /// <summary>
        /// Mail notifiers. CreateMailNotifiaction uses only the first registered name and returns
        /// null when none is registered.
        /// </summary>
        private static readonly InstanceFactory<ITaskNotifier> s_notifiers = new InstanceFactory<ITaskNotifier>();
        /// <summary>
        /// Runners are created by a task's OwnerClass. The factory is built with the TaskRunner
        /// postfix constant declared below, which is a compile-time constant and so is available
        /// even though it appears later.
        /// </summary>
        private static readonly NamedInstanceFactory<TaskRunner> s_runnerFactory = new NamedInstanceFactory<TaskRunner>(TaskRunnerClassPostfix);
        /// <summary>
        /// Hookers are created by the Hooker name carried on a subtask DTO.
        /// </summary>
        private static readonly NamedInstanceFactory<SubtaskHooker> s_hookerFactory = new NamedInstanceFactory<SubtaskHooker>(SubtaskHookerClassPostfix);
        /// <summary>
        /// Configers are created by the name given to GetTaskConfig.
        /// </summary>
        private static readonly NamedInstanceFactory<TaskConfiger> s_configerFactory = new NamedInstanceFactory<TaskConfiger>(TaskConfigerClassPostfix);
        /// <summary>
        /// The editable-task catalogue, read once when the type initialises from the files matching
        /// *.tasks.json in resource/tasks under the application base directory.
        /// </summary>
        private static readonly ICollection<EditableTask> s_editableTasks =
            JsonHelper.FromFilesMultiple<EditableTask>(
                Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "resource", "tasks"),
                "*.tasks.json").ToList();
        /// <summary>
        /// Must stay below s_editableTasks, because static initialisers run in textual order and
        /// this one reads that list. Only entries with a Function are included. A duplicate
        /// OwnerClass makes ToDictionary throw during type initialisation, which makes the type
        /// unusable.
        /// </summary>
        private static readonly IDictionary<string, string> s_ownerClassToFunctionMap =
            s_editableTasks
                .Where(t => t.Function != null)
                .ToDictionary(t => t.OwnerClass, t => t.Function);

        private const string TaskRunnerClassPostfix = "TaskRunner";
        private const string SubtaskHookerClassPostfix = "SubtaskHooker";
        private const string TaskConfigerClassPostfix = "TaskConfiger";
        /// <summary>
        /// Returns an empty sequence when type does not parse as a TaskType. A null language falls
        /// back to the current culture's name, and null disabled functions means none are disabled.
        /// The result is lazy, so localisation happens as the caller enumerates.
        /// </summary>
        public static IEnumerable<EditableTaskDto> GetEditableTasks(string type, string i_lang, string[] disabledFucntions)
        {
            EditableTask.TaskType _type;
            var lang = i_lang ?? CultureInfo.CurrentCulture.Name;
            // Entries with a null Function always pass the Contains filter, unless the disabled
            // list itself contains null.
            var disabled = disabledFucntions ?? new string[] {};
            // ReSharper disable once SimplifyConditionalTernaryExpression
            return
                Enum.TryParse(type, out _type)
                ? s_editableTasks?
                    .Where(t => t.Type == _type && !disabled.Contains(t.Function))
                    .Select(t =>
                            new EditableTaskDto
                            {
                                OwnerClass = t.OwnerClass,
                                Title = L10N.X(t.L10N, t.Title, lang),
                                TitleWithCategory = GetL10nTitle(t.L10N, t.Title, lang),
                                Path = t.Path,
                                Description = L10N.X(t.L10N, t.Description, lang),
                                Batchable = t.Batchable
                            })
                : Enumerable.Empty<EditableTaskDto>();
        }

        /// <summary>
        /// Tries key + ".create" first. A lookup result equal to the requested key is treated as
        /// missing, and the plain key is looked up instead. Example: Title "t.scan" looks up
        /// "t.scan.create"; if that comes back as "t.scan.create", the result is the text for
        /// "t.scan".
        /// </summary>
        private static string GetL10nTitle(string res, string key, string lang)
        {
            var key2 = key + ".create";
            var l10nTitle = L10N.X(res, key2, lang);
            if (l10nTitle == key2)
            {
                l10nTitle = L10N.X(res, key, lang);
            }
            return l10nTitle;
        }

        /// <summary>
        /// Uses the current culture and disables no functions.
        /// </summary>
        public static IEnumerable<EditableTaskDto> GetEditableTasks(string type)
        {
            return GetEditableTasks(type, null, null);
        }

        /// <summary>
        /// Returns the shared static dictionary itself, not a copy, so callers must not change it.
        /// </summary>
        public static IDictionary<string, string> GetOwnerClassToFunctionMap()
        {
            return s_ownerClassToFunctionMap;
        }

        #endregion

        #region Scheduled task target

        /// <summary>
        /// Groups the stored target rows by their Target string. Keys that do not parse as a
        /// TargetType are dropped, and the rest are parsed. Example: rows (D,x), (D,y) and (G,z)
        /// give {D: [x, y], G: [z]}. No rows give an empty dictionary; a null result from the
        /// accessor gives null.
        /// </summary>
        public IDictionary<TaskTargetNode.TargetType, ICollection<Guid>> GetTaskTargets(Guid i_taskId)
        {
            var targets = db.GetTaskTargets(i_taskId);
            if (targets == null) return null;
            var dict = (from t in targets
                        group t by t.Target)
                       .ToDictionary(g => g.Key, g => (ICollection<Guid>)g.Select(t => t.TargetId).ToList())
                       .Where(p => Enum.TryParse<TaskTargetNode.TargetType>(p.Key, out var type))
                       .ToDictionary(
                            p => (TaskTargetNode.TargetType)Enum.Parse(typeof(TaskTargetNode.TargetType), p.Key),
                            p => p.Value);
            return dict;
        }

        /// <summary>
        /// Collects failed or cancelled subtasks of the instance whose node still exists. Existing
        /// devices are grouped under D with device ids, existing agents under A with agent ids, and
        /// the rest are dropped. GetNodeType opens a NodeProvider for each such subtask.
        /// </summary>
        public IDictionary<TaskTargetNode.TargetType, ICollection<Guid>> GetRecoveryTargets(Guid i_instanceId)
        {
            var instances = db.GetSubtaskInstances(i_instanceId);
            if (instances == null) return null;
            var dict = instances.AsEnumerable()
                                .Where(t => failedStautses.Contains(t.Status))
                                .Select(t => new { Type = GetNodeType(t.DeviceId, t.AgentId),
                                                   DeviceId = t.DeviceId,
                                                   AgentId = t.AgentId})
                                .Where(t => t.Type!= -1)
                                .GroupBy(t => t.Type)
                                .ToDictionary(g => g.Key == 0 ? TaskTargetNode.TargetType.D : TaskTargetNode.TargetType.A, g => (ICollection<Guid>)(g.Key == 0 ? g.Select(t => t.DeviceId).ToList() : g.Select(t => t.AgentId).ToList()));

            return dict;

        }

        /// <summary>
        /// Returns 0 for an existing device, 1 for an existing agent and -1 otherwise. A non-empty
        /// device id takes precedence: if that device is gone the result is -1, and the agent id is
        /// never checked.
        /// </summary>
        private int GetNodeType(Guid deviceId, Guid agentId)
        {
            using (var provider = new NodeProvider())
            {
                if (deviceId != Guid.Empty)
                {
                    return provider.GetDevice(deviceId) != null? 0 : -1;
                }
                else if(agentId != Guid.Empty)
                {
                    return provider.GetAgent(agentId) != null? 1 : -1;
                }
                else
                {
                    return -1;
                }
            }
        }
        

        /// <summary>
        /// Flattens the dictionary into one row per id, with the type stored as its enum name,
        /// which is the form DeleteTarget later matches on. The accessor replaces the task's
        /// targets, then the task is re-read and sent through UpdateTask, so it returns null when
        /// ValidateExecuteTime fails.
        /// </summary>
        public ScheduledTask SetTaskTargets(Guid i_taskId,
                                            IDictionary<TaskTargetNode.TargetType, ICollection<Guid>> i_targets)
        {
            var entities = new List<TaskTargetNodeEntity>();
            foreach (var p in i_targets)
            {
                foreach (var id in p.Value)
                {
                    entities.Add(new TaskTargetNodeEntity
                    {
                        TaskId = i_taskId,
                        TargetId = id,
                        Target = p.Key.ToString()
                    });
                }
            }
            db.SetTaskTargets(i_taskId, entities);
            return UpdateTask(GetTask(i_taskId));
        }

        /// <summary>
        /// Direct device ids are matched against all devices, so ids of devices that no longer
        /// exist drop out. Members of each target group are then merged in. Groups that are missing
        /// or report null members are skipped.
        /// </summary>
        public IEnumerable<DeviceBase> GetTaskTargetDevices(Guid i_taskid)
        {
            var dict = GetTaskTargets(i_taskid);
            var devices = new Dictionary<Guid, DeviceBase>();
            using (var provider = new NodeProvider())
            {
                if (dict.ContainsKey(TaskTargetNode.TargetType.D))
                {
                    devices = provider.GetAllDevices().Join(dict[TaskTargetNode.TargetType.D], a => a.DeviceId, b => b, (a, b) => a)
                                                      .ToDictionary(d => d.DeviceId);
                }
                if (dict.ContainsKey(TaskTargetNode.TargetType.G))
                {
                    foreach (var groupId in dict[TaskTargetNode.TargetType.G])
                    {
                        var group = provider.GetDeviceGroup(groupId);
                        if (group == null)
                        {
                            continue;
                        }
                        var ds = provider.GetGroupMembers(group);
                        if (ds == null)
                        {
                            continue;
                        }
                        // Keyed by DeviceId, so a device that is both a direct target and a group
                        // member appears once. The later entry replaces the earlier one.
                        ds.ToList().ForEach(d => devices[d.DeviceId] = d);
                    }
                }
            }
            return devices.Values;
        }

        /// <summary>
        /// get taks targets without group
        /// to support remove scanner branch
        /// </summary>
        /// <param name="i_taskid">task id</param>
        /// <returns>device list</returns>
        public IEnumerable<DeviceBase> GetTaskTargetDevicesWithoutGroup(Guid i_taskid)
        {
            var dict = GetTaskTargets(i_taskid);

            if (dict.ContainsKey(TaskTargetNode.TargetType.D))
            {
                using (var provider = new NodeProvider())
                {
                   // ToList finishes inside the using block, before the NodeProvider is disposed.
                   // The meaning of the second argument to GetDevices is whatever NodeProvider
                   // defines.
                   return provider.GetDevices(dict[TaskTargetNode.TargetType.D],true).ToList();
                }
            }                  
            else
            {
                return new List<DeviceBase>();
            }  
            
        }

        /// <summary>
        /// Agent ids that no longer resolve are skipped. Tasks with no A targets give an empty
        /// sequence.
        /// </summary>
        public IEnumerable<Agent> GetTaskTargetAgents(Guid i_taskid)
        {
            using (var provider = new NodeProvider())
            {
                var dict = GetTaskTargets(i_taskid);
                if (dict.ContainsKey(TaskTargetNode.TargetType.A))
                {
                    // Materialised before the using block ends, because each item calls the
                    // provider.
                    return (from id in dict[TaskTargetNode.TargetType.A]
                           let agent = provider.GetAgent(id)
                           where agent != null
                           select agent).ToList();
                }
                return Enumerable.Empty<Agent>();
            }
        }

        /// <summary>
        /// Registered in the static constructor. It removes D rows whose TargetId equals the
        /// deleted device's id.
        /// </summary>
        private static void DeleteDeviceTarget(Guid id)
        {
            DeleteTaskTarget(id, TaskTargetNode.TargetType.D.ToString());
        }

        /// <summary>
        /// Removes G target rows for a deleted group.
        /// </summary>
        private static void DeleteGroupTarget(Guid id)
        {
            DeleteTaskTarget(id, TaskTargetNode.TargetType.G.ToString());
        }

        /// <summary>
        /// Removes A target rows for a deleted agent.
        /// </summary>
        private static void DeleteAgentTarget(Guid id)
        {
            DeleteTaskTarget(id, TaskTargetNode.TargetType.A.ToString());
        }

        /// <summary>
        /// These callbacks are static, so each opens and disposes its own provider to reach the
        /// database.
        /// </summary>
        private static void DeleteTaskTarget(Guid id, String target)
        {
            using (var provider = new TaskControlProvider())
            {
                provider.DeleteTarget(id, target);
            }
        }

        /// <summary>
        /// Deletes every task's target rows matching both the type string and the id. The accessor
        /// is called only when at least one row matches.
        /// </summary>
        private void DeleteTarget(Guid id, string target)
        {
            var targets = db.GetTaskTargets().Where(x => x.Target == target && x.TargetId == id).ToArray();
            if (targets.Any())
            {
                db.DeleteTaskTargets(targets);
            }
        }

        /// <summary>
        /// A null or empty list removes all region rows for the task. Anything else is stored as
        /// the task's region set.
        /// </summary>
        public void UpdateScheduledTasksRegions(Guid taskId, List<Guid> regionIds)
        {
            if (regionIds != null && regionIds.Any())
            {
                db.SetTaskRegions(taskId, regionIds);
            }
            else
            {
                db.RemoveTaskRegions(taskId);
            }
        }

        /// <summary>
        /// Returns null when the task's region ids are null. Ids are not filtered, so each one
        /// yields whatever GetRegion returns for it.
        /// </summary>
        public IEnumerable<Region> GetTaskRegions(Guid taskId)
        {
            List<Guid> regionIds = GetTaskRegionIds(taskId)?.ToList();
            if (regionIds != null)
            {
                using (var provider = new NodeProvider())
                {
                    return regionIds.Select(id => provider.GetRegion(id)).ToList();
                }
            }

            return null;
        }

        /// <summary>
        /// The null-conditional chain passes a null accessor result through as null.
        /// </summary>
        public IEnumerable<Guid> GetTaskRegionIds(Guid taskId)
        {
            var scheduledTasksNRegionsEntities = db.GetRegionsByTaskId(taskId);
            var regionIds = scheduledTasksNRegionsEntities?.Select(sr => sr.RegionId);
            return regionIds?.ToList();
        }

        #endregion

        #region TaskInstance

        /// <summary>
        /// Newest first by CreatedDate.
        /// </summary>
        public IEnumerable<TaskInstance> GetTaskInstances()
        {
            return db.GetTaskInstances().OrderByDescending(e => e.CreatedDate)
                     .Select(ModelConverter.EntityToTaskInstance);
        }

        /// <summary>
        /// A null type returns every type. When the query sorts by EndedDate, a selector maps a
        /// missing end date to DateTime.MaxValue, so unfinished instances sort after all finished
        /// ones in ascending order and before them in descending order.
        /// </summary>
        public IEnumerable<TaskInstance> GetTaskInstances(int? type, Query i_query = null)
        {
            if (i_query != null && i_query.Sort.Name == TASKLOG_DATECOLUMN_KEY)
            {
                Expression<Func<TaskInstanceEntity, DateTime?>> selector = t => (t.EndedDate == null ? DateTime.MaxValue : (DateTime?)t.EndedDate);
                // Replaces any selectors already set on the caller's Query object.
                i_query.Selectors = new Dictionary<string, LambdaExpression> { { TASKLOG_DATECOLUMN_KEY, selector } };

                return db.GetTaskInstances().Where(e => type == null || e.Type == type)
                       .ExecuteQuery(i_query)
                       .Select(ModelConverter.EntityToTaskInstance);
            }
            return db.GetTaskInstances().Where(e => type == null || e.Type == type)
                     .OrderByDescending(e => e.CreatedDate)
                     .ExecuteQuery(i_query)
                     .Select(ModelConverter.EntityToTaskInstance);
        }

        /// <summary>
        /// Instances of one owner class, newest first by CreatedDate.
        /// </summary>
        public IEnumerable<TaskInstance> GetTaskInstances(string i_owner)
        {
            return (from e in db.GetTaskInstances()
                    where e.OwnerClass == i_owner
                    orderby e.CreatedDate descending
                    select e)
                   .Select(ModelConverter.EntityToTaskInstance);
        }

        public TaskInstance GetTaskInstance(Guid i_id)
        {
            return ModelConverter.EntityToTaskInstance(db.GetTaskInstance(i_id));
        }

        public IEnumerable<TaskInstance> GetChildrenTaskInstance(Guid batchTaskId)
        {
            return db.GetChildrenTaskInstances(batchTaskId)
                     .Select(ModelConverter.EntityToTaskInstance);
        }

        public TaskInstance AddTaskInstance(TaskInstance i_task)
        {
            var entity = ModelConverter.TaskInstanceToEntity(i_task, db);
            return ModelConverter.EntityToTaskInstance(db.AddTaskInstance(entity));
        }

        public TaskInstance UpdateTaskInstance(TaskInstance i_task)
        {
            var entity = ModelConverter.TaskInstanceToEntity(i_task, db);
            return ModelConverter.EntityToTaskInstance(db.UpdateTaskInstance(entity));
        }

        /// <summary>
        /// Converts to an entity without saving anything.
        /// </summary>
        public TaskInstanceEntity GetTaskInstanceEntity(TaskInstance i_task)
        {
            return ModelConverter.TaskInstanceToEntity(i_task, db);
        }

        /// <summary>
        /// Passes the cutoff to the accessor, which decides which instances to purge.
        /// </summary>
        public void DeleteOldTaskInstances(DateTime i_epoch)
        {
            db.PurgeTaskInstances(i_epoch);
        }

        /// <summary>
        /// Ends the instance only when no subtask is still pending. The status is chosen in
        /// priority order: COMPLETED_FAILED, then COMPLETED_PARTIAL, then CANCELED, otherwise
        /// COMPLETED. Example: {COMPLETED: 5, CANCELED: 1} ends as CANCELED, while {CANCELED: 2,
        /// COMPLETED_FAILED: 1} ends as COMPLETED_FAILED.
        /// </summary>
        public void TaskEndedIfAllSubtaskEnded(Guid instanceId)
        {
            if (IsAllSubtasksEnded(instanceId))
            {
                var progress = GetTaskProgress(instanceId);
                var result = TaskStatus.COMPLETED;
                if (progress.ContainsKey(TaskStatus.COMPLETED_FAILED) && progress[TaskStatus.COMPLETED_FAILED] != 0)
                {
                    result = TaskStatus.COMPLETED_FAILED;
                }
                else if (progress.ContainsKey(TaskStatus.COMPLETED_PARTIAL) && progress[TaskStatus.COMPLETED_PARTIAL] != 0)
                {
                    result = TaskStatus.COMPLETED_PARTIAL;
                }
                else if (progress.ContainsKey(TaskStatus.CANCELED) && progress[TaskStatus.CANCELED] != 0)
                {
                    result = TaskStatus.CANCELED;
                }
                TaskEnded(instanceId, result, null);
            }
        }

        /// <summary>
        /// Does nothing for an unknown instance. Otherwise it saves the status, the current UTC end
        /// time and the result, runs the runner's OnEndTask, queues a TaskEnd webhook, and queues a
        /// mail only when the instance has notify conditions and a notifier produces one.
        /// </summary>
        public void TaskEnded(Guid i_instanceId, TaskStatus i_status, string i_result)
        {
            var task = db.GetTaskInstance(i_instanceId);
            if (task == null)
            {
                return;
            }
            task.Status = i_status;
            task.EndedDate = DateTime.UtcNow;
            task.Result = i_result;
            //更新task状态,避免掉并发造成的报错
            try
            {
                db.UpdateTaskInstance(task);
            }
            catch (Exception e) when(e is AggregateException && e.InnerException is DbUpdateConcurrencyException || e is DbUpdateConcurrencyException)
            {
                // On a concurrency conflict the instance is fetched and reloaded from the
                // database, so it carries current values. The same three fields are applied and
                // saved once more; a second conflict is not caught.
                var anotherTask = db.GetTaskInstance(i_instanceId);
                db.ReloadTaskInstance(anotherTask);
                anotherTask.Status = i_status;
                anotherTask.EndedDate = DateTime.UtcNow;
                anotherTask.Result = i_result;
                db.UpdateTaskInstance(anotherTask);
            }

            try
            {
                // A missing runner for the owner class is ignored. Any other exception from Create
                // or OnEndTask leaves the method, and no webhook or mail is sent.
                var runner = s_runnerFactory.Create(task.OwnerClass);
                runner.OnEndTask(i_instanceId);
            }
            catch (KeyNotFoundException)
            {
            }

            var taskInstance = GetTaskInstance(task.InstanceId);
            // If JsonEncrypt can parse the contents and reports they need encryption, they are
            // masked with "*****" on this copy only. The masked model is not written back here.
            var encrypt = new JsonEncrypt(taskInstance.Contents);
            if (encrypt.CanParse() && encrypt.NeedEncrypt())
            {
                taskInstance.Contents = encrypt.Encrypt("*****");
            }

            SendWebhookService.Instance.Enqueue(new WebHookMessage
            {
                Event = "TaskEnd",
                Content = JsonConvert.SerializeObject(taskInstance?.ToDto())
            });

            // The webhook has already been queued at this point. Only the mail depends on
            // NotifyConditions.
            if (task.NotifyConditions == 0)
            {
                return;
            }
            var notification = CreateMailNotifiaction(task);
            if (notification != null)
            {
                SendEmailService.Instance.Enqueue(notification);
            }
        }

        public MailNotification CreateMailNotifiaction(TaskInstanceEntity taskInstanceEntity)
        {          
            // Only the first registered notifier is used. With none registered the result is null,
            // and TaskEnded sends no mail.
            if (s_notifiers.Names.Any())
            {
                ITaskNotifier notifier = s_notifiers.Create(s_notifiers.Names.ElementAt(0));
                var taskIns = ModelConverter.EntityToTaskInstance(taskInstanceEntity);
                return notifier.CreateMailNotifiaction(taskIns);
            }

            return null;
        }

        /// <summary>
        /// Only NEW or WAITING instances move to CANCELING. Instances in other statuses, or missing
        /// ones, are left unchanged.
        /// </summary>
        public void MarkTaskCanceling(Guid i_instanceId)
        {
            var task = db.GetTaskInstance(i_instanceId);
            if (task != null)
            {
                if (task.Status == TaskStatus.NEW || task.Status == TaskStatus.WAITING)
                {
                    task.Status = TaskStatus.CANCELING;
                    db.UpdateTaskInstance(task);
                }
            }
        }

        /// <summary>
        /// Device and Agent targets count their subtasks grouped by the stored status string, parsed
        /// without regard to case. A Manager target reports its own status with a count of 1. Any
        /// other target, or a missing instance, gives an empty dictionary.
        /// </summary>
        public IDictionary<TaskStatus, int> GetTaskProgress(Guid i_instanceId)
        {
            var task = db.GetTaskInstance(i_instanceId);
            if (task == null)
            {
                return new Dictionary<TaskStatus, int>();
            }
            if (task.Target == ScheduledTask.TaskTarget.Device || task.Target == ScheduledTask.TaskTarget.Agent)
            {
                // Enum.Parse throws if a stored status string matches no TaskStatus name.
                return (from subtask in db.GetSubtaskInstances(i_instanceId)
                        group subtask by subtask.Status_ into g
                        select new
                               {
                                   Status = g.Key,
                                   Count = g.Count()
                               })
                    .ToDictionary(x => (TaskStatus)Enum.Parse(typeof(TaskStatus), x.Status, true),
                                  x => x.Count);
            }
            if (task.Target == ScheduledTask.TaskTarget.Manager)
            {
                return new Dictionary<TaskStatus, int>
                                {
                                    {task.Status, 1}
                                };
            }
            return new Dictionary<TaskStatus, int>();
        }

        /// <summary>
        /// False when the progress is empty. Otherwise true if any requested status has a nonzero
        /// count. Example: {NEW: 0, COMPLETED: 4} with NEW asked for gives false.
        /// </summary>
        private bool ExistSubtaskOfStatuses(Guid i_instanceId, params TaskStatus[] i_statuses)
        {
            var counts = GetTaskProgress(i_instanceId);
            return counts.Count() != 0 && i_statuses.Any(s => counts.ContainsKey(s) && counts[s] != 0);
        }

        /// <summary>
        /// A subtask counts as pending only if it is WAITING, NEW or CANCELING. Empty progress,
        /// such as a Manager target or a missing instance, counts as all ended.
        /// </summary>
        private bool IsAllSubtasksEnded(Guid i_instanceId)
        {
            return !ExistSubtaskOfStatuses(i_instanceId, TaskStatus.WAITING, TaskStatus.NEW, TaskStatus.CANCELING);
        }

        #endregion

        #region TaskInstance Config

        /// <summary>
        /// Returns null when the instance id is not a Guid, or when the factory yields null for the
        /// configer name.
        /// </summary>
        public static string GetTaskConfig(string i_configer,
                                           string i_instanceId, string i_name, params string[] i_args)
        {
            if (Guid.TryParse(i_instanceId, out var instanceId))
            {
                var c = s_configerFactory.Create(i_configer);
                if (c != null)
                {
                    return c.GetConfig(instanceId, i_name, i_args);
                }
            }
            return null;
        }

        #endregion

        #region Subtask

        public void DeleteTaskInstance(Guid i_instanceId)
        {
            db.DeleteTaskInstance(i_instanceId);
        }

        /// <summary>
        /// With no query, results are ordered by end date descending, with unfinished subtasks
        /// first.
        /// </summary>
        public IEnumerable<SubtaskInstance> GetSubtaskInstances(Guid i_instanceId, Query i_query = null)
        {
            var subtaskInstances = db.GetSubtaskInstances(i_instanceId);
            return QuerySubtaskInstances(subtaskInstances, i_query);
        }

        public IEnumerable<SubtaskNDeviceInstanceEntity> GetSubtaskNDeviceInstances(IEnumerable<DeviceBase> devices, Guid i_instanceId, string deviceName4Removed, Query i_query = null)
        {
            // Subtasks are loaded into memory and left-joined to the given devices, so every
            // subtask is kept. One without a matching device gets deviceName4Removed, IPv4 0 and
            // empty strings. A device id listed twice in devices yields two rows. AsQueryable here
            // works over the in-memory list.
            var subtaskNDeviceInstances =
                db.GetSubtaskInstances(i_instanceId)
                    .ToList()
                    .GroupJoin(devices, 
                          subtask => subtask.DeviceId, 
                          device => device.DeviceId, 
                          (subtasklog, devicex) => new { subtasklog, devicex })
                    .SelectMany(
                          subtaskAndDevice => subtaskAndDevice.devicex.DefaultIfEmpty(), 
                          (subtaskAndDevice, device) => new SubtaskNDeviceInstanceEntity {
                            InstanceId = subtaskAndDevice.subtasklog.InstanceId,
                            AgentId = subtaskAndDevice.subtasklog.AgentId,
                            DeviceId = subtaskAndDevice.subtasklog.DeviceId,
                            Contents = subtaskAndDevice.subtasklog.Contents,
                            Status = subtaskAndDevice.subtasklog.Status,
                            Result = subtaskAndDevice.subtasklog.Result,
                            EndedDate = subtaskAndDevice.subtasklog.EndedDate,
                            DeviceName = device?.DeviceName ?? deviceName4Removed,
                            IPv4Address = device?.IPv4Address != null ? NetUtils.IPv4AddressToLong(device.IPv4Address) : 0L,
                            Location = device?.Location ?? "",
                            Hostname = device?.Hostname ?? "",
                            MacAddress = device?.PhysicalAddress?.ToString() ?? "",
                            SerialNumber = device?.SerialNumber ?? "",
                      })
                    .ToList().AsQueryable();

            return QuerySubtaskNDeviceInstances(subtaskNDeviceInstances, i_query);
        }

        public IEnumerable<SubtaskNDeviceInstanceEntity> GetSubtaskNExistingDeviceInstances(IEnumerable<DeviceBase> devices, Guid i_instanceId, Query i_query = null)
        {
            // Inner join, so subtasks whose DeviceId has no match in devices are dropped,
            // including agent-level subtasks with an empty device id.
            var subtaskNDeviceInstances =
            db.GetSubtaskInstances(i_instanceId)
                .ToList()
                .Join(
                    devices,
                    subtask => subtask.DeviceId,
                    device => device.DeviceId,
                    (subtasklog, devicebase) => new SubtaskNDeviceInstanceEntity
                    {
                        InstanceId = subtasklog.InstanceId,
                        AgentId = subtasklog.AgentId,
                        DeviceId = subtasklog.DeviceId,
                        Contents = subtasklog.Contents,
                        Status = subtasklog.Status,
                        Result = subtasklog.Result,
                        EndedDate = subtasklog.EndedDate,
                        DeviceName = devicebase.DeviceName,
                        IPv4Address = NetUtils.IPv4AddressToLong(devicebase.IPv4Address),
                        Location = devicebase.Location,
                        Hostname = devicebase.Hostname,
                        MacAddress = devicebase.PhysicalAddress?.ToString() ?? "",
                        SerialNumber = devicebase.SerialNumber
                    })
                .ToList()
                .AsQueryable();

            return QuerySubtaskNDeviceInstances(subtaskNDeviceInstances, i_query);
        }

        public IEnumerable<SubtaskInstance> GetBatchChildrenSubtaskInstances(Guid batchTaskId, Guid devId)
        {
            // Not materialised. The child ids sequence is used inside the Where below rather than
            // being loaded first.
            var childInstancesIds = db.GetChildrenTaskInstances(batchTaskId).Select(instance => instance.InstanceId);
            return db.GetSubtaskInstances()
                     .Where(instance => childInstancesIds.Contains(instance.InstanceId)
                                        && instance.DeviceId == devId)
                     .Select(ModelConverter.EntityToSubtaskInstance);
        }

        /// <summary>
        /// Without a query, rows are ordered by EndedDate descending with null treated as
        /// DateTime.MaxValue, so unfinished subtasks come first. Example: ends of null, 09:00 and
        /// 10:00 are ordered null, 10:00, 09:00.
        /// </summary>
        private IEnumerable<SubtaskInstance> QuerySubtaskInstances(IQueryable<SubtaskInstanceEntity> subtaskInstances, Query i_query)
        {
            if (i_query == null)
            {
                subtaskInstances = subtaskInstances.OrderByDescending(e => ((DateTime?)e.EndedDate ?? DateTime.MaxValue));
            }
            else
            {
                subtaskInstances = subtaskInstances.ExecuteQuery(i_query);
            }

            return subtaskInstances.Select(ModelConverter.EntityToSubtaskInstance);
        }

        /// <summary>
        /// Uses the same default ordering as QuerySubtaskInstances.
        /// </summary>
        private IEnumerable<SubtaskNDeviceInstanceEntity> QuerySubtaskNDeviceInstances(IQueryable<SubtaskNDeviceInstanceEntity> subtaskNDeviceInstances, Query i_query)
        {
            if (i_query == null)
            {
                subtaskNDeviceInstances = subtaskNDeviceInstances.OrderByDescending(e => ((DateTime?)e.EndedDate ?? DateTime.MaxValue));
            }
            else
            {
                subtaskNDeviceInstances = subtaskNDeviceInstances.ExecuteQuery(i_query);
            }

            //not similiar with QuerySubtaskInstances, it has one to one relationship with subtask and device, each item in subtasks list has conresponding device.
            return subtaskNDeviceInstances;
        }

        /// <summary>
        /// Subtasks of one agent for the instance, unfinished first.
        /// </summary>
        public IEnumerable<SubtaskInstance> GetSubtaskInstances(Guid i_instanceId, Guid i_agentId)
        {
            return db.GetSubtaskInstances(i_instanceId, i_agentId)
                     .OrderByDescending(e => ((DateTime?)e.EndedDate ?? DateTime.MaxValue))
                     .Select(ModelConverter.EntityToSubtaskInstance);
        }

        public SubtaskInstance GetSubtaskInstance(Guid i_instanceId, Guid i_agentId, Guid i_deviceId)
        {
            return ModelConverter.EntityToSubtaskInstance(db.GetSubtaskInstance(i_instanceId, i_agentId,
                                                                                i_deviceId));
        }

        public SubtaskInstance AddSubtaskInstance(SubtaskInstance i_instance)
        {
            var entity = ModelConverter.SubtaskInstanceToEntity(i_instance, db);
            return ModelConverter.EntityToSubtaskInstance(db.AddSubtaskInstance(entity));
        }

        public IEnumerable<SubtaskInstance> BulkAddSubtaskInstances(IEnumerable<SubtaskInstance> subtasks)
        {
            // The conversion is lazy. The accessor receives a deferred sequence, and the returned
            // models are produced only as the caller enumerates.
            var entities = subtasks.Select(subtask =>
                                           ModelConverter.SubtaskInstanceToEntity(subtask, db));
            return db.BulkAddSubtaskInstances(entities).Select(
                                                               entity =>
                                                               ModelConverter.EntityToSubtaskInstance(entity));
        }

        public IEnumerable<SubtaskInstanceEntity> GetSubtaskInstancesEntities(Guid i_instanceId)
        {
            return db.GetSubtaskInstances(i_instanceId).AsEnumerable();

        }

        public IEnumerable<SubtaskInstance> BulkUpdateSubtaskInstancesByStatus(IEnumerable<SubtaskInstanceEntity> subtasks,TaskStatus status)
        {
            return db.BulkUpdateSubtaskInstancesByStatus(subtasks, status).Select(
                                                                                  entity =>
                                                                                  ModelConverter.EntityToSubtaskInstance(entity));
        }

        /// <summary>
        /// Chooses the active agents that pass the predicate, forces the template's DeviceId to
        /// empty, and has the accessor store one copy per agent through the AgentId setter. Returns
        /// the chosen ids, which may be empty.
        /// </summary>
        public IEnumerable<Guid> AddAgentSubtaskInstances(SubtaskInstance i_instance, Func<Agent, bool> i_predicate)
        {
            var ids = new List<Guid>();
            using (var provider = new NodeProvider())
            {
                ids = (from a in provider.GetAgents()
                       where a.State == AgentDTO.AgentState.ACTIVE && i_predicate(a)
                       select a.AgentId)
                       .ToList();
            }
            var entity = ModelConverter.SubtaskInstanceToEntity(i_instance, db);
            entity.DeviceId = Guid.Empty;
            db.AddSubtaskInstances(ids, entity,(e,id) => e.AgentId = id);
            return ids;
        }

        /// <summary>
        /// For each active agent, the devices assigned to it are filtered by the predicate and
        /// written in chunks of 500. Example: 1,203 matching devices lead to three accessor calls,
        /// for 500, 500 and 203 ids. Only agents with at least one matching device are returned.
        /// </summary>
        public IEnumerable<Guid> AddDeviceSubtaskInstances(SubtaskInstance i_instance, Func<DeviceBase, bool> i_predicate)
        {
            var entity = ModelConverter.SubtaskInstanceToEntity(i_instance, db);
            var ids = new List<Guid>();
            using (var provider = new NodeProvider())
            {
                ids = (from a in provider.GetAgents()
                       where a.State == AgentDTO.AgentState.ACTIVE
                       select a.AgentId)
                      .ToList();
            }
            var updatedAgents = new HashSet<Guid>();
            foreach (var agentId in ids)
            {
                IEnumerable<Guid> devIds;
                using (var provider = new NodeProvider())
                {
                    devIds = (from d in provider.GetDevicesAsssignedToAgent(agentId)
                              where i_predicate(d)
                              select d.DeviceId)
                                       .ToList();
                }
                // Agents with no matching device are skipped and left out of the returned set.
                if (devIds.Count() == 0) continue;

                updatedAgents.Add(agentId);

                //the first and simple solution is to slice request into chunks, 
                //don't affect existing business logic so much
                foreach (var idBatch in devIds.SliceIntoChunk(500))
                {
                    // The same template entity is passed on every call, with AgentId reassigned
                    // before each one and DeviceId set per id by the callback.
                    entity.AgentId = agentId;
                    db.AddSubtaskInstances(idBatch, entity, (e, id) => e.DeviceId = id);
                }
            }
            return updatedAgents;
        }

        /// <summary>
        /// Looks up the subtask by instance, agent and device id, and does nothing if it is not
        /// found. Otherwise it copies Result, Status and EndedDate, saves, and then may close the
        /// whole instance.
        /// </summary>
        public void UpdateSubtaskInstance(SubtaskInstance i_instance)
        {
            var task = db.GetSubtaskInstance(i_instance.InstanceId, i_instance.AgentId, i_instance.DeviceId);
            if (task != null)
            {
                task.Result = i_instance.Result;
                task.Status = i_instance.Status;
                task.EndedDate = i_instance.EndedDate;
                db.UpdateSubtaskInstance(task);
                //Update parent task instance's EndedDate to support to query by it in RecoveryQuery.
                if (task.Status == TaskStatus.NEW)
                {
                    var taskInstance = db.GetTaskInstance(i_instance.InstanceId);
                    if (taskInstance.ParentInstanceId != null)
                    {
                        var parentTask = db.GetSubtaskInstance(taskInstance.ParentInstanceId.Value,
                            i_instance.AgentId, i_instance.DeviceId);
                        if (parentTask != null)
                        {
                            parentTask.EndedDate = i_instance.EndedDate;
                            db.UpdateSubtaskInstance(parentTask);
                        }
                    }
                }

                // The roll-up runs only when this subtask is terminated and no subtask is still
                // pending. The final status follows the same priority as in
                // TaskEndedIfAllSubtaskEnded.
                if (task.IsTerminated() && IsAllSubtasksEnded(task.InstanceId))
                {
                    var progress = GetTaskProgress(task.InstanceId);
                    TaskStatus result = TaskStatus.COMPLETED;
                    if (progress.ContainsKey(TaskStatus.COMPLETED_FAILED) && progress[TaskStatus.COMPLETED_FAILED] != 0)
                    {
                        result = TaskStatus.COMPLETED_FAILED;
                    }
                    else if (progress.ContainsKey(TaskStatus.COMPLETED_PARTIAL) && progress[TaskStatus.COMPLETED_PARTIAL] != 0)
                    {
                        result = TaskStatus.COMPLETED_PARTIAL;
                    }
                    else if (progress.ContainsKey(TaskStatus.CANCELED) && progress[TaskStatus.CANCELED] != 0)
                    {
                        result = TaskStatus.CANCELED;
                    }
                    TaskEnded(task.InstanceId, result, null);
                }
            }
        }

        public void UpdateSubtaskInstance(SubtaskInstanceDTO i_dto)
        {
            // A null result from the conversion is ignored, and nothing is updated.
            var instance = ModelConverter.DtoToSubtaskInstance(i_dto);
            if (instance != null)
            {
                this.UpdateSubtaskInstance(instance);
            }
        }

        /// <summary>
        /// Returns the input unchanged when Hooker is blank or names no registered hooker; the
        /// unknown name is logged as a warning. Otherwise the hooker's Hook output replaces it.
        /// </summary>
        public static SubtaskInstanceDTO HookSubtaskInstanceResult(SubtaskInstanceDTO i_in)
        {
            if (!string.IsNullOrWhiteSpace(i_in.Hooker))
            {
                SubtaskHooker hooker = null;
                try
                {
                    hooker = s_hookerFactory.Create(i_in.Hooker);
                }
                catch (KeyNotFoundException ex)
                {
                    s_logger.Warn(ex.Message);
                }
                if (hooker != null)
                {
                    return hooker.Hook(i_in);
                }
            }
            return i_in;
        }

        #endregion

        #region DirectSubtask

        public DirectSubtaskInstance GetDirectSubtaskInstance(Guid i_instanceId)
        {
            return ModelConverter.EntityToDirectSubtaskInstance(db.GetDirectSubtaskInstance(i_instanceId));
        }

        public DirectSubtaskInstance AddDirectSubtaskInstance(DirectSubtaskInstance i_instance)
        {
            var entity = ModelConverter.DirectSubtaskInstanceToEntity(i_instance, db);
            return ModelConverter.EntityToDirectSubtaskInstance(db.AddDirectSubtaskInstance(entity));
        }

        /// <summary>
        /// Copies Result, Status and EndedDate onto the stored row. Returns null when no row exists
        /// for the instance id.
        /// </summary>
        public DirectSubtaskInstance UpdateDirectSubtaskInstance(DirectSubtaskInstance i_instance)
        {
            var task = db.GetDirectSubtaskInstance(i_instance.InstanceId);
            if (task != null)
            {
                task.Result = i_instance.Result;
                task.Status = i_instance.Status;
                task.EndedDate = i_instance.EndedDate;
                return ModelConverter.EntityToDirectSubtaskInstance(db.UpdateDirectSubtaskInstance(task));
            }
            return null;
        }

        public void UpdateDirectSubtaskInstance(SubtaskInstanceDTO i_dto)
        {
            // The conversion receives db. A null result means no update is made.
            var instance = ModelConverter.DtoToDirectSubtaskInstance(i_dto, db);
            if (instance != null)
            {
                this.UpdateDirectSubtaskInstance(instance);
            }
        }

        public void DeleteDirectSubtaskInstance(Guid instanceId)
        {
            db.DeleteDirectSubtaskInstance(instanceId);
        }

        public void DeleteDirectSubtaskInstancesByDeviceIds(IEnumerable<Guid> deviceIds)
        {
            db.DeleteDirectSubtaskInstancesByDeviceIds(deviceIds);
        }

        public void DeleteOldDirectSubtaskInstances(DateTime i_epoch)
        {
            db.DeleteOldDirectSubtaskInstances(i_epoch);
        }

        public DirectSubtaskInstance ToDirectSubtaskInstance(SubtaskInstanceDTO dto)
        {
            return ModelConverter.DtoToDirectSubtaskInstance(dto, db);
        }

        /// <summary>
        /// Same lookup and fallback as HookSubtaskInstanceResult, but it calls HookDirect.
        /// </summary>
        public static SubtaskInstanceDTO HookDirectSubtaskInstanceResult(
            SubtaskInstanceDTO i_in)
        {
            if (!string.IsNullOrWhiteSpace(i_in.Hooker))
            {
                SubtaskHooker hooker = null;
                try
                {
                    hooker = s_hookerFactory.Create(i_in.Hooker);
                }
                catch (KeyNotFoundException ex)
                {
                    s_logger.Warn(ex.Message);
                }
                if (hooker != null)
                {
                    return hooker.HookDirect(i_in);
                }
            }
            return i_in;
        }

        #endregion

        #region Counter

        public IDictionary<TaskStatus, int> CountSubtasksByStatus(Guid taskId)
        {
            return db.CountSubtasksByStatus(taskId);
        }

        /// <summary>
        /// Both branches filter by device and owner and put unfinished runs first. With a query,
        /// ExecuteQuery is applied after that ordering.
        /// </summary>
        public IEnumerable<DirectSubtaskInstance> GetDirectSubtaskInstancesByDevicdId(string i_owner, Guid deviceId, Query i_query=null)
        {
            if (i_query == null)
            {
                return db.GetDirectSubtaskInstances().Where(e => e.DeviceId==deviceId).Where(e => e.OwnerClass == i_owner)
                          .OrderByDescending(e => ((DateTime?) e.EndedDate) ?? DateTime.MaxValue)
                          .Select(ModelConverter.EntityToDirectSubtaskInstance);
            }
            else
            {
                return db.GetDirectSubtaskInstances().Where(e => e.DeviceId == deviceId).Where(e => e.OwnerClass == i_owner)
                          .OrderByDescending(e => ((DateTime?)e.EndedDate) ?? DateTime.MaxValue)
                          .ExecuteQuery(i_query)
                          .Select(ModelConverter.EntityToDirectSubtaskInstance);
            }
        }
        #endregion

        #region Agent notification

        /// <summary>
        /// Every method in this region forwards to the notifier chosen in the constructor.
        /// </summary>
        public IEnumerable<AgentNotification> GetAgentNotifications()
        {
            return m_agentNotificater.GetAgentNotifications();
        }

        public IDictionary<Guid, ICollection<AgentNotification>> GetAgentNotificationsGroupByAgent()
        {
            return m_agentNotificater.GetAgentNotificationsGroupByAgent();
        }

        public AgentNotification AddAgentNotification(AgentNotification i_notification)
        {
            return
                m_agentNotificater.AddAgentNotification(i_notification);
        }

        public void AddAgentNotifications(IEnumerable<Guid> i_agents, string i_observer, string i_op, params string[] i_arguments)
        {
            m_agentNotificater.AddAgentNotifications(i_agents, i_observer, i_op, i_arguments);
        }

        public void DeleteAgentNotification(Guid i_id)
        {
            m_agentNotificater.DeleteAgentNotification(i_id);
        }

        public void PurgeAgentNotifications(DateTime i_epoc)
        {
            m_agentNotificater.PurgeAgentNotifications(i_epoc);
        }

        public void DeleteAgentNotificationsForNonActiveAgents()
        {
            m_agentNotificater.DeleteAgentNotificationsForNotActiveAgents();
        }

        /// <summary>
        /// Opens its own providers. The notification goes only to agents that are ACTIVE at the
        /// time of the call.
        /// </summary>
        public static void SendAgentNotifications(string ob, string op, params string[] args)
        {
            s_logger.Info("Device/Agent configuration changed, send agent notification {0}/{1}", ob, op);

            using (var provider = new NodeProvider())
            {
                using (var tp = new TaskControlProvider())
                {
                    var ids = (from a in provider.GetAgents()
                               where a.State == AgentDTO.AgentState.ACTIVE
                               select a.AgentId)
                              .ToList();
                    tp.AddAgentNotifications(ids, ob, op, args);
                }
            }
        }

        /// <summary>
        /// Sends to the single given agent, whatever its state.
        /// </summary>
        public static void SendAgentNotification(Guid agentId, string ob, string op, params string[] args)
        {
            s_logger.Info("Device/Agent configuration changed, send agent notification {0}/{1}", ob, op);
            
            using (var tp = new TaskControlProvider())
            {
                tp.AddAgentNotifications(new Guid[] { agentId }, ob, op, args);
            }
        }

        #endregion

        #region Usage
        /// <summary>
        /// epoch is midnight at the start of the current UTC day, built from UtcNow's date parts.
        /// Instance usage covers the preceding full day. Example: a call at 14:30 UTC uses the
        /// window from yesterday's 00:00 to today's 00:00. Results sit under the keys "tasks" and
        /// "logs".
        /// </summary>
        public IDictionary<string, IDictionary<string, int>> GetUsage()
        {
            var today = DateTime.UtcNow;
            var epoch = new DateTime(today.Year, today.Month, today.Day);
            var tasks = db.GetScheduledTaskUsage();
            var logs = db.GetTaskInstanceUsage(epoch.AddDays(-1), epoch);
            var dict = new Dictionary<string, IDictionary<string, int>>
            {
                { "tasks", tasks },
                { "logs", logs }
            };
            return dict;
        }
        #endregion
    }
}
