/*
 * Caps the resource points that subtask instances hold at once in the process. It keeps a static
 * table of points and last-update times per instance, guarded by one static Mutex. Fetch grants
 * points only if the total leaves room under the cap; Release subtracts them; Clear and ClearAll
 * drop entries. Fetch and Release first remove other entries not updated for over 60 minutes, so a
 * holder that never releases stops counting after that.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Selnevel.BRIDEMEX.MC.TaskControl;

namespace Selnevel.BRIDEMEX.MC.TaskControl
{
	/// <summary>
	/// サブタスクレベルの多重度を制御するクラス
	/// </summary>
	public class SubtaskUpperLimit
	{
		/// <summary>
		/// Key: instance ID. Value: points held, and the UTC time of the last update.
		/// </summary>
		private static readonly Dictionary<Guid, Tuple<int, DateTime>> countPerInst = new Dictionary<Guid, Tuple<int, DateTime>>();
		private static Mutex mutex = new Mutex();
		/// <summary>
		/// For example, 8 processors give a cap of 160 points.
		/// </summary>
		private static readonly int MaxNumOfConcurrences = Environment.ProcessorCount * 20;
		private static TimeSpan TimeOut = TimeSpan.FromMinutes(60);
		
		private int NumOfConcurrences()
		{
			// 呼出し元がLockをかけることを想定しているので、Lockの制御は行っていない。
			int count = 0;
			foreach (Guid guid in countPerInst.Keys)
			{
				count += countPerInst[guid].Item1;
			}
			return count;
		}

		/// <summary>
		/// クリティカルセクションのようなものを提供
		/// 具体的にはMutexを利用します。
		/// </summary>
		/// <param name="action">アトミックに実行したい処理</param>
		/// <param name="timeout">これはMutexのWaitOneメソッドの第1引数であることに
		/// 注意してください</param>
		/// <returns>実行した処理戻り値</returns>
		public static T Atomically<T>(Func<T> action, int timeout = -1)
		{
			T actionReturn;
			// The timeout is in milliseconds, and -1 waits forever. On timeout, default(T) is
			// returned, which is false for bool, so Fetch reports failure if the lock is not
			// obtained within 1000 ms.
			if (mutex.WaitOne(timeout))
			{
				try
				{
					actionReturn = action.Invoke();
				}
				finally
				{
					mutex.ReleaseMutex();
				}
			}
			else
			{
				return default(T);
			}
			
			return actionReturn;
		}

		/// <summary>
		/// 古いEntryをクリアする。
		/// </summary>
		/// <param name="instanceId">引数のインスタンスIDは特別なので削除されない</param>
		private void ClearOldEntry(Guid instanceId)
		{
			DateTime now = DateTime.UtcNow;
			// ToList takes a snapshot, since the dictionary cannot change while its Keys are
			// enumerated.
			var old = countPerInst.Keys.Where(i => i != instanceId && now - countPerInst[i].Item2 > TimeOut).ToList();
			foreach (var v in old)
			{
				countPerInst?.Remove(v);
			}
		}

		/// <summary>
		/// サブタスクの共有リソースへの取得制御
		/// </summary>
		/// <param name="instanceId">サブタスクインスタンスを一意に識別する</param>
		/// <param name="coefficient">取得する要求数(リソースを1獲得するのにかかるポイント) / ThreadOriginWorkerのBaseThreadPoolCountによりコスト掛け算</param>
		/// <returns>取得できた場合 true</returns>
		public bool Fetch(Guid instanceId, int coefficient)
		{
			return Atomically<bool>(
				()=>
				{
					this.ClearOldEntry(instanceId);
					// With a cap of 160 and 150 points held, a coefficient of 20 fails and 10
					// succeeds, bringing the total to 160.
					if (MaxNumOfConcurrences - this.NumOfConcurrences() >= coefficient)
					{
						if (countPerInst.ContainsKey(instanceId))
						{
							// Each grant also refreshes the timestamp, which keeps the entry from
							// being cleared as old.
							countPerInst[instanceId] = Tuple.Create(countPerInst[instanceId].Item1 + coefficient, DateTime.UtcNow);
						}
						else
						{
							countPerInst[instanceId] = Tuple.Create(coefficient, DateTime.UtcNow);
						}
						return true;
					}
					return false;
				}
			,1000);
		}

		/// <summary>
		/// サブタスクの共有リソースへの返却.
		/// </summary>
		/// <param name="instanceId">サブタスクインスタンスを一意に識別する</param>
		/// <param name="coefficient">同じものを入れる必要がある(リソースを1獲得するのにかかるポイント) / ThreadOriginWorkerのBaseThreadPoolCountによりコスト掛け算</param>
		public void Release(Guid instanceId, int coefficient)
		{
			// Uses the default timeout, so Release waits for the lock indefinitely.
			Atomically<bool>(
				() =>
					{
						ClearOldEntry(instanceId);
						if (countPerInst != null && countPerInst.ContainsKey(instanceId) && countPerInst[instanceId].Item1 > 0)
						{
							// The count is clamped at zero, so releasing more than is held leaves
							// 0.
							if (countPerInst[instanceId].Item1 - coefficient < 0)
							{
								countPerInst[instanceId] = Tuple.Create(0, DateTime.UtcNow);
							}
							else
							{
								countPerInst[instanceId] = Tuple.Create(countPerInst[instanceId].Item1 - coefficient, DateTime.UtcNow);
							}
						}
						return true;
					}
				);
		}

		/// <summary>
		/// 引数のinstanceIdをキーとした返却
		/// </summary>
		/// <param name="instanceId">サブタスクインスタンスを一意に識別する</param>
		public void Clear(Guid instanceId)
		{
			Atomically<bool>(
			() =>
			{
				countPerInst?.Remove(instanceId);
				return true;
			}
			);
		}

		/// <summary>
		/// Clears all entries while holding the mutex.
		/// </summary>
		public void ClearAll()
		{
			Atomically<bool>(
			() =>
			{
				countPerInst.Clear();
				return true;
			}
			);
		}
	}
}
