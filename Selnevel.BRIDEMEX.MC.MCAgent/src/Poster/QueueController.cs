/*
 * Keeps a persistent, multi-threaded queue of HTTP postings: each posting is stored through
 * DbAccessor, mirrored as a lightweight PostingDigest in an in-memory DigestQueue, and sent by
 * worker threads. Start loads the stored postings and spawns workers, and Enqueue persists a new
 * posting, drops the ones it supersedes and spawns more workers within the thread budget. Each
 * worker borrows a pooled client, dequeues digests, reloads the full posting from the database and
 * posts it, then deletes, requeues or pauses depending on the result. A no-response result sets a
 * shared flag that halts all dequeuing until a timer-driven ping succeeds and ResumePost restarts
 * workers. m_qLocker guards the queue, m_threadsLocker the thread list and budget.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Selnevel.BRIDEMEX.MC.Commons;
using Selnevel.BRIDEMEX.MC.Commons.Pooling;
using Selnevel.BRIDEMEX.MC.MCAgent.Poster.DbModel;
using NLog;
using Stopwatch = System.Diagnostics.Stopwatch;

namespace Selnevel.BRIDEMEX.MC.MCAgent.Poster
{
    internal class QueueController : IDisposable
    {
        #region data members

        /// <summary>
        /// Thread budget scaled by MaxThreads: m_numberOfThreads is recomputed as m_x10 /
        /// MaxThreads, so 70 means 7 threads, and steps smaller than 10 accumulate before the count
        /// changes.
        /// </summary>
        private int m_x10 = 70;
        private int m_numberOfThreads = 7;
        /// <summary>
        /// Clients are created by the factory and sized by MaxThreads; each worker acquires one for
        /// its whole run and returns it in Go's finally block.
        /// </summary>
        private readonly Pool<MaHttpClient> s_clientPool = new Pool<MaHttpClient>(MaxThreads, () => new MaHttpClient());
        private readonly object m_qLocker = new object();
        private readonly ICollection<Thread> m_threads = new List<Thread>();
        private readonly object m_threadsLocker = new object();
        private readonly object m_noResponseLocker = new object();
        /// <summary>
        /// Time of the last purge; Purge does nothing until Interval (one hour) has passed since
        /// this value.
        /// </summary>
        private DateTime m_purged = DateTime.UtcNow;

        #endregion

        #region attributes

        private static Logger s_logger = LogManager.GetCurrentClassLogger();
        /// <summary>
        /// Read once when the type is initialized, so a config change takes effect only after a
        /// restart.
        /// </summary>
        private static readonly int s_hoursToPurge = GetHoursToPurge();
        private static TimeSpan Interval = new TimeSpan(1, 0, 0);
        private const int MaxThreads = 10;
        private const int MinThreads = 0x4;
        private DigestQueue m_queue;
        private bool m_stopped;
        private bool disposed;
        private const int DefaultHoursToPurge = 168;
        private bool m_notRespond;
        /// <summary>
        /// Only file postings smaller than this many bytes are timed for PaceMaker statistics.
        /// </summary>
        private const long StatisticsThreshold = 0x2800; // (10240L);

        /// <summary>
        /// Falls back to DefaultHoursToPurge (168 hours) when the config value is missing or not an
        /// integer; any integer that parses is used as-is.
        /// </summary>
        private static int GetHoursToPurge()
        {
            
            int retVal;
            if (Int32.TryParse(Program.ConfigProvider.GetConfig("HoursToPurgePost"), out retVal))
            {
                return retVal;
            }
            return DefaultHoursToPurge;
        }

        #endregion

        #region Dispose

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Disposes only the client pool, and only on the first call; worker threads are left to
        /// Stop.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposed)
            {
                if (s_clientPool != null)
                {
                    s_clientPool.Dispose();
                }

                disposed = true;
            }
        }

        #endregion

        /// <summary>
        /// Must run before Enqueue or GetWaitCount, since m_queue is created here. The log shows
        /// the stored count beside the queue count, because the queue may hold a different number.
        /// </summary>
        public void Start()
        {
            s_logger.Info("started.");

            m_stopped = false;

            IEnumerable<PostingDigest> postings;
            using (var accessor = new DbAccessor())
            {
                postings = accessor.GetPostings();
            }
            m_queue = new DigestQueue(postings);
            s_logger.Debug("stored postings: {0}/{1}", postings.Count(), m_queue.Count);

            StartPosts();
        }

        /// <summary>
        /// m_stopped is set before aborting so Dequeue, StartPosts and Enqueue refuse new work.
        /// Exceptions from Abort, including platforms that don't support it, are swallowed. The
        /// Where filter is evaluated lazily inside the lock.
        /// </summary>
        public void Stop()
        {
            m_stopped = true;

            lock (m_threadsLocker)
            {
                var threads = m_threads.Where(t => t.ThreadState != ThreadState.Aborted);

                foreach (var thread in threads)
                {
                    s_logger.Debug("call abort to thread: {0}", thread.ManagedThreadId);
                    try
                    {
                        thread.Abort();
                    }
                    catch
                    {
                        // ignored
                    }
                }
            }
        }

        //
        // enqueue the post.
        //
        internal void Enqueue(PostingEntity post)
        {
            // The posting is written to the database before it enters the in-memory queue, so a
            // dequeued digest normally has a row that GetPosting can load.
            if (m_stopped)
            {
                s_logger.Warn("Can not enqueue because controller has been stopped: {0}", post.Url);
                return;
            }
            s_logger.Debug("enqueues {0}, posts in queue: {1}, number of thread: {2}", post.Category, m_queue.Count, m_threads.Count);
         
            //keep data persistent
            using (var accessor = new DbAccessor())
            {
                accessor.AddPosting(post);
            }
      
            //add the post to the queue in memory
            AddOrReplacePosting(post);

            StartPosts();
        }

        /// <summary>
        /// Estimates postings no worker is handling, clamped at zero: 3 queued with 5 threads
        /// running gives 0, not -2.
        /// </summary>
        internal int GetWaitCount()
        {
            return Math.Max(m_queue.Count - m_threads.Count, 0);
        }

        /// <summary>
        /// Example: m_x10 70 (7 threads), increment with inc 15 gives 85, startpost = 8 - 7 = 1 and
        /// 8 threads, so StartPosts runs once. Decrementing by 5 from 70 gives 65 and 6 threads;
        /// surplus workers leave after their current post in PostPostsInQueue.
        /// </summary>
        internal void AdjustNumberOfThreads(bool increment, int inc, int dec)
        {
            int startpost = 0;
            lock (m_threadsLocker)
            {
                if (increment && m_numberOfThreads < MaxThreads)
                {
                    m_x10 += inc;
                    startpost = (m_x10 / MaxThreads) - m_numberOfThreads;
                }
                if (!increment && m_numberOfThreads > MinThreads)
                {
                    m_x10 -= dec;
                }

                m_numberOfThreads = m_x10 / MaxThreads;
            }

            // Each StartPosts call may start several threads, bounded by queue size and free
            // slots; the later calls return early once the budget is filled.
            while (0 < startpost--)
            {
                StartPosts();
            }
            s_logger.Info("number of posting threads = {0}({1})", m_numberOfThreads, m_x10);
        }

        internal int GetNumberOfPostingThreads()
        {
            return m_numberOfThreads;
        }

        /// <summary>
        /// The digest carries only identifying fields; the body and URL are reloaded from the
        /// database when posted. Outdated digests returned by the queue are deleted from the
        /// database outside the queue lock.
        /// </summary>
        private void AddOrReplacePosting(PostingEntity post)
        {
            ICollection<PostingDigest> outdated;
            var digest = new PostingDigest
            {
                Id = post.Id,
                PostingId = post.PostingId,
                SeqNo = post.SeqNo,
                PostedAt = post.PostedAt,
                Category = post.Category,
                Node = post.Node
            };

            lock (m_qLocker)
            {
                outdated = m_queue.EnqueueOrReplaceVerboseDigests(digest);
            }

            if (outdated.Any())
            {
                using (var accessor = new DbAccessor())
                {
                    accessor.DeletePostings(outdated.Select(p => p.Id).ToList());
                }
                s_logger.Info("Old {0} data for {1} already exist, remove old data", post.Category, post.Node);
            }
        }

        /// <summary>
        /// A purge check runs on every dequeue attempt but does real work at most hourly. A null
        /// return, on pause or stop, ends the calling worker's loop.
        /// </summary>
        private PostingDigest Dequeue()
        {
            s_logger.Debug("enter.");
            Purge(s_hoursToPurge);

            PostingDigest digest = null;

            lock (m_qLocker)
            {
                if (m_notRespond || m_stopped)
                {
                    return null;
                }
                digest = m_queue.Dequeue();
            }
            s_logger.Debug("dequeued {0}, posts in queue: {1}, number of thread: {2}/{3}", digest?.Category ?? "[null]", m_queue.Count, m_threads.Count, m_numberOfThreads);
            return digest;
        }

        /// <summary>
        /// The database row is kept; the queue is asked to requeue by category and node so the
        /// posting is tried again later.
        /// </summary>
        private void RetryPost(PostingDigest post)
        {
            lock (m_qLocker)
            {
                m_queue.ReQueue(post.Category, post.Node);
            }
        }

        /// <summary>
        /// Removes the digest from memory first, then its database row, after a success or an
        /// ignored post.
        /// </summary>
        private void DeletePost(PostingDigest post)
        {
            lock (m_qLocker)
            {
                m_queue.Remove(post);
            }

            using (var accessor = new DbAccessor())
            {
                accessor.DeletePosting(post.Id);
            }
        }

        /// <summary>
        /// Postings older than now minus hours are dropped. The interval check and m_purged update
        /// share the lock with the purge, so concurrent workers cannot both purge; the database
        /// delete runs after the lock is released.
        /// </summary>
        private void Purge(int hours)
        {
            var purgeTs = DateTime.UtcNow.AddHours(-hours);

            IEnumerable<PostingDigest> purged;
            lock (m_qLocker)
            {
                if (DateTime.UtcNow - m_purged < Interval)
                {//exit for protecting m_queue from overload
                    return;
                }
                purged = m_queue.Purge(purgeTs);
                m_purged = DateTime.UtcNow;
            }
            using (var accessor = new DbAccessor())
            {
                accessor.DeletePostings(purged.Select(d => d.Id).ToList());
            }
        }

        /// <summary>
        /// Threads to start = min(queued, budget - running): e.g. 3 queued, budget 7, 5 running
        /// gives 2. These counts are read without the lock, hence the re-check inside it. Each
        /// thread gets itself as its argument so Go can remove it from m_threads.
        /// </summary>
        private void StartPosts()
        {
            int numberOfPosts = Math.Min(m_queue.Count, m_numberOfThreads - m_threads.Count);
            while (!m_notRespond && !m_stopped && 0 <= --numberOfPosts)
            {
                Thread thread;
                lock (m_threadsLocker)
                {
                    //double check for too many posters
                    if (m_numberOfThreads <= m_threads.Count)
                    {
                        return;
                    }

                    thread = new Thread(Go);
                    m_threads.Add(thread);
                }

                thread.Start(thread);
            }
        }

        /// <summary>
        /// Called from the ping timer after m_notRespond is cleared; unlike StartPosts it neither
        /// checks that flag nor re-checks the budget inside the lock.
        /// </summary>
        private void ResumePost()
        {
            int numberOfPosts = Math.Min(m_queue.Count, m_numberOfThreads - m_threads.Count);
            while (!m_stopped && 0 <= --numberOfPosts)
            {
                Thread thread;
                lock (m_threadsLocker)
                {
                    thread = new Thread(Go);
                    m_threads.Add(thread);
                }
                thread.Start(thread);
            }
        }

        /// <summary>
        /// Wait() keeps this dedicated thread busy until the worker loop ends; a failure surfaces
        /// as an exception that is logged by stack trace. The finally block always frees the
        /// thread's slot, so later StartPosts calls see the right count.
        /// </summary>
        private void Go(object thread)
        {
            Thread threadInstance = thread as Thread;
            MaHttpClient client = null;
            try
            {
                client = s_clientPool.Acquire();
                PostPostsInQueue(client).Wait();
            }
            catch (Exception ex)
            {
                s_logger.Warn("exception in PostPostsInQueue(): {0}", ex.StackTrace);
            }
            finally
            {
                if (client != null)
                {
                    s_clientPool.Release(client);
                }
                lock (m_threadsLocker)
                {
                    m_threads.Remove(threadInstance);
                }
            }
        }

        /// <summary>
        /// Runs until Dequeue returns null. A digest whose database row is gone is dropped from
        /// memory only.
        /// </summary>
        private async Task<bool> PostPostsInQueue(MaHttpClient client)
        {
            s_logger.Debug("start poster thread");

            PostingDigest digest;
            while ((digest = Dequeue()) != null)
            {
                s_logger.Trace("dequeue digest {0} {1}, id={2}", digest.Category, digest.Node, digest.Id);

                PostingEntity post;
                using (var accessor = new DbAccessor())
                {
                    post = accessor.GetPosting(digest.Id);
                }
                if (post == null)
                {
                    //if post is posted (even if it is failed.)
                    lock (m_qLocker)
                    {
                        m_queue.Remove(digest);
                    }
                }
                else
                {
                    s_logger.Info("call post {0} {1}, url={2}, id={3}", post.Category, post.Node, post.Url, post.Id);

                    var result = await PostAsync(client, post);

                    switch (result)
                    {
                        case PostResult.Success:
                        case PostResult.Ignore:
                            s_logger.Debug("posted: {0} {1} with success or ignore", post.Category, post.Node);
                            DeletePost(digest);
                            break;

                        case PostResult.Error:
                            s_logger.Debug("error on post: {0} {1}", post.Category, post.Node);
                            RetryPost(digest);  //kee on going.
                            break;

                        // Only the first worker to see no response sets the flag and starts the
                        // ping timer; every worker still requeues its digest, and Dequeue then
                        // returns null to all of them, so the workers drain out.
                        case PostResult.NoResponce:
                            s_logger.Warn("no response from the manager.");
                            lock (m_noResponseLocker)
                            {
                                if (!m_notRespond)
                                {//only once per 'not responding' period set the flag
                                    m_notRespond = true;
                                    WaitForManagerActive();
                                }
                            }
                            RetryPost(digest);
                            break;
                    }
                    s_logger.Trace("end post {0} {1}", post.Category, post.Node);
                    // A worker exits after its current post when running threads exceed the
                    // budget, which is how a decrement in AdjustNumberOfThreads shrinks the pool.
                    lock (m_threadsLocker)
                    {
                        if (m_numberOfThreads < m_threads.Count)
                        {
                            break;
                        }
                    }
                }//if there are posts then while() loops.
            }//while (post != null)

            s_logger.Debug("end poster thread");
            return true;
        }

        /// <summary>
        /// One-shot 37-second timer; PingToManager runs on a timer callback thread, not a worker.
        /// </summary>
        private void WaitForManagerActive()
        {
            s_logger.Debug("ping to manager after 37 sec. later.");
            var timer = new System.Timers.Timer(37000) { AutoReset = false };
            timer.Elapsed += (sender, e) => PingToManager();
            timer.Start();
        }

        //
        // check that the manager responds, then resume posting
        //
        private void PingToManager()
        {
            // Any non-null agent info counts as alive. A null result or any exception falls
            // through and re-arms the timer, so pings repeat every 37 seconds until the manager
            // answers.
            try
            {
                s_logger.Debug("send getAgentInfo to check manager alive.");

                var client = new AgentAPIController();
                var info = client.GetAgentInformation();

                if (info != null)
                {
                    lock (m_noResponseLocker)
                    {
                        m_notRespond = false;
                    }

                    s_logger.Info("manager responding, notify start posting.");

                    ResumePost();

                    return;
                  
                }
            }
            catch
            {
                // ignored
            }

            //
            // manager doesnt respond. try again
            //
            WaitForManagerActive();
        }

        /// <summary>
        /// NoResponce is returned when sending throws, and it pauses all posting until the manager
        /// answers a ping.
        /// </summary>
        private enum PostResult
        {
            Success,
            Error,
            Ignore,
            NoResponce
        }

        /// <summary>
        /// Streams from the file when Body is null and Path is set. If that file is missing and
        /// Body is also null, the result is Ignore and the posting gets deleted. Any response other
        /// than 500 counts as Success, including 4xx; any exception counts as NoResponce.
        /// </summary>
        private static async Task<PostResult> PostAsync(MaHttpClient client, PostingEntity post)
        {
            Stopwatch sw;
            if (post.Body == null && post.Path != null)
            {//large data are streamed and saved as a file.
                var file = new FileInfo(post.Path);
                if (file.Exists)
                {
                    sw = null;
                    // Example: an 8000-byte file is timed and a 20000-byte file is not, so only
                    // short transfers feed PaceMaker.
                    if (file.Length < StatisticsThreshold)
                    {
                        sw = new Stopwatch();
                        sw.Start();
                    }

                    try
                    {
                        using (var fstream = file.Open(FileMode.Open, FileAccess.Read))
                        {
                            using (var response = await client.PostStreamAsync(post.Url, null, fstream, post.MediaType))
                            {
                                sw?.Stop();
                                if (sw != null && response.StatusCode == HttpStatusCode.OK)
                                {
                                    // Stopwatch ticks are pushed, and only for 200 OK responses.
                                    Program.PaceMaker.Push(sw.ElapsedTicks);
                                }
                                s_logger.Debug("status code = {0}", response.StatusCode);
                                return response.StatusCode != HttpStatusCode.InternalServerError ? PostResult.Success : PostResult.Error;
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        sw?.Stop();
                        s_logger.Warn(ex, "exception while send to url={0}(id={1}),file={2}", post.Url, post.PostingId, post.Path);
                        return PostResult.NoResponce;
                    }
                }

                //else, file doesnt exists. post as a string 
            }
            // Reached when Body was set from the start, or when Body is null and the file path
            // didn't exist, in which case this block is skipped.
            if (post.Body != null)
            {//data is small, save it as a string in the post
                sw = new Stopwatch();
                sw.Start();

                try
                {
                    using (var response = await client.PostStringAsync(post.Url, (IDictionary<string, string>)null, post.Body, post.MediaType))
                    {
                        sw.Stop();
                        if (response.StatusCode == HttpStatusCode.OK)
                        {
                            Program.PaceMaker.Push(sw.ElapsedTicks);
                        }
                        s_logger.Debug("status code = {0}", response.StatusCode);
                        return response.StatusCode != HttpStatusCode.InternalServerError ? PostResult.Success : PostResult.Error;
                    }
                }
                catch (Exception ex)
                {
                    sw.Stop();
                    s_logger.Warn(ex, "exception while send to url={0}(id={1}),length={2}", post.Url, post.PostingId, post.Body.Length);
                    return PostResult.NoResponce;
                }
            }
            s_logger.Debug("Ignore post id={0}", post.PostingId);
            return PostResult.Ignore;
        }
    }
}
