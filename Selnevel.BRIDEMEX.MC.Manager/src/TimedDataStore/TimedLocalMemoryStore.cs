using System;
using System.Collections.Generic;
using System.Linq;
using System.Timers;
using NLog;

namespace Selnevel.BRIDEMEX.MC.Manager.TimedDataStore
{
    /// <summary>
    /// Timed store which remove data in given time. This class encaps
    /// read and write operation in memory store.
    /// </summary>
    public class TimedLocalMemoryStore
    {
        /// <summary>
        /// Maps to ID entity
        /// </summary>
        private readonly IDictionary<Guid, TimedEntity> m_entities = new Dictionary<Guid, TimedEntity>();

        /// <summary>
        /// Page contents which mapped to entity and page id
        /// </summary>
        private readonly IDictionary <Guid, IDictionary<Guid, int>> PageContents = new Dictionary<Guid, IDictionary<Guid, int>>();

        /// <summary>
        /// Default timeout in milliseconds
        /// </summary>
        private readonly int timeoutMs = 100000;

        /// <summary>
        /// Private constructor
        /// </summary>
        private TimedLocalMemoryStore()
        {
        }

        /// <summary>
        /// lock object
        /// </summary>
        private static object lockObj = new object();

        /// <summary>
        /// Store by singleton pattern.
        /// </summary>
        private static TimedLocalMemoryStore instance = null;

        /// <summary>
        /// Logger
        /// </summary>
        private static Logger s_logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Get singleton pattern instence
        /// </summary>
        public static TimedLocalMemoryStore Instance
        {
            // The check outside the lock keeps the common read lock-free once the instance exists;
            // the second check inside the lock stops two threads that both saw null from building
            // two stores.
            get
            {
                if (instance == null)
                {
                    lock (lockObj)
                    {
                        if (instance == null)
                        {
                            instance = new TimedLocalMemoryStore();
                        }
                    }
                }
                return instance;
            }
        }

        /// <summary>
        /// Create an entity which is removed after the given timeout.
        /// </summary>
        public void Create(Guid id, int timeoutMs, string name, DataType dataType)
        {
            lock (lockObj)
            {
                // Creating an id that already exists keeps the old entity, its name, type, rows
                // and timer; the new timeout, name and type are ignored.
                if (!m_entities.ContainsKey(id))
                {
                    // The timer callback takes the same lock as every other member, so removal on
                    // timeout cannot interleave with a Put or TakeAll on the same id.
                    m_entities.Add(id, new TimedEntity(new ElapsedEventHandler((sender, e) =>
                    {
                        lock (lockObj)
                        {
                            // Both maps are cleared together; after this, IsFinished reports true,
                            // GetProgress 100 and GetTotalCount 0 for the id, so a poller stops
                            // instead of waiting.
                            m_entities.Remove(id);
                            PageContents.Remove(id);
                            s_logger.Debug(string.Format("Removed {0} on timer.", id));
                        }
                    }), timeoutMs) { Name = name, Type = dataType });
                    s_logger.Debug(string.Format("{0} on Create.", id));
                }
                // Checked apart from the entity so a repeated Create still leaves a page map in
                // place for the id.
                if (!PageContents.ContainsKey(id))
                {
                    PageContents.Add(id, new Dictionary<Guid, int>());
                }
            }
        }

        /// <summary>
        /// Create an entity with the default timeout.
        /// </summary>
        public void Create(Guid id, string name = "", DataType dataType = DataType.Printer)
        {
            Create(id, timeoutMs, name, dataType);
        }

        /// <summary>
        /// Create an entity with the given timeout.
        /// </summary>
        public void Create(Guid id, int timeoutMs)
        {
            Create(id, timeoutMs, "", DataType.Printer);
        }

        /// <summary>
        /// Get entity name.
        /// </summary>
        public string GetName(Guid id)
        {
            lock (lockObj)
            {
                if (m_entities.ContainsKey(id))
                {
                    return m_entities[id].Name;
                }
                return "";
            }
        }

        /// <summary>
        /// List IDs of entities of the given type.
        /// </summary>
        public IEnumerable<Guid> ListIds(DataType dataType)
        {
            lock (lockObj)
            {
                // Materialised with ToList inside the lock so callers never enumerate the
                // dictionary after the lock is released.
                return m_entities.Where(e => e.Value.Type == dataType).Select(k => k.Key).ToList();
            }
        }

