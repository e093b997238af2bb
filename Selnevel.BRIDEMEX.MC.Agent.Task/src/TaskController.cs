/*
 * Keeps the registry of running tasks keyed by task id. It creates tasks by name through
 * TaskFactory and serves start, cancel, update and list requests routed to it under the name
 * "Task". A SubtaskController schedules subtasks and reports each start and end back here, so a
 * task can signal that it has finished and be removed. Every change to the registry persists the
 * ids and names of running tasks that are not auto-start under the "TaskList" config key. The
 * constructor loads that list, and StartSuspendedTasks restarts its entries. One callback fires
 * whenever only auto-start tasks remain.
 */
using Selnevel.BRIDEMEX.MC.Agent.Router;
using Selnevel.BRIDEMEX.MC.Commons.ConfigProvider;
using Selnevel.BRIDEMEX.MC.Commons.ReflectionUtils;
using Selnevel.BRIDEMEX.MC.DTO.MA;
using NLog;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Selnevel.BRIDEMEX.MC.Agent.Task
{
    public class TaskController : AgentController
    {
        private static Logger s_logger = LogManager.GetCurrentClassLogger();

        // json config property keys
        private const string ConfigKeyTaskList = "TaskList";
        /// <summary>
        /// Names of task classes that carry AutoStartAttribute. Tasks running under these names are
        /// never persisted and never count as work for the idle callback.
        /// </summary>
        private readonly ICollection<string> AutoStartups;
        /// <summary>
        /// Tasks loaded from the TaskList config at construction, shaped {"tasks": {id: name},
        /// "subtasks": {id: name}}. An absent config value leaves it empty. Guarded by
        /// m_suspendedTasksLocker, and emptied once StartSuspendedTasks has restarted the entries.
        /// </summary>
        private readonly Dictionary<string, Dictionary<string, string>> m_suspendedTasks;
        private readonly object m_suspendedTasksLocker = new object();

        /// <summary>
        /// Registry entry pairing a task with its name and state. The JSON property names are task,
        /// status and name, and status is written as the enum name, such as "Cancelling".
        /// </summary>
        public class TaskWithStatus
        {
            [JsonProperty(PropertyName = "task")]
            public TaskBase Task { get; set; }
            [JsonConverter(typeof(StringEnumConverter))]
            [JsonProperty(PropertyName = "status")]
            public TaskStatus Status { get; set; }
            [JsonProperty(PropertyName = "name")]
            public string Name { get; set; }
        }

        public enum TaskStatus
        {
            Running,
            Cancelling
        }

        private readonly IDictionary<string, TaskWithStatus> m_taskList = new Dictionary<string, TaskWithStatus>(); // <taskId, task>
        /// <summary>
        /// Guards every check-then-change on m_taskList in StartTask, CancelTask, Update, Remove
        /// and RemoveTask.
        /// </summary>
        private readonly object m_locker = new object();
        private readonly object m_startLocker = new object();
        /// <summary>
        /// Serializes writes of the persisted task list so that two saves cannot interleave.
        /// </summary>
        private readonly object m_saveTaskListLocker = new object();
        private const string KeyTasks = "tasks";
        private const string KeySubtasks = "subtasks";
        /// <summary>
        /// Only one callback is kept, and registering a new one replaces the previous one.
        /// </summary>
        private Action m_CallBackWhenOnlyAutoTasks;

        [Routable]
        public void RegisterCallBackWhenOnlyAutoTasks(Action callback)
        {
            m_CallBackWhenOnlyAutoTasks = callback;
            // Fires at once if nothing but auto-start tasks is running, so a late registrant does
            // not wait for the next removal.
            if(!GetRunningTasksExceptAutoStart().Any() && !GetRunningSubTasksExceptAutoStart().Any())
            {
                if (m_CallBackWhenOnlyAutoTasks != null)
                {
                    m_CallBackWhenOnlyAutoTasks();
                }
            }
        }

        public TaskControllerConfig Config
        {
            get;
            private set;
        }

        private readonly SubtaskController m_controller;
        public int[,] SubtaskThreads()
        {
            return m_controller.SubtaskThreads();
        }

        public Routing Routing
        {
            get;
            private set;
        }

        public TaskController(TaskControllerConfig config, params string[] genuses)
        {
            s_logger.Info($"ctor");
            Config = config;
            Config.Routing.AddController("Task", this);
            Routing = Config.Routing;
            m_controller = new SubtaskController(this);

            // json file config
            m_suspendedTasks = JsonConvert.DeserializeObject<Dictionary<string, Dictionary<string, string>>>(Config.ConfigProvider?.GetConfig(ConfigKeyTaskList) ?? "") ?? new Dictionary<string, Dictionary<string, string>>();

            // The factory must be initialized with the genuses before auto-start names are read;
            // otherwise GetAutoStartTaskNames would initialize it without them.
            TaskFactory.Init(genuses);
            AutoStartups = TaskFactory.GetAutoStartTaskNames();
        }

        public void StopController()
        {
            // The subtask controller stops first, then each task is stopped and its queue
            // detached. The persisted list is not rewritten here, so tasks still running at
            // shutdown are found again by StartSuspendedTasks on the next start.
            m_controller.Stop();
            foreach (var t in m_taskList.Values.Select((v) => { return v.Task; }))
            {
                t.StopTask();
                m_controller.DetachQueue(t.TaskId);
            }
            m_taskList.Clear();
        }

        public void StartAutoStartTasks()
        {
            s_logger.Debug("AutoStart: [{0}]", string.Join(",", AutoStartups));
            // Each auto-start task gets a new random id, so calling this twice starts each
            // auto-start task twice.
            AutoStartups.ToList().ForEach((n) => Start(n, $"{Guid.NewGuid()}"));
        }

        public void StartSuspendedTasks()
        {
            KeyValuePair<string, string>[] tasks;
            KeyValuePair<string, string>[] subtasks;
            // Copies are taken under the lock, and the lock is released before any task starts.
            lock(m_suspendedTasksLocker)
            {
                tasks = m_suspendedTasks.ContainsKey(KeyTasks) ? m_suspendedTasks[KeyTasks].ToArray() : new KeyValuePair<string, string>[0];
                subtasks = m_suspendedTasks.ContainsKey(KeySubtasks) ? m_suspendedTasks[KeySubtasks].ToArray() : new KeyValuePair<string, string>[0];
            }
            // Starting a task saves the task list, and SaveTaskList merges in whatever is still in
            // m_suspendedTasks. Entries not yet restarted therefore stay persisted until the clear
            // below.
            foreach(var task in tasks)
            {
                s_logger.Debug("resume task: {0}/{1}", task.Value, task.Key);
                Start(task.Value, task.Key);
            }
            foreach(var subtask in subtasks)
            {
                s_logger.Debug("resume subtask: {0}/{1}", subtask.Value, subtask.Key);
                StartDirect(subtask.Value, subtask.Key);
            }
            // Entries that failed to restart, or whose name the factory did not resolve, are
            // dropped here and vanish from the persisted list at the next save.
            lock (m_suspendedTasksLocker)
            {
                m_suspendedTasks.Clear();
            }
        }

        private IDictionary<string,IDictionary<string,string>> GetSuspendedTasks()
        {
            // Returns copies of both sections and always includes the tasks and subtasks keys, so
            // SaveTaskList can add entries without touching m_suspendedTasks.
            IDictionary<string, IDictionary<string, string>> result = new Dictionary<string, IDictionary<string, string>>();
            lock (m_suspendedTasksLocker)
            {
                result[KeyTasks] = m_suspendedTasks.ContainsKey(KeyTasks) ? m_suspendedTasks[KeyTasks].ToDictionary(t => t.Key, t => t.Value) : new Dictionary<string,string>();
                result[KeySubtasks] = m_suspendedTasks.ContainsKey(KeySubtasks) ? m_suspendedTasks[KeySubtasks].ToDictionary(t => t.Key, t => t.Value) : new Dictionary<string, string>();
            }
            return result;
        }
        public void AdjustNumberOfThreads()
        {
            m_controller.AdjustNumberOfThreads(Config.ThreadsSizer);
        }

        [Routable]
        public ICollection<TaskWithStatus> ListTasks()
        {
            s_logger.Debug(JsonConvert.SerializeObject(m_taskList.Values.Select((t) => t.Task.Name)));
            // Returns a snapshot list that includes entries already marked Cancelling.
            return m_taskList.Values.ToList();
        }

        [Routable]
        public void Start(string i_name, string i_taskId)
        {
            StartTask(i_name, i_taskId);
        }

        [Routable]
        public void StartDirect(string i_name, string i_subtaskId)
        {
            // A direct task is persisted under subtasks rather than tasks, and it is counted by
            // GetRunningSubTasksExceptAutoStart.
            StartTask(i_name, i_subtaskId, true);
        }

        private void StartTask(string i_name, string i_taskId, bool i_isDirect = false)
        {
            s_logger.Info($"Try to start task: taskId={i_taskId}, name={i_name}");

            // Early exit when the id is already registered, so a repeated start with the same id
            // does nothing.
            if (m_taskList.ContainsKey(i_taskId))
            {
                s_logger.Info($"Task already running: taskId={i_taskId}, name={i_name}");
                return;
            }

            // The task is built before the lock is taken. If the factory returns null, nothing is
            // registered and no error is logged.
            TaskBase t = TaskFactory.Create(i_name)
                ?.WithController(this)
                ?.WithDirect(i_isDirect);
            if (t != null)
            {
                try
                {
                    // The check is repeated under the lock because two callers can pass the
                    // first check at the same time.
                    lock (m_locker)
                    {
                        if (m_taskList.ContainsKey(i_taskId))
                        {
                            return;
                        }

                        // AddTask also rewrites the persisted task list while the lock is held, so
                        // the save sees the new entry.
                        AddTask(i_name, i_taskId, t);
                    }

                    s_logger.Info(i_isDirect ? "| direct task added." : "| task added.");
                    // Start runs outside the lock. If it throws, RemoveTask takes the entry out
                    // again, detaches its queue, re-saves the list and may fire the idle callback.
                    t.Start(i_taskId);
                }
                catch (Exception e)
                {
                    RemoveTask(i_taskId);
                    s_logger.Error(e, $"{i_name} Task.Start() throws exception, removed from the list");
                }
            }
        }

        [Routable]
        public void Cancel(string i_taskId)
        {
            s_logger.Info($"Try to cancel task: {i_taskId}");
            // When the id is not yet registered, one more attempt runs on a pool thread after 45
            // seconds; if the id is still missing then, the cancel is dropped.
            if(!CancelTask(i_taskId))
            {
                System.Threading.Tasks.Task.Run(() =>
                {
                    // delayed task initialization might not be finished when stop-task has been called
                    Thread.Sleep(45000);
                    CancelTask(i_taskId);
                });
            }
        }

        private bool CancelTask(string i_taskId)
        {
            lock (m_locker)
            {
                if (m_taskList.ContainsKey(i_taskId))
                {
                    s_logger.Info($"| task '{i_taskId}' is marked as cancel.");
                    // The entry stays in the list while Cancelling, but it leaves the persisted
                    // list at the next save and IsCancelling reports true for it. It is removed
                    // only when the task reports its end or asks for removal.
                    m_taskList[i_taskId].Status = TaskStatus.Cancelling;
                    m_taskList[i_taskId].Task.CancelTask();
                    return true;
                }

                return false;
            }
        }

        [Routable]
        public void Update(string i_taskIdOrName, string i_item)
        {
            s_logger.Info($"Try to update task config: {i_taskIdOrName}/{i_item}");

            lock (m_locker)
            {
                TaskBase task = null;
                if (m_taskList.ContainsKey(i_taskIdOrName))
                {
                    task = m_taskList[i_taskIdOrName].Task;
                }
                else
                {
                    try
                    {
                        s_logger.Trace(string.Join(",", m_taskList.Select(kv => kv.Value.Task.GetType().Name).ToList()));
                        // Falls back to matching by class name: "Ping" matches a running instance
                        // of class PingTask, and with several instances the first one enumerated
                        // is updated. When nothing matches, FirstOrDefault yields a pair with a
                        // null Value, so task stays null.
                        task = m_taskList.FirstOrDefault(kv => kv.Value.Task.GetType().Name == (i_taskIdOrName + TaskFactory.TaskClassPostfix)).Value?.Task;
                    }
                    catch(InvalidOperationException)
                    { }
                }
                if(task == null)
                {
                    return;
                }

                // Update runs while m_locker is held, so starts, cancels and removals wait until
                // it returns.
                task.Update(i_item);
            }
        }

        internal void OnSubtaskStart(Subtask i_task, SubtaskQueues.QueueName i_queueName)
        {
            // Subtasks whose task is no longer in the list are ignored.
            if (m_taskList.ContainsKey(i_task.TaskId))
            {
                m_taskList[i_task.TaskId].Task.OnSubtaskStart(i_task, i_queueName);
            }
        }

        internal void OnSubtaskEnd(SubtaskResult i_result)
        {
            string taskId = i_result.TaskId;
            TaskWithStatus task = null;
            s_logger.Info($"Subtask end callback: {i_result.ToString()}");
            // Only the lookup is locked; the task's own OnSubtaskEnd runs outside the lock.
            lock (m_locker)
            {
                if (m_taskList.ContainsKey(taskId))
                {
                    task = m_taskList[taskId];
                }

            }

            // A true return from the task means it has finished, and it is then removed.
            if (task != null && task.Task.OnSubtaskEnd(i_result))
            {
                s_logger.Info("| task '{0}' ended, remove from the task list.", i_result.TaskId);
                RemoveTask(taskId);
                s_logger.Info("| {0} task(s) in task list.", m_taskList.Count);
            }
        }

        internal void Remove(string i_taskId)
        {
            lock (m_locker)
            {
                if (m_taskList.ContainsKey(i_taskId))
                {
                    s_logger.Info($"remove task '{i_taskId}' by self request.");
                    // RemoveTask takes m_locker again, which works because C# monitors are
                    // reentrant on the same thread.
                    RemoveTask(i_taskId);
                    s_logger.Info($"{m_taskList.Count} task(s) in task list.");
                }
            }
        }

        internal void AddTask(string name, string taskId, TaskBase task)
        {
            // The indexer overwrites an existing entry with the same id instead of throwing.
            m_taskList[taskId] = new TaskWithStatus()
                {
                    Task = task,
                    Status = TaskStatus.Running,
                    Name = name
                };
            SaveTaskList();
        }

        internal void RemoveTask(string taskId)
        {
            lock(m_locker)
            {
                // The queue is detached and the list saved even when the id was not present.
                m_taskList.Remove(taskId);
                m_controller.DetachQueue(taskId);
                SaveTaskList();

                // The idle callback runs while m_locker is held, so any code it waits on must not
                // itself need this lock.
                if (!GetRunningTasksExceptAutoStart().Any() && !GetRunningSubTasksExceptAutoStart().Any())
                {
                    if (m_CallBackWhenOnlyAutoTasks != null)
                    {
                        m_CallBackWhenOnlyAutoTasks();
                    }
                }
            }
        }

        internal IEnumerable<KeyValuePair<string, TaskWithStatus>> GetRunningTasksExceptAutoStart()
        {
            // Auto-start tasks are recognised by the name they were started with, and entries
            // marked Cancelling are left out.
            return m_taskList.Where((t) => !AutoStartups.Contains(t.Value.Name)).Where((t) => !t.Value.Task.IsDirect && t.Value.Status == TaskStatus.Running);
        }

        internal IEnumerable<KeyValuePair<string, TaskWithStatus>> GetRunningSubTasksExceptAutoStart()
        {
            return m_taskList.Where((t) => !AutoStartups.Contains(t.Value.Name)).Where((t) => t.Value.Task.IsDirect && t.Value.Status == TaskStatus.Running);
        }

        internal void SaveTaskList()
        {
            lock (m_saveTaskListLocker)
            {
                var tasks = GetSuspendedTasks();
                foreach(var t in GetRunningTasksExceptAutoStart())
                {
                    // For example, a running non-direct task with id abc and name Ping is written
                    // as "tasks": {"abc": "Ping"} over any suspended entries. The whole map is
                    // stored as JSON under TaskList only when a ConfigProvider is set.
                    tasks[KeyTasks][t.Key] = t.Value.Name;
                }

                foreach(var t in GetRunningSubTasksExceptAutoStart())
                {
                    tasks[KeySubtasks][t.Key] = t.Value.Name;
                }

                Config.ConfigProvider?.SetConfig(ConfigKeyTaskList, JsonConvert.SerializeObject(tasks));
            }
        }

        internal bool IsCancelling(string i_taskId)
        {
            // Unknown ids count as cancelling, so work for a task that has already been removed is
            // treated as cancelled.
            return !m_taskList.ContainsKey(i_taskId) || m_taskList[i_taskId].Status == TaskStatus.Cancelling;
        }

        internal bool Enqueue(Subtask i_subtask, SubtaskQueues.QueueName i_queueName)
        {
            return m_controller.Enqueue(i_subtask, i_queueName);
        }

        internal TaskBase GetTask(string i_taskId)
        {
            if (m_taskList.ContainsKey(i_taskId))
            {
                // Returns null for ids not in the list.
                return m_taskList[i_taskId].Task;
            }
            
            return null;
        }

        [Routable]
        public int CountSubtasksInQueue(SubtaskQueues.QueueName queue, string taskId)
        {
            return m_controller.CountSubtasksInQueue(queue, taskId);
        }
    }
}
