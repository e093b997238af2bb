/*
 * Per-task cache that turns a key or URL into bytes held in memory, so subtasks of one task reuse
 * a resource once it has been built or fetched. GetFile runs a maker supplied by the caller;
 * GetResource downloads through FileCacheApiController into a per-task folder under the cache
 * directory and reads the file in. Each key has its own lock, so different keys proceed in
 * parallel. m_locker guards the dictionaries and is taken only briefly, always inside a key lock
 * and never around one. Instances come from FileCacheManager, and Delete removes both the files
 * and the registration.
 */
using Selnevel.BRIDEMEX.MC.MCAgent.FileCacheAPI;
using NLog;
using System;
using System.Collections.Generic;
using System.IO;

namespace Selnevel.BRIDEMEX.MC.MCAgent.FileCache
{
    public class FileCacheAction
    {
        /// <summary>
        /// Runs once, before the first instance exists, and deletes the whole cache directory,
        /// including the folders of every task.
        /// </summary>
        static FileCacheAction()
        {
            s_logger = LogManager.GetCurrentClassLogger();
            CleanAll();
        }

        public string TaskId { get; }
        

        /// <summary>
        /// Maps a URL to its downloaded file; the entry is reused while the file still exists on
        /// disk.
        /// </summary>
        private readonly IDictionary<string, FileInfo> m_downloadedfilepaths = new Dictionary<string, FileInfo>();

        /// <summary>
        /// Maps a key or URL to its bytes; once an entry exists, later requests return that same
        /// array.
        /// </summary>
        private readonly IDictionary<string, byte[]> m_cachedfiles = new Dictionary<string, byte[]>();

        /// <summary>
        /// Each requested key or URL is recorded once; only CleanUp clears the list.
        /// </summary>
        private readonly IList<string> m_requests = new List<string>();

        /// <summary>
        /// One lock object per key, created on first use and kept until CleanUp.
        /// </summary>
        private readonly IDictionary<string, object> m_fileLocks = new Dictionary<string, object>();

        private readonly object m_locker = new object();

        private static NLog.Logger s_logger;

        /// <summary>
        /// CleanUp here deletes any folder already on disk under this task id and starts with empty
        /// maps.
        /// </summary>
        public FileCacheAction(string taskId)
        {
            TaskId = taskId;
            CleanUp();
        }

        /// <summary>
        /// When two threads ask for the same key, the first runs fileMaker under the key lock and
        /// the second waits, then finds the stored bytes. If fileMaker throws, nothing is stored
        /// and the next caller tries again; a null result is stored and returned as null from then
        /// on.
        /// </summary>
        public byte[] GetFile(string key, Func<byte[]> fileMaker)
        {
            // Registers the request and the key's lock before the lock is taken.
            AddLocks(key);

            s_logger.Info("try to get file from cache. key: " + key);
            lock (GetFileLock(key))
            {
                // if the file has been created earlier, just return and do nothing.
                lock (m_locker)
                {
                    if (m_cachedfiles.ContainsKey(key))
                    {
                        s_logger.Info("get file from cache. key: " + key);
                        return m_cachedfiles[key];
                    }
                }

                // fileMaker runs outside m_locker, so slow work on one key does not block other
                // keys.
                var arr = fileMaker.Invoke();
                s_logger.Info("create file with fileMaker. key: " + key);
                lock (m_locker)
                {
                    m_cachedfiles[key] = arr;
                }
                return arr;
            }
        }

        public byte[] GetResource(string url)
        {
            AddLocks(url);
            return GetResourceFromRemote(url);
        }

        /// <summary>
        /// After removal, asking FileCacheManager for the same task id builds a fresh instance.
        /// </summary>
        public void Delete()
        {
            CleanUp();
            FileCacheManager.Remove(TaskId);
        }

        private static void CleanAll()
        {
            // Delete all file
            var dirInfo = new DirectoryInfo(FileCacheApiController.GetCacheDir());

            if (!dirInfo.Exists) return;
            dirInfo.Delete(true);
        }

