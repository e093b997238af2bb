/*
 * Two pre-queues of subtask instances. SubtaskPreQueueInOrderTime orders entries by UTC due time
 * and releases the head only once that time has passed. SubtaskPreQueue is a plain FIFO with every
 * entry due at once. In both, DequeueForce ignores timing and returns null instead of throwing on
 * an empty queue.
 */
using Selnevel.BRIDEMEX.MC.DTO.MA;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Selnevel.BRIDEMEX.MC.Plugin.Base.Agent.McTaskbase
{
    public class SubtaskPreQueueInOrderTime : ISubtaskPreQueue
    {
        protected Queue<Tuple<SubtaskInstanceDTO, DateTime>> m_subtasks;

        /// <summary>
        /// Reads the clock through a delegate rather than calling DateTime.UtcNow inline.
        /// </summary>
        private readonly Func<DateTime> GetUtcNow = () => DateTime.UtcNow;

        public SubtaskPreQueueInOrderTime(IEnumerable<Tuple<SubtaskInstanceDTO, DateTime>> subtaskWithUtc)
        {
            // OrderBy is stable, so subtasks with equal times keep their input order.
            m_subtasks = new Queue<Tuple<SubtaskInstanceDTO, DateTime>>(subtaskWithUtc.OrderBy(x=>x.Item2));
        }

        public int Count
        {
            get
            {
                return this.m_subtasks.Count;
            }
        }

        public SubtaskInstanceDTO Dequeue()
        {
            // Returns null when the queue is empty or the head is not yet due.
            if (!this.HasExecutable())
            {
                return null;
            }
            return this.m_subtasks.Dequeue().Item1;
        }

        public SubtaskInstanceDTO DequeueForce()
        {
            try
            {
                // Queue.Dequeue throws InvalidOperationException when empty, and the catch turns
                // that into null.
                return this.m_subtasks.Dequeue().Item1;
            }
            catch
            {
                return null;
            }
        }

        public bool HasExecutable()
        {
            // Executable only when the head's time is at or before now, which makes the clamped
            // interval exactly 0.
            return this.m_subtasks.Count != 0 && IntervalToNextTime() == 0;
        }

        /// <summary>
        /// Gives the milliseconds until the earliest subtask is due, clamped at 0. For example, due
        /// at 10:00:05 with now at 10:00:02 gives 3000. An empty queue gives 0.
        /// </summary>
        public double IntervalToNextTime()
        {
            if (m_subtasks.Count == 0)
                return 0;
            var timeout = (m_subtasks.Peek().Item2 - GetUtcNow()).TotalMilliseconds;
            return 0 < timeout ? timeout : 0;
        }
    }

    public class SubtaskPreQueue : ISubtaskPreQueue
    {
        protected Queue<SubtaskInstanceDTO> m_subtasks;

        public SubtaskPreQueue(IEnumerable<SubtaskInstanceDTO> subtasks)
        {
            m_subtasks = new Queue<SubtaskInstanceDTO>(subtasks);
        }

        public int Count
        {
            get
            {
                return this.m_subtasks.Count;
            }
        }

        /// <summary>
        /// Unlike DequeueForce, this throws when the queue is empty.
        /// </summary>
        public SubtaskInstanceDTO Dequeue()
        {
            return this.m_subtasks.Dequeue();
        }

        public SubtaskInstanceDTO DequeueForce()
        {
            try
            {
                return this.m_subtasks.Dequeue();
            }
            catch
            {
                return null;
            }
        }

        public bool HasExecutable()
        {
            return this.Count != 0;
        }

        public double IntervalToNextTime()
        {
            // Always 0, since every entry is due at once.
            return 0.0;
        }
    }
}
