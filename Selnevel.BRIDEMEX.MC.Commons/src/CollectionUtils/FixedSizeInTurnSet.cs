/*
 * Keeps at most the given number of distinct items and evicts the oldest inserted one when the
 * limit is passed. The queue keeps insertion order and the hash set answers membership.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;

namespace Selnevel.BRIDEMEX.MC.Commons.CollectionUtils
{
    public class FixedSizeInTurnSet<T>
    {
        #region Variables
        private readonly int m_length;
        private readonly HashSet<T> m_set = new HashSet<T>();
        private readonly Queue<T> m_queue = new Queue<T>();
        private readonly object m_locker = new object();
        #endregion

        #region Initialization
        public FixedSizeInTurnSet(int size)
        {
            m_length = size;
        }
        #endregion

        public bool Add(T item)
        {
            lock (m_locker)
            {
                // A duplicate returns false and keeps its old place in the eviction order.
                if (!m_set.Add(item))
                {
                    return false;
                }
                m_queue.Enqueue(item);
                // With size 2, adding a, b and then c evicts a, so Contains(a) becomes false.
                if (m_length < m_queue.Count)
                {
                    m_set.Remove(m_queue.Dequeue());
                }
                return true;
            }
        }
        public bool Contains(T item)
        {
            return m_set.Contains(item);
        }
    }
}
