using System;
using System.Collections.Generic;
using System.Threading;

namespace Selnevel.BRIDEMEX.MC.Commons.Pooling
{
	/// <summary>
	/// A fixed number of items shared by threads: Acquire waits until an item is free, Release
	/// gives it back. Items are made by the factory, all at once (Eager) or when first needed
	/// (Lazy), and handed out in the access order.
	/// </summary>
	public class Pool<T> : IDisposable
	{
		private readonly Func<T> m_factory;
		private readonly IItemStore<T> m_items;
		private readonly Semaphore m_sync;
		private readonly int m_size;
		private int m_count;
		private bool m_isDisposed;

		public Pool(int i_size, Func<T> i_factory, LoadingMode i_loadingMode = LoadingMode.Lazy, AccessMode i_accessMode = AccessMode.FIFO)
		{
			if (i_size <= 0)
				throw new ArgumentOutOfRangeException(nameof(i_size), i_size, "pool size must be positive.");
			m_size = i_size;
			m_factory = i_factory ?? throw new ArgumentNullException(nameof(i_factory));
			m_sync = new Semaphore(i_size, i_size);
			m_items = i_accessMode == AccessMode.FIFO ? (IItemStore<T>)new QueueStore() : new StackStore();
			if (i_loadingMode == LoadingMode.Eager)
				for (m_count = 0; m_count < i_size; m_count++)
					m_items.Store(m_factory());
		}

		public T Acquire()
		{
			m_sync.WaitOne();
			lock (m_items)
			{
				if (m_items.Count > 0)
					return m_items.Fetch();
				m_count++;
			}
			return m_factory();
		}

		public void Release(T i_item)
		{
			lock (m_items)
				m_items.Store(i_item);
			m_sync.Release();
		}

		public void Dispose()
		{
			if (m_isDisposed)
				return;
			m_isDisposed = true;
			lock (m_items)
				while (m_items.Count > 0)
					(m_items.Fetch() as IDisposable)?.Dispose();
			m_sync.Close();
		}

		private class QueueStore : Queue<T>, IItemStore<T>
		{
			public T Fetch() => Dequeue();

			public void Store(T item) => Enqueue(item);
		}

		private class StackStore : Stack<T>, IItemStore<T>
		{
			public T Fetch() => Pop();

			public void Store(T item) => Push(item);
		}
	}
}
