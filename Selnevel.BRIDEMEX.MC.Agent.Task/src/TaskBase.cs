/*
 * Base for tasks run by a TaskController. WithController, and optionally WithDirect, must be
 * called before Start, which stores the id and runs either Go or GoDirect. Outstanding subtasks
 * are counted: Enqueue adds one before handing the subtask to the controller and undoes it on
 * rejection. OnSubtaskEnd removes one and tells the subclass whether this was the last subtask,
 * counting the lazy queue too. Batch mode is separate: BatchPrepare sets up a per-target map of
 * prepared subtasks, and BatchOnSubtaskEnd never reports a last subtask.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Selnevel.BRIDEMEX.MC.Agent.Router;
using Newtonsoft.Json;

namespace Selnevel.BRIDEMEX.MC.Agent.Task
{
    public abstract class TaskBase
    {
        private TaskController m_controller;
        protected TaskController Controller { get { return m_controller; } }

        [JsonProperty(PropertyName = "taskId")]
        public string TaskId { get; private set; }

        /// <summary>
        /// Outstanding subtasks; changed only through Interlocked because subtasks end on other
        /// threads.
        /// </summary>
        private int m_subtaskCounter;

        [JsonProperty(PropertyName = "name")]
        public string Name { get { return this.GetType().Name; } }

        [JsonIgnore]
        protected internal bool IsDirect { get; set; }

        [JsonIgnore]
        public bool IsBatch { get; private set; }

        [JsonIgnore]
        protected Routing Routing { get; private set; }

        [JsonIgnore]
        protected LazySubtaskQueue LazyQueue { get; set; }

        protected abstract void Go();
        protected virtual void GoDirect()
        {
            throw new NotImplementedException("This task does not support direct subtask execution.");
        }

        internal void Start(string i_taskId)
        {
            this.TaskId = i_taskId;
            
            if (IsDirect)
            {
                GoDirect();
            }
            else
            {
                Go();
            }
        }

        /// <summary>
        /// Sets the controller and Routing that Start, Enqueue and EndTask depend on, and resets
        /// the subtask count.
        /// </summary>
        internal TaskBase WithController(TaskController i_controller)
        {
            m_controller = i_controller;
            Routing = i_controller.Routing;
            m_subtaskCounter = 0;
            return this;
        }

        internal TaskBase WithDirect(bool i_isDirect)
        {
            IsDirect = i_isDirect;
            return this;
        }
        
        protected virtual void Cancel()
        {
        }

        protected virtual void Stop()
        {
        }

        internal void CancelTask()
        {
            if(LazyQueue != null)
            {
                LazyQueue.Cancel();
            }
            Cancel();
        }

        internal void StopTask()
        {
            if (LazyQueue != null)
            {
                LazyQueue.Stop();
            }
            Stop();
        }

        public virtual void Update(string i_item)
        {
        }

        protected void EndTask()
        {
            m_controller.Remove(TaskId);
        }

        public virtual void OnSubtaskStart(Subtask i_subtask, SubtaskQueues.QueueName i_queueName)
        {
        }

        internal bool OnSubtaskEnd(SubtaskResult i_result)
        {
           var count = Interlocked.Decrement(ref m_subtaskCounter);
           // With two subtasks enqueued, the first end leaves 1 and passes false; the second
           // leaves 0 and passes true, but only if the lazy queue holds nothing more.
           return OnSubtaskEnd(i_result, count == 0 && (LazyQueue == null || !LazyQueue.HasSubtask()));
        }

        internal  bool OnSubtaskEndNoEnqueue(SubtaskResult i_result)
        {
            // The increment is undone by the decrement inside OnSubtaskEnd, so the count is
            // unchanged, and "last" is reported only if the count was already 0.
            Interlocked.Increment(ref m_subtaskCounter);
            return OnSubtaskEnd(i_result);
        }

        protected abstract bool OnSubtaskEnd(SubtaskResult i_result, bool isLastSubtask);
        
        public bool Enqueue(Subtask i_subtask, SubtaskQueues.QueueName i_queueName)
        {
            // Counting first means a subtask that ends on another thread before the controller
            // call returns is already included, so the count cannot reach zero too early.
            Interlocked.Increment(ref m_subtaskCounter);
            if (m_controller.Enqueue(i_subtask, i_queueName))
            {
                return true;
            }
            Interlocked.Decrement(ref m_subtaskCounter);
            return false;
        }

        protected void AddBatchSubtask(Guid i_target, Subtask i_subtask)
        {
            // Needs BatchPrepare first to create the map; a later subtask for the same target
            // replaces the earlier one.
            BatchSubtasks[i_target] = i_subtask;
        }

        private IDictionary< Guid, Subtask > BatchSubtasks;

        public virtual void BatchPrepare(string i_taskId, object i_instance)
        {
            IsBatch = true;
            TaskId = i_taskId;
            BatchSubtasks = new Dictionary< Guid, Subtask >();
        }

        public virtual Subtask BatchGetSubtask(Guid i_target)
        {
            if ( BatchSubtasks != null && BatchSubtasks.ContainsKey(i_target) )
            {
                return BatchSubtasks[i_target];
            }
            return null;
        }

        public void BatchOnSubtaskEnd(SubtaskResult result)
        {
            // Batch results always pass false for isLastSubtask and leave the counter untouched.
            OnSubtaskEnd(result, false);
        }
    }

}
