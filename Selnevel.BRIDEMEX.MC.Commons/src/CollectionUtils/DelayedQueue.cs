/*
 * Delays each item by a fixed number of milliseconds before passing it to a callback, using one
 * non-repeating timer set for the oldest pending item. When the timer fires, the handler takes the
 * head and every other item already due, and re-arms the timer for the new head. It then runs the
 * callbacks in parallel outside the lock that guards the queue and the timer.
 */
using System;
using System.Collections.Generic;
using System.Timers;
using System.Threading.Tasks;
using System.Collections.Concurrent;

namespace Selnevel.BRIDEMEX.MC.Commons.CollectionUtils
{
    public sealed class DelayedQueue<T> : IDisposable
    {
        #region Consts
        /// <summary>
        /// DateTime ticks are 100 ns, so a millisecond is 10,000 ticks; a delay of 500 ms becomes
        /// 5,000,000 ticks.
        /// </summary>
        private const long MS2TICK = 10000L;
        #endregion

        #region Variables
        private readonly long m_delay;
        private readonly Timer m_timer;
        private readonly Action<T> m_callback;
        private readonly Queue<Tuple<long, T>> m_queue = new Queue<Tuple<long, T>>();
        private readonly object locker = new object();
        #endregion

        #region Initialization
        public DelayedQueue(long delay, Action<T> callback)
        {
            m_delay = delay * MS2TICK;
            m_callback = callback;
            m_timer = new Timer()
            {
                Enabled = false,
                AutoReset = false
            };
            m_timer.Elapsed += OnElasped;
        }

        public void Dispose()
        {
            m_timer.Dispose();
        }
        #endregion

        #region Queue
        public void Enqueue(T item)
        {
            lock (locker)
            {
                m_queue.Enqueue(Tuple.Create(DateTime.UtcNow.Ticks + m_delay, item));
                // Only the item that makes the queue non-empty starts the timer; later items wait
                // because the timer is already set for an earlier due time and the handler re-arms
                // it.
                if (m_queue.Count != 1)
                {
                    return;
                }
            }
            Fire();
        }
        public long Count
        {
            get
            {
                return m_queue.Count;
            }
        }
        public void Stop()
        {
            lock (locker)
            {
                m_timer?.Stop();
                while (m_queue.Count != 0)
                {
                    m_queue.Dequeue();
                }
            }
        }
        #endregion

        #region Fire
        private void Fire()
        {
            lock (locker)
            {
                if (m_queue.Count == 0)
                {
                    return;
                }
                // Remaining wait for the head in milliseconds, which is negative or small once it
                // is due. The interval is never below 100 ms, so a head due in 40 ms fires after
                // 100 ms and one due in 2,500 ms fires after 2,500 ms.
                var dt = (m_queue.Peek().Item1 - DateTime.UtcNow.Ticks) / MS2TICK;
                m_timer.Interval = dt <= 100L ? 100L : dt;
                m_timer.Start();
            }
        }
        private void OnElasped(object source, ElapsedEventArgs e)
        {
            var items = new List<T>();
            lock (locker)
            {
                // The head is taken without a due check because the timer was armed for it;
                // further items are taken only while their due time has passed.
                items.Add(m_queue.Dequeue().Item2);
                while (m_queue.Count != 0)
                {
                    var current = m_queue.Peek();
                    if (current == null)
                    {
                        break;
                    }
                    if (DateTime.UtcNow.Ticks < current.Item1)
                    {
                        break;
                    }
                    items.Add(m_queue.Dequeue().Item2);
                }
            }
            m_timer.Enabled = false;
            Fire();
            // Callbacks of one batch run concurrently, so their order is not fixed, and the
            // handler returns when all of them have finished.
            Parallel.ForEach(items, (item) =>
            {
                m_callback(item);
            });
        }
        #endregion
    }
}
