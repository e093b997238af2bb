/*
 * Sends mails in the background from a queue that MailNotificationProvider persists, and callers
 * reach it through the singleton Instance. Enqueue stores a mail and starts a worker thread if
 * there are fewer workers than processors. Each worker takes one pooled MailSender, dequeues and
 * sends mails until the queue is empty or the service stops, and deletes each mail's attachment
 * folders. When it leaves, it starts a new worker if mails remain. One lock serializes queue
 * access and another guards the thread list. Start launches workers for mails already stored, Stop
 * aborts running threads, and Restart does both with a fresh pool and thread list.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Selnevel.BRIDEMEX.MC.Commons.Pooling;
using Selnevel.BRIDEMEX.MC.Manager.Mail;
using Selnevel.BRIDEMEX.MC.Manager.Mail.Model;
using NLog;

namespace Selnevel.BRIDEMEX.MC.TaskControl.SendMailService
{
    public class SendEmailService
    {
        private static readonly ILogger s_logger = LogManager.GetCurrentClassLogger();
        /// <summary>
        /// Caps both the number of worker threads and the number of pooled clients; on an
        /// eight-core machine that is 8.
        /// </summary>
        private static readonly int MaxThreads = Environment.ProcessorCount;

        public static SendEmailService Instance { get; } = new SendEmailService();

        private Pool<MailSender> m_clientPool = new Pool<MailSender>(MaxThreads, () => new MailSender()); 
        private ICollection<Thread> m_threads = new List<Thread>(); 

        /// <summary>
        /// Stop sets this flag and Start clears it. Workers check it before each dequeue, so a stop
        /// also ends a worker's loop between two mails.
        /// </summary>
        private bool m_stopped;

        private readonly object m_threadsLocker = new object();

        /// <summary>
        /// Every dequeue runs under this lock, so dequeues from different workers never overlap.
        /// </summary>
        private readonly object m_queryLocker = new object();

        public void Start()
        {
            s_logger.Info("Mail service start");
            m_stopped = false;

            int count;
            using (MailNotificationProvider provider = new MailNotificationProvider())
            {
                // Starts only as many workers as there are stored mails, up to MaxThreads: with 3
                // stored mails and 8 processors, 3 threads begin.
                count = provider.GetMailNotifications().Count();
            }

            for (int i = 0; i < Math.Min(MaxThreads, count); i++)
            {
                StartSend();
            }
        }

        public void Stop()
        {
            m_stopped = true;

            lock (m_threadsLocker)
            {
                // Skips threads that are already aborted. An exception from Abort is swallowed so
                // the remaining threads still get aborted.
                foreach (Thread thread in m_threads.Where(t => t.ThreadState != ThreadState.Aborted))
                {
                    s_logger.Debug("call abort to thread: {0}", thread.ManagedThreadId);
                    try
                    {
                        thread.Abort();
                    }
#pragma warning disable
                    catch { }
#pragma warning restore
                }
            }
        }

        public void Restart()
        {
            // Stop runs first so the old workers are aborted before the pool and list are
            // replaced. Start then clears the stopped flag and recounts the queue.
            Stop();
            m_clientPool = new Pool<MailSender>(MaxThreads, () => new MailSender());
            m_threads = new List<Thread>();
            Start();
        }

        public void Enqueue(MailNotification mail)
        {
            lock (m_queryLocker)
            {
                using (MailNotificationProvider provider = new MailNotificationProvider())
                {
                    provider.AddMailNotification(mail);
                }
            }

            // Starts a worker only if the service is running and below MaxThreads; otherwise a
            // worker that is still looping picks this mail up.
            StartSend();
        }

        private MailNotification Dequeue()
        {
            MailNotification mail = null;
            // When the service is stopped, this returns null without touching the queue, which
            // ends the worker's loop.
            if (!m_stopped)
            {
                lock (m_queryLocker)
                {
                    using (MailNotificationProvider provider = new MailNotificationProvider())
                    {
                        mail = provider.DeQueue();
                    }
                }
            }
            return mail;
        }

        private void StartSend()
        {
            if (m_stopped || m_threads.Count >= MaxThreads) return;

            Thread thread = new Thread(Go);

            lock (m_threadsLocker)
            {
                m_threads.Add(thread);
            }

            // The thread is passed to itself as the argument so that Go can remove it from the
            // list when it finishes.
            thread.Start(thread);
        }

        private void Go(object thread)
        {
            Thread _thread = thread as Thread;

            try
            {
                // Wait blocks this dedicated thread until the async loop ends. Faults arrive
                // wrapped in an AggregateException and are dropped here.
                SendMailsInQueue().Wait();
            }
            catch (AggregateException)
            {
            }
            // Removing this thread before the recount frees its slot, so the StartSend below is
            // not blocked by this thread's own entry.
            lock (m_threadsLocker)
            {
                m_threads.Remove(_thread);
            }
            // A mail enqueued while this worker was exiting found no free slot, so it is picked
            // up here. This runs outside the try above, so a failing query must not end the
            // process.
            int remaining = 0;
            if (!m_stopped)
            {
                try
                {
                    lock (m_queryLocker)
                    {
                        using (MailNotificationProvider provider = new MailNotificationProvider())
                        {
                            remaining = provider.GetMailNotifications().Count();
                        }
                    }
                }
                catch (Exception e)
                {
                    s_logger.Warn(e, "failed to count queued mails");
                }
            }
            if (remaining > 0) StartSend();
        }

        private async Task<bool> SendMailsInQueue()
        {
            bool isSucceed = false;
            // One client is held for the whole loop and released at the end, also when an
            // exception is thrown.
            MailSender sender = m_clientPool.Acquire();
            try
            {
                MailNotification mail;
                while ((mail = Dequeue()) != null)
                {
                    // isSucceed keeps only the result of the last mail sent; earlier results are
                    // overwritten.
                    isSucceed = await SendAsync(sender, mail);

                    // The attachment folders are deleted whether or not the send succeeded.
                    try
                    {
                        foreach (string folder in mail.AttachmentFolders)
                        {
                            if (Directory.Exists(folder))
                            {
                                Directory.Delete(folder, true);
                            }
                        }
                    }
                    catch (Exception)
                    {
                        s_logger.Warn("failed to delete temporary folder for mail attachment");
                    }
                }
            }
            finally
            {
                m_clientPool.Release(sender);
            }

            return isSucceed;
        }

        private async Task<bool> SendAsync(MailSender sender, MailNotification mail)
        {
            // Collects only the files directly inside each attachment folder that exists.
            // Subfolders are not searched, and missing folders are skipped.
            var attachments = new List<string>();
            try
            {
                foreach (string folder in mail.AttachmentFolders)
                {
                    if (Directory.Exists(folder))
                    {
                        foreach (string file in Directory.GetFiles(folder))
                        {
                            attachments.Add(file);
                        }
                    }
                }
            }
            catch (Exception)
            {
                s_logger.Error("error occur when search files in temporary folder");
                // A failed folder scan returns false without sending the mail, and the caller
                // still deletes the folders afterwards.
                return false;
            }

            return
                await
                    sender.SendAsync(mail.To, mail.Cc, mail.Subject, mail.Body, attachments, mail.Priority);
        }
    }
}
