/*
 * Serves files under the cache route. The first request for a path downloads the file through
 * MaHttpClient and saves it to local disk under app_data\public_cache, and later requests are
 * answered from that copy. A second controller serves and manages files under app_data\public. A
 * static dictionary maps each request path to a CachedData entry whose GUID names its disk file;
 * s_cacheLocker guards the dictionary and each entry's own Locker guards its file. A single
 * one-shot timer purges entries not accessed within Expire and reschedules itself from the oldest
 * remaining access time. The cache directory is wiped when the controller type is first used, so
 * files from an earlier run are never reused.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using System.Timers;
using System.Web.Http;
using System.Net;
using Selnevel.BRIDEMEX.MC.Commons;
using Selnevel.BRIDEMEX.MC.MCAgent.RestAPIs;
using Selnevel.BRIDEMEX.MC.SelfHostHTTPServer;
using Selnevel.BRIDEMEX.MC.SelfHostHTTPServer.APIs;
using NLog;

namespace Selnevel.BRIDEMEX.MC.MCAgent.RestAPIs
{
    /// <summary>
    /// One cached download: the GUID Name fixes where the file sits on disk, and LastAccessed
    /// decides when the purge removes it.
    /// </summary>
    internal class CachedData
    {
        public DateTime LastAccessed = DateTime.UtcNow;
        public Guid Name = Guid.NewGuid ();
        public Object Locker = new Object ();

        /// <summary>
        /// Returns the path to write to and creates the shard directory named by the first GUID
        /// character; e.g. a Name starting with c is stored as baseDir\c\ followed by the full
        /// GUID, giving at most 16 shard directories.
        /// </summary>
        public string DataPath (string baseDir)
        {
            string path = Path.Combine (baseDir, Name.ToString ().Substring (0, 1));
            if (!Directory.Exists (path)) {
                Directory.CreateDirectory (path);
            }
            return Path.Combine (path, Name.ToString ());
        }

        /// <summary>
        /// Builds the same path as DataPath but does not create the directory; returns null when
        /// the file is missing and refreshes LastAccessed only on a hit.
        /// </summary>
        public byte [] GetData (string baseDir)
        {
            string path = Path.Combine (baseDir, Name.ToString ().Substring (0, 1), Name.ToString ());
            if (File.Exists (path)) {
                LastAccessed = DateTime.UtcNow;
                return File.ReadAllBytes (path);
            } else {
	            return null;
            }
        }

        public void DeleteData (string baseDir)
        {
            string path = Path.Combine (baseDir, Name.ToString ().Substring (0, 1), Name.ToString ());
            // Exceptions are swallowed, so deleting an entry whose file or shard directory was
            // never created has no effect.
            try {
                File.Delete (path);
            } catch {}
        }
    }

    [RoutePrefix ("cache")]
    public class CachePublicFilesController : ApiController
	{
        [AllowAnonymous]
        [HttpGet]
        [Route("{*path}")]
        public HttpResponseMessage Get(string path)
        {
            s_logger.Debug(path);

            // Paths with . or .. segments are reported as 404, not as a bad request.
            if (!IsStoragePath(path))
            {
                throw new AgentWebApiException(HttpStatusCode.NotFound, path + " not found.");
            }

            CachedData cachedData;

            // The global lock is held only to find or create the entry, so downloads of different
            // paths do not block one another.
            lock (s_cacheLocker)
            {
                if (!s_cache.ContainsKey(path)) s_cache[path] = new CachedData();
                cachedData = s_cache[path];
                cachedData.LastAccessed = DateTime.UtcNow;
            }
            // Runs after s_cacheLocker is released and only starts the timer if it is not already
            // running.
            SetPurgeTimer();

            // Holding the entry's lock across the download makes concurrent requests for the same
            // path wait, then read the file from disk instead of downloading it again.
            lock (cachedData.Locker)
            {
                byte[] bytes = cachedData.GetData (s_documentRoot);
                if (bytes == null)
                {
                    try
                    {
                        var task = SaveDataFromManagerAsync(path, cachedData.DataPath (s_documentRoot));
                        // Blocks until the download finishes; a failure arrives wrapped in an
                        // AggregateException and is caught below.
                        var result = task.Result;
                        bytes = cachedData.GetData(s_documentRoot);
                    }
                    catch (Exception)
                    {
                        // The entry is removed only if the map still points at this object,
                        // because a purge followed by a newer request may have replaced it. The
                        // partial file is then deleted, and every failure, including a non-success
                        // HTTP status, is reported as 404.
                        lock (s_cacheLocker)
                        {
                            CachedData current;
                            if (s_cache.TryGetValue(path, out current) && current == cachedData)
                            {
                                s_cache.Remove(path);
                            }
                        }
                        cachedData.DeleteData(s_documentRoot);
                        throw new AgentWebApiException(HttpStatusCode.NotFound, path + " not found.");
                    }
                }

                var response = new HttpResponseMessage(HttpStatusCode.OK);
                try
                {
                    // If bytes is still null here, the MemoryStream constructor throws and the
                    // client gets a 500 carrying only the exception type name.
                    var stream = new MemoryStream(bytes);
                    response.Content = new StreamContent(stream);
                    response.Content.Headers.ContentType = NetUtils.GetMediaTypeOf(Path.GetExtension(path));
                    response.Content.Headers.ContentLength = stream.Length;
                    return response;
                }
                catch (Exception ex)
                {
                    throw new AgentWebApiException(
                        HttpStatusCode.InternalServerError, 
                        ex.GetType ().Name
                    );
                }
            }
        }

        /// <summary>
        /// Rejects null or empty paths and any path with a . or .. segment split on either slash,
        /// checking both the raw and the URL-decoded form; e.g. a/%2E%2E/b decodes to a/../b and is
        /// rejected.
        /// </summary>
        private static bool IsStoragePath(string path)
        {
            if (string.IsNullOrEmpty(path)) return false;
            foreach (var candidate in new[] { path, Uri.UnescapeDataString(path) })
            {
                if (candidate.Split('/', '\\').Any(s => s == ".." || s == ".")) return false;
            }
            return true;
        }

        /// <summary>
        /// Must stay declared above Expire and ExpireOffset, because static initializers run in
        /// textual order and both getters log through s_logger.
        /// </summary>
        private static Logger s_logger = LogManager.GetCurrentClassLogger();
        private static readonly string s_documentRoot = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "app_data\\public_cache");
        private static IDictionary<string, CachedData> s_cache = new Dictionary<string, CachedData>();
        private static object s_cacheLocker = new object();
        private static System.Timers.Timer s_purgeTimer;
        private const string RestAPIVersion = "v1/";
        private const string UrlSplit = "/";
        private const string APIPath = "v1/storages/";

        /// <summary>
        /// Lifetime of an entry after its last access, read from the CacheExpire setting in
        /// minutes; a missing, non-numeric or non-positive value gives the default of 1440 minutes,
        /// i.e. 24 hours.
        /// </summary>
        static TimeSpan Expire = GetExpire();

	    static TimeSpan GetExpire()
	    {
		    var expire = 1440;
		    var setting = ConfigurationManager.AppSettings ["CacheExpire"];
		    int expireSetting;
	        if (setting != null && int.TryParse(setting, out expireSetting) && expireSetting > 0) expire = expireSetting;
            s_logger.Info("Cache will expire after {0} minutes.", expire);
		    return new TimeSpan (0, expire, 0);
	    }

		/// <summary>
		/// Extra delay in milliseconds added to each timer interval, read from CacheExpireOffset in
		/// minutes with the same fallback rules; the default of 360 minutes becomes 21,600,000 ms.
		/// </summary>
		static double ExpireOffset = GetExpireOffset();

        static double GetExpireOffset ()
		{
			var expireOffset = 360;
			var setting = ConfigurationManager.AppSettings ["CacheExpireOffset"];
			int expireSetting;
			if (setting != null && int.TryParse (setting, out expireSetting) && expireSetting > 0)
				expireOffset = expireSetting;
            s_logger.Info("Cache will removed after expire plus {0} minutes.", expireOffset);
            return new TimeSpan (0, expireOffset, 0).TotalMilliseconds;
		}

		/// <summary>
		/// Deletes the whole cache directory before recreating it, ignoring any error, because
		/// s_cache starts empty and could not map old files. AutoReset is false, so the timer fires
		/// once and is re-armed only through SetPurgeTimer.
		/// </summary>
		static CachePublicFilesController ()
        {
            try {
                Directory.Delete (s_documentRoot, true);
            } catch { }
            Directory.CreateDirectory(s_documentRoot);
            s_purgeTimer = new System.Timers.Timer (Expire.TotalMilliseconds) { AutoReset = false };
            s_purgeTimer.Elapsed += PurgeCache;
		}

        static void PurgeCache (object sender, ElapsedEventArgs e)
        {
            s_logger.Debug("enter.");

            lock (s_cacheLocker)
            {
                // Entries last accessed before now minus Expire are deleted from disk and from the
                // map; the keys are copied to a list first because a dictionary cannot be changed
                // while it is being enumerated.
                var epoc = DateTime.UtcNow - Expire;
                foreach (var key in s_cache.Where(kv => kv.Value.LastAccessed < epoc).Select(kv => kv.Key).ToList())
                {
                    s_cache[key].DeleteData(s_documentRoot);
                    s_cache.Remove(key);
                }
            }
            // Re-arms the timer for the remaining entries; when none are left it stays stopped
            // until the next Get.
            SetPurgeTimer();
        }

        static void SetPurgeTimer ()
        {
            // Does nothing while a purge is pending or the cache is empty.
            if (s_purgeTimer.Enabled || s_cache.Count == 0) return;
            var epoc = s_cache.Values.Min(d => d.LastAccessed);
            // Fires when the oldest entry expires plus ExpireOffset, so at purge time that entry
            // is already older than the cutoff; e.g. with the defaults and the oldest access 30
            // minutes ago, the interval is 1410 + 360 = 1770 minutes.
            s_purgeTimer.Interval = ((epoc + Expire) - DateTime.UtcNow).TotalMilliseconds + ExpireOffset;
            s_purgeTimer.Start();
        }

        async Task<byte[]> SaveDataFromManagerAsync(string url, string path)
        {
            s_logger.Debug(url);

            var maClient = new MaHttpClient();
            // ResponseHeadersRead lets the body stream to disk in 2048-byte chunks instead of
            // being buffered whole; EnsureSuccessStatusCode throws on any non-2xx status.
            var resp = await maClient.GetAsync(APIPath + url, handlerOption: HttpCompletionOption.ResponseHeadersRead);
            resp.EnsureSuccessStatusCode();
            var file = new FileInfo(path);
            var buffer = new byte[2048];
            using (var stream = await resp.Content.ReadAsStreamAsync())
            {
                using (var writer = file.OpenWrite())
                {
                    int readSize;

                    while ((readSize = await stream.ReadAsync(buffer, 0, buffer.Length)) > 0)
                    {
                        writer.Write(buffer, 0, readSize);
                    }
                }
            }
            return File.ReadAllBytes(path);
        }
	}

    [RoutePrefix ("public")]
    public class PublicFilesController : ApiController
    {
        /// <summary>
        /// Files live under app_data\public beside the executable; Get requires the CCA role and
        /// delegates to FilesController.
        /// </summary>
        private static readonly string s_documentRoot = Path.Combine (AppDomain.CurrentDomain.BaseDirectory, "app_data\\public");
        private readonly FilesController m_controller = new FilesController (s_documentRoot);

        [Authorize (Roles = "CCA")]
        [HttpGet]
        [Route ("{*path}")]
        public HttpResponseMessage Get (string path)
        {
            return m_controller.Get (path);
        }

        /// <summary>
        /// Combines the path under s_documentRoot and creates any missing parent directories. An
        /// existing file is deleted first because File.OpenWrite does not truncate, so shorter new
        /// content would otherwise keep old trailing bytes.
        /// </summary>
        public static FileStream OpenForWrite (string i_path)
        {
            var path = Path.Combine (s_documentRoot, i_path);
			var dir = Path.GetDirectoryName (path);
			if (!Directory.Exists (dir)) {
				Directory.CreateDirectory (dir);
			}
            if (File.Exists (path)) {
                File.Delete (path);
            }
            return File.OpenWrite (path);
        }

        /// <summary>
        /// Returns null rather than throwing when the file does not exist, so callers must check
        /// the result.
        /// </summary>
        public static FileStream OpenForRead (string i_path)
        {
            var path = Path.Combine (s_documentRoot, i_path);
            if (File.Exists (path)) {
                return File.OpenRead (path);
            }
            return null;
        }

        public static void DeleteFile (string i_path)
        {
            var path = Path.Combine (s_documentRoot, i_path);
            if (File.Exists (path)) {
                File.Delete (path);
            }
        }

        /// <summary>
        /// Like DeleteFile, does nothing when the target is missing; the directory is removed
        /// recursively with its contents.
        /// </summary>
        public static void DeleteDirectory (string i_path)
        {
            var path = Path.Combine (s_documentRoot, i_path);
            if (Directory.Exists (path)) {
                Directory.Delete (path, true);
            }
        }
    }
}
