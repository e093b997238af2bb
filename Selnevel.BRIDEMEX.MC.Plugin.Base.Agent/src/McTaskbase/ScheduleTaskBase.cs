/*
 * Base for scheduled agent tasks. Go starts a background task that fetches this task's subtask
 * instances and maps each with MapToSubTask. It then enqueues them directly, or, when the task
 * instance uses the target's time zone, into a LazySubtaskQueue keyed by each device's time zone.
 * OnSubtaskEnd posts each result and reports completion on a direct run, or once the last subtask
 * has ended after enqueuing finished. Virtual hooks choose the queue and run before each enqueue,
 * after each enqueue and after all of them; Stop sets a flag that is checked between enqueues.
 */
using Selnevel.BRIDEMEX.MC.Agent.Task;
using static Selnevel.BRIDEMEX.MC.Agent.Task.SubtaskQueues;
using Selnevel.BRIDEMEX.MC.DTO.MA;
using NLog;
using System;
using System.Linq;
using System.Threading.Tasks;


namespace Selnevel.BRIDEMEX.MC.Plugin.Base.Agent.McTaskbase
{
    public abstract class ScheduleTaskbase : TaskBase
    {
        /// <summary>
        /// Ties the update of EnqueueFinished to the enqueue itself, so an IsLastSubtask check from
        /// a subtask that ends right after being enqueued sees a value consistent with that
        /// enqueue.
        /// </summary>
        private readonly object m_locker = new object();

        protected Logger Logger { get; private set; } = LogManager.GetCurrentClassLogger();

        protected abstract Subtask MapToSubTask(SubtaskInstanceDTO subtaskInstanceDto);

        protected bool EnqueueFinished { get; private set; }

        protected abstract string GetHookerName();

        protected SubtaskInstanceDTO.TaskStatus NotSucceed(SubtaskResult.StatusCode code)
        {
            return code == SubtaskResult.StatusCode.Cancel ?
                SubtaskInstanceDTO.TaskStatus.CANCELED : SubtaskInstanceDTO.TaskStatus.COMPLETED_FAILED;
        }
        
        public DTO.MA.CommSettingsDTO CommSettings { get; set; }

        public bool IsStopped { get; set; }

        /// <summary>
        /// True when the controller lists a task with this task id in the Cancelling state.
        /// </summary>
        public bool IsCancelling()
        {
            return this.Controller.ListTasks().FirstOrDefault(t => t.Task.TaskId == this.TaskId && t.Status == TaskController.TaskStatus.Cancelling) != null;
        }

        protected override void Go()
        {
            // Returns at once; EnqueueSubtasks catches its own exceptions and ends the task.
            var task = Task.Factory.StartNew(() => { EnqueueSubtasks(); });
        }

        protected override bool OnSubtaskEnd(SubtaskResult i_result, bool isLastSubtask)
        {
            var status = (i_result.Status == SubtaskResult.StatusCode.Success) ? SubtaskInstanceDTO.TaskStatus.COMPLETED : NotSucceed(i_result.Status);
            RouterAPIFacade.PostSubtaskResult(GetHookerName(), Guid.Parse(i_result.TaskId),Guid.Parse(i_result.Target),null, status, 
                Newtonsoft.Json.JsonConvert.SerializeObject(i_result.Result), IsDirect);

            AfterPostSubtaskResult(isLastSubtask);
            return IsLastSubtask(isLastSubtask);
        }

        /// <summary>
        /// Example with three subtasks: enqueuing the third drops remaining to 0, so
        /// EnqueueFinished is already true when that subtask ends and the caller passes
        /// isLastSubTask true.
        /// </summary>
        protected bool IsLastSubtask(bool isLastSubTask)
        {

            lock (m_locker)
            {
                return IsDirect || (isLastSubTask && EnqueueFinished);
            }
        }

        protected virtual void AfterPostSubtaskResult(bool isLastSubtask) { }

