/*
 * Runs queued subtasks on worker threads, one thread per slot that SubtaskQueues allows for each
 * queue. Enqueue stores a subtask and, when the queues allow another thread, starts a worker
 * running Go for the queue they pick. Each worker repeatedly takes the next subtask whose task is
 * not being cancelled, builds an executor from the subtask's name, runs it and reports the result
 * to TaskController. When no subtask is left or Stop was called, the worker frees its queue slot
 * and leaves the thread list. While dequeuing, subtasks of cancelling tasks are removed from the
 * queue and reported with Cancel status.
 */
using NLog;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Selnevel.BRIDEMEX.MC.Agent.Task
{
    internal class SubtaskController
    {
        private static Logger logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Only Stop writes this; workers check it before running each further subtask, so a
        /// stopped controller starts no new executor runs.
        /// </summary>
        bool m_isStopped = false;

        private readonly TaskController m_controller;
        private readonly SubtaskQueues m_queues;
        /// <summary>
        /// Order matters: AdjustNumberOfThreads reads the counts from SubtaskQueues by index, so
        /// numbers[0] is for HighPriority, numbers[1] for ShortTerm and numbers[2] for LongTerm.
        /// </summary>
        private static readonly SubtaskQueues.QueueName[] SubtaskQueueNames
            = new[] { SubtaskQueues.QueueName.HighPriority, SubtaskQueues.QueueName.ShortTerm, SubtaskQueues.QueueName.LongTerm };

        /// <summary>
        /// Worker threads kept so Stop can abort them; additions and removals take m_threadsLocker
        /// because workers remove themselves concurrently.
        /// </summary>
        private readonly ICollection<Thread> m_threads = new List<Thread>();
        private readonly object m_threadsLocker = new object();

        private void AddThread(Thread t)
        {
            lock (m_threadsLocker)
            {
                m_threads.Add(t);
                logger.Debug("All Threads(Add): {0}", m_threads.Count);
            }
        }

        private void RemoveThreads(Thread t)
        {
            lock (m_threadsLocker)
            {
                m_threads.Remove(t);
                logger.Debug("All Threads(Remove): {0}", m_threads.Count);
            }
        }

        private void AbortThreads()
        {
            logger.Debug("abort {0} threads.", m_threads.Count);

            lock (m_threadsLocker)
            {
                // Already-aborted threads are skipped, and an exception from Abort is swallowed so
                // the remaining threads are still tried.
                foreach (var t in m_threads.Where(t => t.ThreadState != ThreadState.Aborted))
                {
                    logger.Debug("call abort to thread: {0}", t.ManagedThreadId);
                    try
                    {
                        t.Abort();
                    }
                    catch { }
                }
            }
        }

        internal void Stop()
        {
            logger.Info("stop subtasks");
            m_isStopped = true;
            AbortThreads();
        }

        internal int[,] SubtaskThreads() { return m_queues.SubtaskThreads(); }

        internal SubtaskController(TaskController i_controller)
        {
            logger.Info("ctor");
            m_controller = i_controller;
            m_queues = new SubtaskQueues(m_controller.Config);
        }

        /// <summary>
        /// Returns whether the queue accepted the subtask; a new worker is considered only after a
        /// successful enqueue.
        /// </summary>
        internal bool Enqueue(Subtask i_subtask, SubtaskQueues.QueueName i_queueName)
        {
            logger.Debug("Try to add subtask '{0}' to {1}", i_subtask, ToString(), i_queueName);

            var success = m_queues.Enqueue(i_subtask, i_queueName);
            if (success)
            {
                Thread.Sleep(10); // to clarify the log flow
                SubtaskQueues.QueueName queueName;
                // The out value is the queue the new worker will serve and is what Go receives, so
                // it need not equal i_queueName.
                if (m_queues.CanStartNewThread(i_queueName, out queueName)) // 最初に別Threadをstartしている場合
                {
                    logger.Debug("| start new {0} thread to process subtasks.", queueName);
                    var thread = new Thread(Go);
                    // Registered before Start so that a worker finishing at once cannot remove
                    // itself before being added and leave a stale entry.
                    AddThread(thread);
                    thread.Start(Tuple.Create(this, thread, queueName));
                }
            }
            return success;
        }

        /// <summary>
        /// Returns the next subtask from queueName whose task is not being cancelled, or null once
        /// the queue runs dry.
        /// </summary>
        internal SubtaskWithQueueName Dequeue(SubtaskQueues.QueueName queueName)
        {
            logger.Info("Dequeue() called.");

            SubtaskWithQueueName subtask;

            //don't dequeue cancelled subtasks
            while ((subtask = m_queues.Dequeue(queueName)) != null)
            {
                logger.Info("| '{0}' dequeued from {1}.", subtask.Subtask.ToString(), subtask.QueueName);

                // A cancelling task is drained here: the dequeued subtask gets a Cancel result,
                // then CancelTask detaches and reports that task's other subtasks in this queue.
                // Example: with three of task A's subtasks queued before one of task B's, the
                // first dequeue of A yields three Cancel results and the loop goes on to return
                // B's subtask.
                if (!m_controller.IsCancelling(subtask.Subtask.TaskId))
                    break;
                else
                {
                    logger.Info("| | Subtask '{0}' in Task '{1}' canceled.", subtask.Subtask.SubtaskId, subtask.Subtask.TaskId);
                    var info = subtask.Subtask;
                    OnSubtaskEnd(new SubtaskResult
                    {
                        TaskId = info.TaskId,
                        SubtaskId = info.SubtaskId,
                        Target = info.Target,
                        Result = null,
                        Status = SubtaskResult.StatusCode.Cancel,
                    }, subtask.QueueName);
                    CancelTask(info.TaskId, subtask.QueueName);
                }
            }
            if (subtask == null)
                logger.Info("| No subtask to dequeue.");

            return subtask;
        }

        /// <summary>
        /// Reports each detached subtask straight to TaskController, skipping the logging that
        /// OnSubtaskEnd adds.
        /// </summary>
        private void CancelTask(string taskid, SubtaskQueues.QueueName queueName)
        {
            // 副作用前提

            foreach (var subtask in m_queues.DetachQueue(taskid, queueName))
            {
                m_controller.OnSubtaskEnd(new SubtaskResult
                {
                    TaskId = subtask.TaskId,
                    SubtaskId = subtask.SubtaskId,
                    Target = subtask.Target,
                    Result = null,
                    Status = SubtaskResult.StatusCode.Cancel,
                });
            }
        }

        /// <summary>
        /// Nothing is reported from here for whatever the queues remove for taskid.
        /// </summary>
        internal void DetachQueue(string taskid)
        {
            m_queues.DetachQueue(taskid);
        }

        internal void OnSubtaskStart(Subtask i_task, SubtaskQueues.QueueName i_queueName)
        {
            m_controller.OnSubtaskStart(i_task, i_queueName);
        }

        /// <summary>
        /// Carries the queue a subtask actually came from, so start and end callbacks and logs name
        /// that queue.
        /// </summary>
        internal class SubtaskWithQueueName
        {
            internal SubtaskWithQueueName(Subtask i_subtask, SubtaskQueues.QueueName i_queueName) // 上でフィルターして、cancel状態テーブルにないものしかDequeue()されない
            {
                Subtask = i_subtask;
                QueueName = i_queueName;
            }

            internal Subtask Subtask { get; set; }
            internal SubtaskQueues.QueueName QueueName { get; set; }
        }

        /// <summary>
        /// Reduces the number of thread.
        /// </summary>
        internal void OnGoThreadEnd(SubtaskQueues.QueueName i_queueName)
        {
            // Called once by each worker as it exits, freeing its slot so CanStartNewThread can
            // later allow another thread for this queue.
            m_queues.DecrementCorrentCount(i_queueName);
        }


        internal void OnSubtaskEnd(SubtaskResult i_result, SubtaskQueues.QueueName i_queueName)
        {

            logger.Info("Subtask '{0}' from {1} end callback", i_result.ToString(), i_queueName);

            m_controller.OnSubtaskEnd(i_result);
        }

        /// <summary>
        /// The worker body is static and receives the controller, its own Thread and its queue in
        /// one tuple, built by Enqueue or AdjustNumberOfThreads.
        /// </summary>
        private static void Go(object i_tuple)
        {
            logger.Info("Go() started.");

            var tuple = i_tuple as Tuple<SubtaskController, Thread, SubtaskQueues.QueueName>;
            var controller = tuple.Item1;
            var thread = tuple.Item2;
            var queueName = tuple.Item3;

            SubtaskWithQueueName subtaskWithQueueName;

            while ((subtaskWithQueueName = controller.Dequeue(queueName)) != null && !controller.m_isStopped)
            {
                logger.Info("Try to start subtask '{0}' from {1}.", subtaskWithQueueName.Subtask, subtaskWithQueueName.QueueName);

                var subtask = subtaskWithQueueName.Subtask;

                // A fresh executor per subtask, chosen by the subtask's Name, gets the router and
                // the owning task looked up by TaskId.
                var status = SubtaskFactory.Create(subtask.Name);
                status.Routing = controller.m_controller.Routing;
                status.TaskBase = controller.m_controller.GetTask(subtask.TaskId);
                SubtaskResult result;
                // OnSubtaskStart is inside the try, so a failure there is reported the same way as
                // a failure in Go.
                try
                {
                    controller.OnSubtaskStart(subtaskWithQueueName.Subtask, subtaskWithQueueName.QueueName);
                    result = status.Go(subtask);
                }
                catch (Exception e)
                {
                    logger.Warn(e, "Subtask '{0}' throws exception", subtaskWithQueueName.Subtask);
                    logger.Error(e.StackTrace);
                    // The exception becomes Result, so the end callback still fires once for this
                    // subtask.
                    result = new SubtaskResult { Status = SubtaskResult.StatusCode.Exception, Result = e };
                }
                // Identity fields are overwritten from the subtask, so both the executor's result
                // and the exception result carry the right task, subtask and target.
                result.TaskId = subtask.TaskId;
                result.SubtaskId = subtask.SubtaskId;
                result.Target = subtask.Target;

                logger.Info("Call subtask '{0}' end callback with {1}", subtask.ToString(), result.ToString());

                controller.OnSubtaskEnd(result, subtaskWithQueueName.QueueName);
                Thread.Sleep(10);
            }
            controller.OnGoThreadEnd(queueName);
            controller.RemoveThreads(thread);

            logger.Info("Go() ended.");
        }

        /// <summary>
        /// sizer is handed to SubtaskQueues, which returns how many threads to try to add per
        /// queue; each attempt is still gated by CanStartNewThread.
        /// </summary>
        internal void AdjustNumberOfThreads(Func<int[]> sizer)
        {
            var numbers = m_queues.AdjustNumberOfThreads(sizer);

            for (var i = 0; i < SubtaskQueueNames.Length; i++)
            {
                // Runs the body numbers[i] times: for 2 the test sees 2 then 1 and stops at 0, and
                // zero or negative counts start nothing.
                for (var j = numbers[i]; 0 < j--;)
                {
                    SubtaskQueues.QueueName queueName;
                    if (m_queues.CanStartNewThread(SubtaskQueueNames[i], out queueName)) // 最初に別Threadをstartしている場合
                    {
                        logger.Debug("| start new {0} thread to process subtasks.", queueName);
                        var thread = new Thread(Go);
                        AddThread(thread);
                        thread.Start(Tuple.Create(this, thread, queueName));
                    }
                }
            }
        }
    internal int CountSubtasksInQueue(SubtaskQueues.QueueName queue, string taskId)
    {
        return m_queues.CountSubtasksInQueue(queue, taskId);
    }}
}
