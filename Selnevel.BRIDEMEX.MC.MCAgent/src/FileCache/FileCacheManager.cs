/*
 * Process-wide registry that maps each task id to its FileCacheAction. Lookup and creation happen
 * together under one lock, so concurrent callers with the same id get the same instance. Remove,
 * which FileCacheAction.Delete calls, ignores unknown ids.
 */
using NLog;
using System.Collections.Generic;

namespace Selnevel.BRIDEMEX.MC.MCAgent.FileCache
{
    public static class FileCacheManager
    {
        private static Dictionary<string, FileCacheAction> m_fileCacheActions = new Dictionary<string, FileCacheAction>();

        private static readonly object m_fclock = new object();

        private static Logger s_logger = LogManager.GetCurrentClassLogger();

        public static FileCacheAction GetFileCacheAction(string taskId)
        {
            FileCacheAction action;
            lock (m_fclock)
            {
                if (!m_fileCacheActions.ContainsKey(taskId))
                {
                    // The constructor deletes this task's cache folder, and it runs while the
                    // registry lock is held.
                    var newAction = new FileCacheAction(taskId);
                    s_logger.Info("Add FileAction. TaskId: " + taskId);
                    m_fileCacheActions.Add(taskId, newAction);
                }
                action = m_fileCacheActions[taskId];
            }

            s_logger.Info("Get FileAction. TaskId: " + taskId);
            return action;
        }

        internal static void Remove(string taskId)
        {
            lock (m_fclock)
            {
                if (m_fileCacheActions.ContainsKey(taskId))
                {
                    s_logger.Info("Remove FileAction. TaskId: " + taskId);
                    m_fileCacheActions.Remove(taskId);
                }
            }
        }
    }
}
