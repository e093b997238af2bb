/*
 * Process-wide webhook dispatcher reached through Instance. Start must run first, because it
 * creates all the shared maps, the sender pool and the work queue. Enqueue stores one message
 * body, looks up the target URLs for its event (cached per event), and queues one item per URL. It
 * then starts a worker thread, capped at ten. Each worker takes a pooled sender and drains the
 * queue, looking up the secret token for each URL (cached per URL) before posting.
 * WebhookDataRefresh empties both caches after a configuration change, and Stop makes workers exit
 * and keeps new ones from starting.
 */
using NLog;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Selnevel.BRIDEMEX.MC.Commons.Pooling;
using Selnevel.BRIDEMEX.MC.Manager.WebHook.Model;

namespace Selnevel.BRIDEMEX.MC.Manager.WebHook
{
	public class SendWebhookService : IDisposable
	{
		/// <summary>
		/// Guards additions to and removals from m_threads, which happen on the caller's thread and
		/// on worker threads.
		/// </summary>
		private readonly object m_threadsLocker = new object();

		private static Logger s_logger = LogManager.GetCurrentClassLogger();

		public static SendWebhookService Instance { get; } = new SendWebhookService();

		/// <summary>
		/// Caps both the number of worker threads and the size of the sender pool.
		/// </summary>
		private const Int32 MaxThreads = 10;

		/// <summary>
		/// Message bodies are keyed by a fresh id per Enqueue. The last queue item handled for a
		/// message removes its body.
		/// </summary>
		private ConcurrentDictionary<Guid, WebHookMessage> m_messages;
		/// <summary>
		/// Per message id, counts the queue items not yet handled. With three URLs it starts at 3,
		/// and each SendAsync lowers it. When it reaches 0, both this entry and the body are
		/// removed.
		/// </summary>
		private ConcurrentDictionary<Guid, int> m_remaining;

		/// <summary>
		/// Event name to target URLs, filled from the database on first use and emptied by
		/// WebhookDataRefresh.
		/// </summary>
		private ConcurrentDictionary<string, ICollection<string>> targets;
		/// <summary>
		/// URL to secret token, filled lazily and emptied by WebhookDataRefresh.
		/// </summary>
		private ConcurrentDictionary<string, string> urlTokens;
		private Pool<WebhookHttpSender> s_clientPool;

		private ConcurrentQueue<SenderMessageInfo> m_sendermessages;

		private ICollection<Thread> m_threads;

		bool m_isStopped;

		bool m_disposed;

		/// <summary>
		/// Calling Start again replaces every structure, so items that are still queued are
		/// dropped. It also clears the stopped flag.
		/// </summary>
		public void Start()
		{
			s_logger.Info("Event sender service start");
			m_messages = new ConcurrentDictionary<Guid, WebHookMessage>();
			m_remaining = new ConcurrentDictionary<Guid, int>();
			targets = new ConcurrentDictionary<string, ICollection<string>>();
			urlTokens = new ConcurrentDictionary<string, string>();

			s_clientPool = new Pool<WebhookHttpSender>(MaxThreads, () => new WebhookHttpSender());
			m_sendermessages = new ConcurrentQueue<SenderMessageInfo>();
			m_threads = new List<Thread>();

			m_isStopped = false;
		}

		public void Stop()
		{
			// Only sets the flag: running workers finish their current send, queued items stay,
			// and StartSend starts no new threads.
			m_isStopped = true;
		}

		public void Enqueue(WebHookMessage message)
		{
			Guid id = Guid.NewGuid();

			// Before Start has run, messages are discarded.
			if(m_messages == null)
			{
				return;
			}

			if (!m_messages.TryAdd(id, message))
			{
				s_logger.Info("Add Event sender failed");
			}

			// The database is queried only on the first message for an event after a refresh.
			// ToList copies the URLs so the loop works on a fixed list.
			var list = targets.GetOrAdd(message.Event, GetTargets).ToList();

			if (list.Count == 0)
			{
				// With no targets the body is dropped at once and nothing is queued.
				m_messages.TryRemove(id, out _);
			}
			else
			{
				// The count is set before any item is queued. If a worker found no count,
				// AddOrUpdate would insert 0, and the body would be removed after the first send.
				m_remaining[id] = list.Count;
			}

			for (int i = 0; i < list.Count; i++)
			{
				string url = list.ElementAt(i);
				// One item per target URL. A per-message count keeps the body until every send
				// has taken it.
				m_sendermessages.Enqueue(new SenderMessageInfo()
				{
					Id = id,
					Url = url,
					IsLast = i == list.Count - 1
				});
			}

			StartSend();
		}

