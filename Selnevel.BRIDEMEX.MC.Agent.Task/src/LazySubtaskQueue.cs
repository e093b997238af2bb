using NLog;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Timers;
using Timer = System.Timers.Timer;

namespace Selnevel.BRIDEMEX.MC.Agent.Task
{
    /// <summary>
    /// Subtask Queue whose resource is lazily evaluated
    /// </summary>
    public sealed class LazySubtaskQueue : IDisposable
    {
        private readonly Timer m_timer;
        /// <summary>
        /// Keyed by UTC start time; subtasks sharing a time share one list.
        /// </summary>
        private readonly IDictionary<DateTime, List<Tuple<Subtask, SubtaskQueues.QueueName>>> m_lazyQueues
                    = new Dictionary<DateTime, List<Tuple<Subtask, SubtaskQueues.QueueName>>>();
        private readonly object m_locker = new object();
        private readonly TaskBase m_task;
        /// <summary>
        /// Counts subtasks still held here; HasSubtask reads it without the lock.
        /// </summary>
        private int m_subtaskCounter;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="i_task"></param>
        public LazySubtaskQueue(TaskBase i_task)
        {
            m_task = i_task;
            // One-shot timer: each firing re-arms it for the next earliest time, so it never runs
            // on a fixed period.
            m_timer = new Timer { Enabled = false, AutoReset = false };
            m_timer.Elapsed += OnTimedEvent;
            m_subtaskCounter = 0;
        }

        /// <summary>
        /// dispose queue
        /// </summary>
        public void Dispose()
        {
            m_timer.Dispose();
        }


        /// <summary>
        /// register subtask in the lazy queue
        /// </summary>
        /// <param name="i_local"></param>
        /// <param name="i_timezone"></param>
        /// <param name="i_subtask"></param>
        /// <param name="i_qName"></param>
        public void Enqueue(DateTime i_local, TimeZoneInfo i_timezone, Subtask i_subtask, SubtaskQueues.QueueName i_qName)
        {
            // The local time is turned into UTC so that keys from different time zones compare
            // correctly.
            var sdt = Commons.DateTimeUtils.TZ.LocalTimeToUtc(i_local, i_timezone);
            // A time already past skips the holding queue and goes straight to the task.
            if (sdt < DateTime.UtcNow)
            {
                m_task.Enqueue(i_subtask, i_qName);
                return;
            }
            lock (m_locker)
            {
                // The count is raised before the subtask is stored, so HasSubtask never reports
                // empty while one is pending.
                Interlocked.Increment(ref m_subtaskCounter);
                if (!m_lazyQueues.ContainsKey(sdt))
                {
                    m_lazyQueues.Add(sdt, new List<Tuple<Subtask, SubtaskQueues.QueueName>>());
                }

                m_lazyQueues[sdt].Add(new Tuple<Subtask, SubtaskQueues.QueueName>(i_subtask, i_qName));
            }
        }

        /// <summary>
        /// set timer to dequeue subtask from the lazy queue to the subtask queue
        /// </summary>
        public void SetTimer()
        {
            lock (m_locker)
            {
                // Due entries are released first, so an empty map means nothing is left to wait for.
                StartPastSubtasks();
                if (m_lazyQueues.Count <= 0) return;
                var nextsc = GetNextSchedule();
                var span = (nextsc - DateTime.UtcNow);
                var intval = span.TotalMilliseconds;
                // A target already passed gets a 100 ms interval, since the timer cannot take zero or
                // a negative value.
                m_timer.Interval = intval <= 0 ? 100 : Math.Min(intval, int.MaxValue);
                m_timer.Enabled = true;
            }
        }

        /// <summary>
        /// Runs on a thread-pool thread; it releases due subtasks, then re-arms for the next time
        /// or stops.
        /// </summary>
        private void OnTimedEvent(object source, ElapsedEventArgs e)
        {
            lock (m_locker)
            {
                //start subtasks only when it meets the condition
                StartPastSubtasks();

                //exit condition
                if (m_lazyQueues.Count > 0)
                {
                    var nextsc = GetNextSchedule();
                    var span = (nextsc - DateTime.UtcNow);
                    var intval = span.TotalMilliseconds;
                    m_timer.Interval = intval <= 0 ? 100 : Math.Min(intval, int.MaxValue);
                    m_timer.Enabled = true;
                }
                else
                {
                    m_timer.Stop();
                }
            }
        }


        /// <summary>
        /// cancel all the subtasks in this lazy queue
        /// </summary>
        public void Cancel()
        {
            // The timer stops first so a firing cannot release subtasks while they are being
            // cancelled.
            m_timer.Stop();
            //cancel subtask in the lazy queue
            // The held subtasks are taken out under the lock and reported after it is released,
            // since the task's end callback takes the task's own lock (held by its enqueue loop
            // while it calls Enqueue here).
            List<Tuple<Subtask, SubtaskQueues.QueueName>> held;
            lock (m_locker)
            {
                held = m_lazyQueues.Values.SelectMany(l => l).ToList();
                m_lazyQueues.Clear();
            }
            held.ForEach(t =>
            {
                Interlocked.Decrement(ref m_subtaskCounter);
                // Each held subtask is reported as cancelled without being enqueued, and the
                // count drops with each one.
                m_task.OnSubtaskEndNoEnqueue(new SubtaskResult
                {
                    TaskId = m_task.TaskId,
                    SubtaskId = t.Item1.SubtaskId,
                    Target = t.Item1.Target,
                    Result = null,
                    Status = SubtaskResult.StatusCode.Cancel,
                });
            });
        }


        /// <summary>
        /// stop the lazy queue and flush subtasks in the queue
        /// </summary>
        public void Stop()
        {
            m_timer.Stop();
            // Entries are dropped with no end callback and the counter is left as it is, so
            // HasSubtask can still report true afterwards.
            lock (m_locker)
            {
                m_lazyQueues.Clear();
            }
        }

        private void StartPastSubtasks()
        {
            // Keys are copied to a list first because entries are removed inside the loop.
            foreach (var key in m_lazyQueues.Where(kv => kv.Key < DateTime.UtcNow).Select(kv => kv.Key).ToList())
            {
                m_lazyQueues[key].ForEach(t =>
                {
                    Interlocked.Decrement(ref m_subtaskCounter);
                    m_task.Enqueue(t.Item1, t.Item2);
                });
                m_lazyQueues.Remove(key);
            }
        }

        internal bool HasSubtask()
        {
            return m_subtaskCounter > 0;
        }

        /// <summary>
        /// Linear scan for the earliest key; callers make sure the map is not empty, since
        /// ElementAt(0) throws on an empty one.
        /// </summary>
        private DateTime GetNextSchedule()
        {
            var keys = m_lazyQueues.Keys;
            var nextschedule = keys.ElementAt(0);
            foreach (var sc in keys)
            {
                if (sc < nextschedule)
                {
                    nextschedule = sc;
                }
            }
            return nextschedule;
        }
    }
}
