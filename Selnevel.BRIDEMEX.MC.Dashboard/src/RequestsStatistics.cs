/*
 * Counts incoming requests by caller type and responses by HTTP status code in one-minute samples,
 * keeping about the last 30 minutes. All state is static and shared by the whole process under one
 * lock. Start attaches the timer handler, and each tick makes a new current sample and queues it.
 * AddRequest and AddResponse increment counters in the current sample. GetSamples returns the
 * queue oldest first, with the sample still being filled last.
 */
namespace Selnevel.BRIDEMEX.MC.Dashboard
{
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Timers;

using Selnevel.BRIDEMEX.MC.Commons.DateTimeUtils;

using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

	/// <summary>
	/// 리퀘스트 통계
	/// </summary>
	public class RequestsStatistics
	{
		#region | Sample |

		/// <summary>
		/// 리퀘스트 샘플
		/// </summary>
		public class RequestsSample
		{
			[JsonProperty(PropertyName = "start"), JsonConverter(typeof(IsoDateTimeConverter))]
			public DateTime Start { get; set; } = DateTime.UtcNow.ClearMillisecond();

			[JsonProperty(PropertyName = "requests")]
			public SortedDictionary<RequestType, uint> Requests { get; set; } = new SortedDictionary<RequestType, uint>();

			[JsonProperty(PropertyName = "responses")]
			public SortedDictionary<int, uint> Responses { get; set; } = new SortedDictionary<int, uint>();
		}

		#endregion

		#region | Types |

		public enum RequestType { Agent, WebUI, Anonymous, BasicAuth, Unauthorized }

		#endregion

		#region | Private Fields |

		/// <summary>
		/// 60,000 ms makes one sample a minute, so 30 samples cover about half an hour.
		/// </summary>
		private const int SampleInterval = 1000 * 60; // перезапись по минутам
		private const int MaxSamples = 30; // хранить столько минут истории

		private static readonly Timer s_samplingTimer = new Timer(SampleInterval) { Enabled = false, AutoReset = true };
		private static object s_locker = new object();
		private static readonly Queue<RequestsSample> s_samples = new Queue<RequestsSample>();

		private static RequestsSample s_sample = new RequestsSample();

		#endregion

		#region | Public Methods |

		/// <summary>
		/// Запуск измерения
		/// </summary>
		public static void Start()
		{
			// Until the first tick, counts go to the initial sample, which is not in the queue and
			// so does not appear in GetSamples.
			s_samplingTimer.Elapsed += (sender, e) =>
			{
				Elapsed();
			};
			s_samplingTimer.Start();
		}

		/// <summary>
		/// Остановка измерения
		/// </summary>
		public static void Stop()
		{
			s_samplingTimer.Stop();
		}

		/// <summary>
		/// Доступ к статистике
		/// </summary>
		/// <returns> Поток значений </returns>
		public static IEnumerable<RequestsSample> GetSamples()
		{
			// ToArray gives the caller its own array to enumerate while ticks keep queuing, but
			// the sample objects inside are the live ones.
			lock (s_locker)
				return s_samples.ToArray();
		}

		/// <summary>
		/// Регистрация события запроса
		/// </summary>
		/// <param name="type"> Тип вызова </param>
		public static void AddRequest(RequestType type)
		{
			lock (s_locker)
			{
				uint count;
				if (s_sample.Requests.TryGetValue(type, out count))
					s_sample.Requests[type] = count + 1;
				else
					s_sample.Requests[type] = 1u;
			}
		}

		/// <summary>
		/// Регистрация события ответа
		/// </summary>
		/// <param name="status"> Код состояния </param>
		public static void AddResponse(HttpStatusCode status)
		{
			// The numeric code is the key, for example NotFound becomes 404.
			int codeset = (int)status;

			lock (s_locker)
			{
				uint count;
				if (s_sample.Responses.TryGetValue(codeset, out count))
					s_sample.Responses[codeset] = count + 1;
				else
					s_sample.Responses[codeset] = 1u;
			}
		}

		#endregion

		#region | Private Methods |

		/// <summary>
		/// прошел интервал выборки
		/// </summary>
		private static void Elapsed()
		{
			lock (s_locker)
			{
				// The current sample is replaced before it is enqueued, so the newest queue entry
				// is the one receiving counts.
				s_sample = new RequestsSample();
				s_samples.Enqueue(s_sample);
			}

			// поддерживаем диапазон
			while (s_samples.Count > MaxSamples)
				s_samples.Dequeue();
		}
		#endregion
	}
}
