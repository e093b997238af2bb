using System;
using System.Collections.Concurrent;
using System.Linq;
using Newtonsoft.Json;

namespace Selnevel.BRIDEMEX.MC.MCAgent
{
    /// <summary>
    /// One sample of the agent's load, taken by Program every minute.
    /// </summary>
    public class PerformanceLog
    {
        [JsonProperty(PropertyName = "utc")]
        public DateTime Utc { get; set; }

        /// <summary>Mean round trip of the posts to the Manager since the last sample.</summary>
        [JsonProperty(PropertyName = "postMilliseconds")]
        public double PostMilliseconds { get; set; }

        [JsonProperty(PropertyName = "posts")]
        public int Posts { get; set; }

        [JsonProperty(PropertyName = "waitingPosts")]
        public int WaitingPosts { get; set; }

        [JsonProperty(PropertyName = "postingThreads")]
        public int PostingThreads { get; set; }

        /// <summary>Per queue (high, short, long): maximum and running subtask threads.</summary>
        [JsonProperty(PropertyName = "subtaskThreads")]
        public int[,] SubtaskThreads { get; set; }
    }

    /// <summary>
    /// Collects the elapsed ticks of successful posts to the Manager.
    /// </summary>
    public class PaceMaker
    {
        private readonly ConcurrentQueue<long> m_ticks = new ConcurrentQueue<long>();

        public void Push(long i_ticks)
        {
            m_ticks.Enqueue(i_ticks);
        }

        /// <summary>Takes every pushed value: their count and mean in milliseconds.</summary>
        internal Tuple<int, double> Take()
        {
            var taken = new System.Collections.Generic.List<long>();
            while (m_ticks.TryDequeue(out long t))
                taken.Add(t);
            return Tuple.Create(taken.Count, taken.Count == 0 ? 0 : taken.Average() * 1000 / System.Diagnostics.Stopwatch.Frequency);
        }
    }
}