		private Func<string, List<string>> GetTargets
		{
			get
			{
				return GetTargetByEvent;
			}
		}

		/// <summary>
		/// Opens its own provider, and with it its own database context, for each uncached lookup.
		/// </summary>
		private static List<string> GetTargetByEvent(string mcevent)
		{
			using (WebHookProvider provider = new WebHookProvider())
			{
				return provider.GetHookTargetsByEvent(mcevent).ToList();
			}
		}

		private Func<string, string> GetTokens
		{
			get
			{
				return GetTokensByUrl;
			}
		}

		/// <summary>
		/// When several configs share a URL, the first one's token is used. With no match the
		/// result is null, and the sender then adds no token header.
		/// </summary>
		private static string GetTokensByUrl(string url)
		{
			using (WebHookProvider provider = new WebHookProvider())
			{
				return (from config in provider.GetWebHookConfigs()
						where config.Url == url
						select config.SecretToken).FirstOrDefault();
			}
		}

		private bool Dequeue(out SenderMessageInfo info)
		{
			return m_sendermessages.TryDequeue(out info);
		}

		private void StartSend()
		{
			// At most one thread is added per call. Once ten are running, new items wait for the
			// existing workers to reach them.
			if (!m_isStopped && m_threads.Count < MaxThreads)
			{
				Thread thread = new Thread(Go);

				lock (m_threadsLocker)
				{
					m_threads.Add(thread);
				}

				thread.Start(thread);
			}
		}

		private void Go(object thread)
		{
			Thread thd = thread as Thread;

			try
			{
				// Blocks this dedicated thread on the async loop. A failed send surfaces as
				// AggregateException and is swallowed, so the thread still removes itself below.
				SendEventsInQueue().Wait();
			}
			catch(AggregateException)
			{
			}

			lock (m_threadsLocker)
			{
				m_threads.Remove(thd);
			}
		}

		private async Task<bool> SendEventsInQueue()
		{
			// Each worker holds one pooled sender for its whole run and returns it in the finally
			// block, even when a send throws.
			WebhookHttpSender sender = s_clientPool.Acquire();

			try
			{
				// The worker ends as soon as the queue is empty or the service is stopped. A later
				// Enqueue starts a fresh one.
				while (!m_isStopped && Dequeue(out var info))
				{
					await SendAsync(sender, info);
				}
			}
			finally
			{
				s_clientPool.Release(sender);
			}

			return true;
		}


		private async Task<bool> SendAsync(WebhookHttpSender sender, SenderMessageInfo info)
		{
			// An item whose body is already gone is skipped.
			if (m_messages.TryGetValue(info.Id, out WebHookMessage message))
			{
				// Trace for two URLs: the count goes from 2 to 1 on the first item, then to 0 on
				// the second, and only then are the body and the count removed. The body was read
				// beforehand, so the last send still has it.
				if (m_remaining.AddOrUpdate(info.Id, 0, (k, v) => v - 1) <= 0)
				{
					m_messages.TryRemove(info.Id, out _);
					m_remaining.TryRemove(info.Id, out _);
				}

				string token = urlTokens.GetOrAdd(info.Url, GetTokens);

				await sender.Send(info.Url, token, message.Event, message.Content);
			}

			return false;
		}

		public void WebhookDataRefresh()
		{
			// The null checks allow a refresh before Start. The next Enqueue and the next send
			// reread the database.
			targets?.Clear();
			urlTokens?.Clear();
		}

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		/// <summary>
		/// Disposes only the sender pool, which owns the HTTP clients.
		/// </summary>
		protected virtual void Dispose(bool disposing)
		{
			if (!m_disposed)
			{
				if (disposing)
				{
					if (null != s_clientPool)
					{
						s_clientPool.Dispose();
					}
				}

				m_disposed = true;
			}
		}
	}
}