        /// <summary>
        /// Put contents into entity.
        /// </summary>
        public void Put(Guid id, ICollection<string> contents)
        {
            lock (lockObj)
            {
                if (m_entities.ContainsKey(id))
                {
                    m_entities[id].Add(contents);
                    // Each write pushes the timeout back, so a job is only dropped after it has
                    // been idle for the whole timeout.
                    m_entities[id].ResetTimer();
                    return;
                }
                s_logger.Debug(string.Format("Not Found {0} on Put.", id));
            }
        }

        /// <summary>
        /// Put content into entity.
        /// </summary>
        public void Put(Guid id, string contents)
        {
            lock (lockObj)
            {
                if (m_entities.ContainsKey(id))
                {
                    // Null or empty rows are skipped, but the call still counts as activity and
                    // resets the timer.
                    if (!string.IsNullOrEmpty(contents))
                    {
                        m_entities[id].Add(contents);
                    }
                    m_entities[id].ResetTimer();
                    return;
                }
                s_logger.Debug(string.Format("Not Found {0} on Put.", id));
            }
        }

        /// <summary>
        /// Mark entity as finished.
        /// </summary>
        public void Finished(Guid id)
        {
            lock (lockObj)
            {
                s_logger.Debug(string.Format(" {0} on Finished.", id));
                if (m_entities.ContainsKey(id))
                {
                    m_entities[id].IsFinished = true;
                    m_entities[id].Progress = 100d;
                    m_entities[id].ResetTimer();
                }
            }
        }

        /// <summary>
        /// Take all contents not yet taken by the given page.
        /// </summary>
        public ICollection<string> TakeAll(Guid id, Guid pageId)
        {
            lock (lockObj)
            {
                ICollection<string> contents = new List<string>();
                // Unknown ids and expired entities give an empty list rather than null.
                if (m_entities.ContainsKey(id) && PageContents.ContainsKey(id))
                {
                    if (PageContents[id].ContainsKey(pageId))
                    {
                        // The page map holds how many rows each page has already taken; e.g. with
                        // 10 rows stored and an offset of 6, this returns rows 7 to 10 and moves
                        // the offset to 10.
                        contents = m_entities[id].Get().Skip(PageContents[id][pageId]).ToList();
                        PageContents[id][pageId] += contents.Count;
                    }
                    else
                    {
                        // A page seen for the first time receives every row stored so far.
                        contents = m_entities[id].Get().ToList();
                        PageContents[id][pageId] = contents.Count;
                    }
                    s_logger.Debug(string.Format("{0} Entity return [{1}] to Page {2} on TakeAll.", id, contents.Count, pageId));
                }
                return contents;
            }
        }

        /// <summary>
        /// Check if entity is finished.
        /// </summary>
        public bool IsFinished(Guid id)
        {
            lock (lockObj)
            {
                if (m_entities.ContainsKey(id))
                {
                    return m_entities[id].IsFinished;
                }
                // A missing entity counts as finished so callers polling an expired or never
                // created job end their loop.
                return true;
            }
        }

        /// <summary>
        /// Get progress of entity.
        /// </summary>
        public double GetProgress(Guid id)
        {
            lock (lockObj)
            {
                if (m_entities.ContainsKey(id))
                {
                    return m_entities[id].Progress;
                }
                return 100d;
            }
        }

        /// <summary>
        /// Get total count of entity.
        /// </summary>
        public long GetTotalCount(Guid id)
        {
            lock (lockObj)
            {
                if (m_entities.ContainsKey(id))
                {
                    return m_entities[id].TotalCount;
                }
                return 0L;
            }
        }

        /// <summary>
        /// Update progress of entity.
        /// </summary>
        public void UpdateProgress(Guid id, long current, long total)
        {
            lock (lockObj)
            {
                if (m_entities.ContainsKey(id))
                {
                    m_entities[id].TotalCount = total;
                    // A zero total would divide by zero below, so it is treated as complete.
                    if (total == 0L)
                    {
                        m_entities[id].Progress = 100d;
                        return;
                    }
                    // Computed in decimal and rounded to two places, then capped at 100; e.g. 1 of
                    // 3 gives 33.33, and 5 of 4 gives 100 rather than 125.
                    m_entities[id].Progress = Math.Min((double)Math.Round((decimal)current * 100m / total, 2), 100d);
                }
            }
        }
    }
}
