/*
 * Coordinates three SubtaskQueue instances: HighPriority in single mode, and ShortTerm and
 * LongTerm with one queue per task. Enqueue routes a subtask to the named queue. Dequeue takes
 * from a named queue, and LongTerm falls back to ShortTerm when it is empty. Thread slots are
 * reserved through CanStartNewThread, where ShortTerm may borrow a LongTerm slot. The queue name
 * it reports is the one whose counter must later be released through DecrementCorrentCount.
 * Per-queue limits are set at construction and again by AdjustNumberOfThreads.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Selnevel.BRIDEMEX.MC.Agent.Task;
using NLog;

namespace Selnevel.BRIDEMEX.MC.Agent.Task
{
    public class SubtaskQueues
    {
        private static Logger logger = LogManager.GetCurrentClassLogger();

        public enum QueueName
        {
            HighPriority = 0,
            ShortTerm = 1,
            LongTerm = 2,
        }

        /// <summary>
        /// The list order matches the QueueName values 0, 1 and 2, and the code indexes
        /// m_queues[0..2] directly, so the order must stay.
        /// </summary>
        private readonly List<SubtaskQueue> m_queues;
        /// <summary>
        /// Only logged here; no limit in this class reads it.
        /// </summary>
        private int m_threshold;

        internal SubtaskQueues(TaskControllerConfig config)
        {
            logger.Info("ctor");

            m_queues = new List<SubtaskQueue>(3) {
                new SubtaskQueue(QueueName.HighPriority),
                new SubtaskQueue(QueueName.ShortTerm, false),
                new SubtaskQueue(QueueName.LongTerm, false),
            };

            AdjustNumberOfThreads(config.ThreadsSizer);
        }

        /// <summary>
        /// A sizer returning 3 or 4 values sets each queue's Max, and the threshold becomes the
        /// fourth value or the sum of the three. For each queue the result is min(Max -
        /// ThreadCount, Count), the number of threads worth starting now: with Max 4, ThreadCount 1
        /// and Count 2 it gives 2. Any other length falls through to the thread-pool split.
        /// </summary>
        internal int[] AdjustNumberOfThreads(Func<int[]> sizer)
        {
            if (sizer != null)
            {
                var sizes = sizer();
                if (sizes.Length == 3 || sizes.Length == 4)
                {
                    Func<SubtaskQueue, int> computeAdjustableNumOfThreads = (q) => Math.Min(q.Max - q.ThreadCount, (int)q.Count);

                    m_queues[0].Max = sizes[0];
                    m_queues[1].Max = sizes[1];
                    m_queues[2].Max = sizes[2];
                    m_threshold = sizes.Length == 4? sizes[3] : sizes.Sum();

                    logger.Info("Numbers of threads: threshold={0}, high/short/long={1}/{2}/{3}", m_threshold, m_queues[0].Max, m_queues[1].Max, m_queues[2].Max);
                    return new[] { computeAdjustableNumOfThreads(m_queues[0]), computeAdjustableNumOfThreads(m_queues[1]), computeAdjustableNumOfThreads(m_queues[2]) };
                }
            }

            // With 500 completion port threads available the threshold is 100, giving HighPriority
            // 20, LongTerm 40 and ShortTerm 40. In this branch no extra threads are requested.
            int workerThreads;
            int complectionPortThreads;
            ThreadPool.GetAvailableThreads(out workerThreads, out complectionPortThreads);
            m_threshold = complectionPortThreads / 5;
            m_queues[0].Max = m_threshold / 5;
            m_queues[2].Max = m_threshold * 2 / 5;
            m_queues[1].Max = m_threshold - m_queues[0].Max - m_queues[2].Max;
            logger.Info("Numbers of threads: threshold={0}, high/short/long={1}/{2}/{3}", m_threshold, m_queues[0].Max, m_queues[1].Max, m_queues[2].Max);
            return new[] { 0, 0, 0 };
        }

        /// <summary>
        /// One row per queue in index order, with Max and then ThreadCount.
        /// </summary>
        internal int[,] SubtaskThreads()
        {
            return new int[,] { { m_queues[0].Max, m_queues[0].ThreadCount }, { m_queues[1].Max, m_queues[1].ThreadCount }, { m_queues[2].Max, m_queues[2].ThreadCount } };
        }

        internal SubtaskController.SubtaskWithQueueName Dequeue(QueueName queueName)
        {
            logger.Info("Dequeue()");
            switch (queueName)
            {
                case QueueName.HighPriority:
                    return DequeueFrom(m_queues[0]);
                case QueueName.ShortTerm:
                    return DequeueFrom(m_queues[1]);
                // LongTerm, and any other value, lands here. A thread that reserved a LongTerm
                // slot serves ShortTerm work when LongTerm is empty, and the returned name tells
                // which queue the subtask came from.
                default:
                    {
                        if (m_queues[2].Count == 0)
                        {
                            return DequeueFrom(m_queues[1]);
                        }
                        else
                        {
                            return DequeueFrom(m_queues[2]);
                        }
                    }
            }
        }

        /// <summary>
        /// Returns null when the queue is empty; otherwise it tags the subtask with the source
        /// queue's name.
        /// </summary>
        private static SubtaskController.SubtaskWithQueueName DequeueFrom(SubtaskQueue i_queue)
        {
            var subtask = i_queue.Dequeue();
            if(subtask == null)
            {
                return null;
            }
            return new SubtaskController.SubtaskWithQueueName(subtask, i_queue.Name);
        }

        internal bool Enqueue(Subtask i_subtask, QueueName i_queueName)
        {
            logger.Debug("Enqueue '{0}' to {1}", i_subtask, i_queueName);

            return SubtaskQueueOf(i_queueName).Enqueue(i_subtask);
        }

        internal bool CanStartNewThread(QueueName i_queueName, out QueueName outQueueName)
        {
            logger.Debug("Requested queue: '{0}', Queues (H, S, L): {1}, {2}, {3} , Threads (H, S, L): {4}/{5}, {6}/{7}, {8}/{9}",
               i_queueName, m_queues[0].Count, m_queues[1].Count, m_queues[2].Count, m_queues[0].ThreadCount, m_queues[0].Max, m_queues[1].ThreadCount, m_queues[1].Max, m_queues[2].ThreadCount, m_queues[2].Max);
            logger.Info("ShouldStartThread m_threshold: '{0}',Current: {1}", m_threshold, Current);

            switch(i_queueName)
            {
                case QueueName.HighPriority:
                    outQueueName = QueueName.HighPriority;
                    return m_queues[0].CanStartNewThread();
                // When ShortTerm is full, a free LongTerm slot is taken instead. outQueueName then
                // says LongTerm, because that counter was incremented and must be the one
                // decremented.
                case QueueName.ShortTerm:
                    outQueueName = QueueName.ShortTerm;
                    if(m_queues[1].CanStartNewThread())
                    {
                        return true;
                    }
                    else if(m_queues[2].CanStartNewThread())
                    {
                        outQueueName = QueueName.LongTerm;
                        return true;
                    }
                    return false;
                default:
                    outQueueName = QueueName.LongTerm;
                    return m_queues[2].CanStartNewThread();
            }
        }

        internal void DecrementCorrentCount(QueueName i_queueName)
        {
            SubtaskQueueOf(i_queueName).DecrementCorrentCount();
        }

        internal Queue<Subtask> DetachQueue(string taskid, QueueName queueName)
        {
            return SubtaskQueueOf(queueName).DetachQueue(taskid);
        }

        /// <summary>
        /// Drops a task's pending subtasks from every queue and discards them. The single-mode
        /// HighPriority queue removes nothing.
        /// </summary>
        internal void DetachQueue(string taskid)
        {
            foreach (var queue in m_queues)
            {
                queue.DetachQueue(taskid);
            }
        }

        private int Current { get { return m_queues.Sum(q => q.ThreadCount); } }

        /// <summary>
        /// Returns null when no queue carries the name; CountSubtasksInQueue turns that into 0.
        /// </summary>
        private SubtaskQueue SubtaskQueueOf(QueueName i_name)
        {
            return m_queues.FirstOrDefault(q => q.Name == i_name);
        }

        internal int CountSubtasksInQueue(QueueName name, string taskId)
        {
            return SubtaskQueueOf(name)?.CountSubtasksInQueue(taskId) ?? 0;
        }
    }
}