        protected override void Stop()
        {
            // Only halts enqueuing in EnqueueSubtasks; subtasks already queued are not touched
            // here.
            IsStopped = true;
        }

        public virtual QueueName BeforeEnqueueSubtask(Subtask subtask)
        {
            return QueueName.ShortTerm;
        }

        public virtual void AfterEnqueueSubtask(Subtask subtask)
        {

        }

        /// <summary>
        /// Runs first in EnqueueSubtasks; an override replaces this CommSettings load unless it
        /// calls the base.
        /// </summary>
        public virtual void PrepareEnqueueSubtasks()
        {
            CommSettings = RouterAPIFacade.GetCommSettings();
        }

        public virtual void AllSubtasksEnqueued()
        {

        }
        public override void OnSubtaskStart(Subtask i_subtask, QueueName i_queueName)
        {
            // Only the LongTerm queue reports Running. ShortTerm subtasks go straight from waiting
            // to their final status.
            if (i_queueName == QueueName.LongTerm)
                RouterAPIFacade.PostSubtaskResult(this.GetHookerName(), Guid.Parse(i_subtask.TaskId), Guid.Parse(i_subtask.Target), i_subtask.Contents, SubtaskInstanceDTO.TaskStatus.RUNNING,"", false);
        }

        private void EnqueueSubtasks()
        {
            try
            {
                PrepareEnqueueSubtasks();

                var subtaskInstances = RouterAPIFacade.GetSubtaskInstances(Guid.Parse(this.TaskId));
                // A null or empty list ends the task without enqueuing anything.
                if (subtaskInstances == null || 0 == subtaskInstances.Count)
                {
                    Logger.Warn("no subtasks for task: {0}", TaskId);
                    EndTask();
                    return;
                }

                var taskInstance = RouterAPIFacade.GetTaskInstance(Guid.Parse(this.TaskId));
                // Select is lazy, so Count() and the foreach below each enumerate it, calling
                // MapToSubTask twice per instance.
                var subtasks = subtaskInstances.Select(MapToSubTask);

                int remaining = subtasks.Count();
                if(taskInstance.UseTargetTZ)
                {
                    LazyQueue = new LazySubtaskQueue(this);

                    foreach (var subtask in subtasks)
                    {
                        if (IsStopped)
                        {
                            Logger.Warn("Task: {0} stopped. Stop enqueue subtask.", TaskId);
                            break;
                        }
                        var queueName = BeforeEnqueueSubtask(subtask);
                        var device = RouterAPIFacade.GetDevice(Guid.Parse(subtask.Target));

                        lock (m_locker)
                        {
                            // Set before enqueuing, so the last subtask sees true even if it
                            // finishes immediately.
                            EnqueueFinished = (--remaining == 0);
                            LazyQueue.Enqueue(taskInstance.LocalDate, device.Timezone, subtask, queueName);
                        }
                        AfterEnqueueSubtask(subtask);
                    }
                    // Started only after every subtask is in the lazy queue.
                    LazyQueue.SetTimer();
                }
                else
                {
                    foreach (var subtask in subtasks)
                    {
                        if (IsStopped)
                        {
                            Logger.Warn("Task: {0} stopped. Stop enqueue subtask.", TaskId);
                            break;
                        }
                        var queueName = BeforeEnqueueSubtask(subtask);

                        lock (m_locker)
                        {
                            EnqueueFinished = (--remaining == 0);
                            Enqueue(subtask, queueName);
                        }
                        AfterEnqueueSubtask(subtask);
                    }
                }

                // Also set when the loop broke on IsStopped, so the subtasks enqueued so far count
                // as the whole set.
                EnqueueFinished = true;
                AllSubtasksEnqueued();
            }
            catch (Exception ex)
            {
                // Subtasks already enqueued stay queued; the task is ended.
                Logger.Error(ex, "Task {0}, Exit with error", TaskId);
                EndTask();
            }
        }

    }
}