        private void CleanUp()
        {
            // The folder is deleted before the maps are cleared.
            DeleteUnCachedFiles();
            lock (m_locker)
            {
                m_downloadedfilepaths.Clear();
                m_cachedfiles.Clear();
                m_requests.Clear();
                m_fileLocks.Clear();
            }
        }

        private object GetFileLock(string key)
        {
            lock (m_locker)
            {
                if (!m_fileLocks.TryGetValue(key, out var fileLock))
                {
                    fileLock = new object();
                    m_fileLocks.Add(key, fileLock);
                }

                return fileLock;
            }
        }

        private void DeleteUnCachedFiles()
        {
            var dirInfo = new DirectoryInfo(Path.Combine(FileCacheApiController.GetCacheDir(), TaskId));
            if (!dirInfo.Exists) return;

            // Any delete failure is swallowed, and the folder stays in place.
            try
            {
                dirInfo.Delete(true);
            }
            catch (Exception)
            {
                // Nothing to do when it has failed.
            }
        }

        /// <summary>
        /// Registers the key and its lock object under m_locker; a second call for the same key
        /// changes nothing.
        /// </summary>
        private void AddLocks(string key)
        {
            s_logger.Info("try to add lock for file which each subtask may share with. key: " + key);
            lock (m_locker)
            {
                if (!m_requests.Contains(key))
                {
                    m_requests.Add(key);
                }

                if (!m_fileLocks.ContainsKey(key))
                {
                    m_fileLocks.Add(key, new object());
                }
            }

            s_logger.Info("add lock for file finished. key: " + key);
        }

        private byte[] GetResourceFromRemote(string url)
        {
            s_logger.Info("try to get resource from manager. url: " + url);
            lock (GetFileLock(url))
            {
                // if the file has been created earlier, just return and do nothing.
                lock (m_locker)
                {
                    if (m_cachedfiles.ContainsKey(url))
                    {
                        s_logger.Info("get resource from cache. url: " + url);
                        return m_cachedfiles[url];
                    }
                }

                // Reuses the file already downloaded for this URL, or downloads it again if the
                // file has been removed, then reads all of it into memory.
                var fi = GetDownloadedFile(url);
                CacheFile(url, fi);

                s_logger.Info("get resource from manager. url: " + url);
                lock (m_locker)
                {
                    // CacheFile has just written this entry under the same key lock, so the lookup
                    // finds it.
                    return m_cachedfiles[url];
                }
            }
        }

        /// <summary>
        /// The download itself runs outside m_locker; only the reads and writes of the map are
        /// locked.
        /// </summary>
        private FileInfo GetDownloadedFile(string url)
        {
            FileInfo fileInfo;
            bool known;
            lock (m_locker)
            {
                known = m_downloadedfilepaths.TryGetValue(url, out fileInfo);
            }
            if (known)
            {
                if (!File.Exists(fileInfo.FullName))
                {
                    fileInfo = GetFileFromManage(url);
                    lock (m_locker)
                    {
                        m_downloadedfilepaths[url] = fileInfo;
                    }
                }
            }
            else
            {
                fileInfo = GetFileFromManage(url);
                lock (m_locker)
                {
                    m_downloadedfilepaths[url] = fileInfo;
                }
            }

            return fileInfo;
        }

        private void CacheFile(string url, FileInfo fileInfo)
        {
            var fileData = File.ReadAllBytes(fileInfo.FullName);
            lock (m_locker)
            {
                m_cachedfiles[url] = fileData;
            }
        }

        /// <summary>
        /// Any failure is logged with its exception and rethrown as a FileNotFoundException naming
        /// the URL, so callers see one exception type.
        /// </summary>
        private FileInfo GetFileFromManage(string url)
        {
            var apiController = new FileCacheApiController();
            try
            {
                return apiController.GetFile(url, TaskId);
            }
            catch (Exception ex)
            {
                s_logger.Error(ex, "can not get {0} from manage. TaskId: {1}", url, TaskId);
                throw new FileNotFoundException($"can not get {url} from manage.");
            }
        }
    }
}
