/*
 * Holds the pending subtasks of one named queue in one of two modes, fixed at construction. Single
 * mode keeps one FIFO queue and rejects duplicates keyed by "TaskId:SubtaskId". Multi mode keeps
 * one FIFO queue per TaskId, rejects a Target already pending for that task, and Dequeue rotates
 * round-robin across the task queues. Enqueue records the duplicate key before adding the subtask,
 * and Dequeue releases the key, so a subtask can be queued again once taken. A separate thread
 * counter limited by Max is reserved by CanStartNewThread and released by DecrementCorrentCount,
 * and callers must pair the two.
 */
using System.Collections.Generic;
using System.Linq;
using NLog;

namespace Selnevel.BRIDEMEX.MC.Agent.Task
{
    internal class SubtaskQueue
    {
        private static Logger logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Chooses which fields are live: m_queue and m_singleIds under m_singleLocker, or m_queues
        /// and m_ids under m_locker.
        /// </summary>
        private readonly bool m_isSingle;
        /// <summary>
        /// Position in m_queues.Keys of the next task queue to try; it is read and written only
        /// inside m_locker.
        /// </summary>
        private int m_roundRobin;
        private readonly ISet<string> m_singleIds = new HashSet<string>();
        private readonly IDictionary<string, ISet<string>> m_ids = new Dictionary<string, ISet<string>>();
        private readonly Queue<Subtask> m_queue = new Queue<Subtask>();
        private readonly IDictionary<string, Queue<Subtask>> m_queues = new Dictionary<string, Queue<Subtask>>();
        private readonly object m_locker = new object();
        private readonly object m_counterLocker = new object();
        private readonly object m_singleLocker = new object();
        
        internal SubtaskQueue(SubtaskQueues.QueueName i_name, bool i_single = true)
        {
            m_isSingle = i_single;
            Name = i_name;
            // Until a sizer raises it, only one thread may hold a slot for this queue.
            Max = 1;
        }

        internal SubtaskQueues.QueueName Name { get; set; }
        internal int Max { get; set; }
        internal int ThreadCount { get; private set; }

        internal long Count
        {
            get
            {
                if (m_isSingle)
                {
                    return m_queue.Count;
                }
                
                lock(m_locker)
                {
                    // Counts are widened to long before summing across all task queues.
                    return m_queues.Sum(q => (long)q.Value.Count);
                }
            }
        }

        internal bool Enqueue(Subtask i_subtask)
        {
            logger.Debug("add subtask '{0}' to queue '{1}'", i_subtask.ToString(), Name);

            if(AddSubtaskToSet(i_subtask) == false)
            {
                logger.Info("| subtask '{0}/{1}' already in {2}", i_subtask.Target, i_subtask.Target, Name);
                return false;
            }

            if ( m_isSingle )
            {
                lock (m_singleLocker)
                {
                    m_queue.Enqueue(i_subtask);
                }
            }
            else
            {
                lock(m_locker)
                {
                    // A task's queue is created on its first subtask and stays in the dictionary,
                    // even when empty, until DetachQueue removes it.
                    if (m_queues.ContainsKey(i_subtask.TaskId) == false)
                    {
                        m_queues.Add(i_subtask.TaskId, new Queue<Subtask>());
                    }
                    m_queues[i_subtask.TaskId].Enqueue(i_subtask);
                }
            }

            return true;
        }

        internal Subtask Dequeue()
        {
            // HighPriority
            if (m_isSingle)
            {
                lock (m_singleLocker)
                {
                    if (m_queue.Count == 0)
                    {
                        return null;
                    }

                    var subtask = m_queue.Dequeue();
                    if(subtask == null)
                    {
                        return null;
                    }

                    // Releasing the key lets the same TaskId and SubtaskId pair be enqueued again.
                    m_singleIds.Remove(subtask.TaskId + ":" + subtask.SubtaskId);
                    return subtask;
                }
                
            } // ShortTerm/LongTerm
            else
            {
                lock (m_locker)
                {
                    var subtask = DequeueFromQueue();
                    if(subtask == null)
                    {
                        return null;
                    }

                    ISet<string> ids;
                    if (m_ids.TryGetValue(subtask.TaskId, out ids))
                    {
                        // Frees the Target, so that task can queue the same Target again.
                        ids.Remove(subtask.Target);
                    }

                    return subtask;
                }
            }
        }

        private bool AddSubtaskToSet(Subtask subtask)
        {
            if ( m_isSingle )
            {
                lock(m_singleLocker)
                {
                    return m_singleIds.Add(subtask.TaskId + ":" + subtask.SubtaskId);
                }
            }
            else
            {
                lock (m_locker)
                {
                    if (m_ids.ContainsKey(subtask.TaskId) == false)
                    {
                        m_ids.Add(subtask.TaskId, new HashSet<string>());
                    }
                    // HashSet.Add returns false when the Target is already pending for this task,
                    // so the subtask is rejected; different tasks may still share a Target.
                    return m_ids[subtask.TaskId].Add(subtask.Target);
                }
            }
        }

        /// <summary>
        /// Removes a task's pending queue together with its duplicate set and returns that queue to
        /// the caller. In single mode, or for an unknown task, nothing is removed and an empty
        /// queue is returned.
        /// </summary>
        internal Queue<Subtask> DetachQueue(string taskid)
        {
            lock (m_locker)
            {
                if (!m_isSingle)
                {
                    Queue<Subtask> queue;
                    if (m_queues.TryGetValue(taskid, out queue))
                    {
                        m_queues.Remove(taskid);
                        m_ids.Remove(taskid);
                        return queue;
                    }
                }
            }
            return new Queue<Subtask>();
        }

        /// <summary>
        /// Must run inside m_locker. It scans at most one full circle of keys, starting at
        /// m_roundRobin. With keys A,B,C, m_roundRobin 1 and B empty, it tries B and then C, and
        /// takes from C with the index at 3. The next call resets the index to 0 and starts at A.
        /// </summary>
        private Subtask DequeueFromQueue()
        {
            var keys = m_queues.Keys;
            if (keys.Count == 0)
            {
                return null;
            }

            // The index may point past the end after a wrap or after DetachQueue removed keys.
            if (keys.Count <= m_roundRobin)
            {
                m_roundRobin = 0;
            }

            var firstLocation = m_roundRobin;
            do
            {
                var key = keys.ElementAt(m_roundRobin++);
                if (m_queues[key].Count > 0)
                {
                    return m_queues[key].Dequeue();
                }

                if (keys.Count <= m_roundRobin)
                {
                    m_roundRobin = 0;
                }
            } while (m_roundRobin != firstLocation);

            return null;
        }

        internal void DecrementCorrentCount()
        {
            lock(m_counterLocker)
            {
                ThreadCount--;
            }
        }

        /// <summary>
        /// Check and increment happen under one lock, so concurrent callers cannot push ThreadCount
        /// above Max. The method returns false whenever ThreadCount is at or above Max, including
        /// after Max was lowered.
        /// </summary>
        internal bool CanStartNewThread()
        {
            lock(m_counterLocker)
            {
                if (ThreadCount < Max)
                {
                    ThreadCount++;
                    return true;
                }
                else
                {
                    return false;
                }
            }
        }

        /// <summary>
        /// In single mode this returns the whole queue's length whatever taskId is given, and any
        /// exception yields 0.
        /// </summary>
        internal int CountSubtasksInQueue(string taskId)
        {
            try
            {
                if (m_isSingle)
                {
                    return m_queue.Count;
                }
                else
                {
                    Queue<Subtask> queue;
                    if (m_queues.TryGetValue(taskId, out queue))
                    {
                        return queue.Count;
                    }
                }
            }
            catch { } // not a problem, just for debugging
            return 0;
        }
    }
}
