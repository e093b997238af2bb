/*
 * Keeps a sliding window of failed-login counts as a ring of one Attack bucket per minute, indexed
 * by an absolute minute number modulo the window size. Add clears the buckets for minutes that
 * have passed since the last call, then records the failure in the current minute. GetStatistics
 * sums every bucket into the total failures and the given user's failures. Both methods run under
 * one lock, which also guards the buckets.
 */
using System;
using System.Collections.Generic;

namespace Selnevel.BRIDEMEX.MC.Manager.WebApp.Libraries.BruteForce
{
    public class AttackStatistics
    {
        private readonly int Minutes;
        private readonly Dictionary<int, Attack> Statistics;
        private readonly object m_locker = new object();
        private int Last;

        public AttackStatistics(int minutes)
        {
            // Values outside 1 to 59 throw, so the ring always has at least one bucket.
            if (minutes < 1 || 59 < minutes)
            {
                var message = "must be 1 to 59";
                throw new ArgumentOutOfRangeException("minutes", message);
            }
            Minutes = minutes;
            Last = GetMinutes();
            Statistics = new Dictionary<int, Attack>();
            for (var i = 0; i < Minutes; ++i)
            {
                Statistics.Add(i, new Attack());
            }
        }

        public void Add(string user)
        {
            lock (m_locker)
            {
                var curr = GetMinutes();
                if (curr != Last)
                {
                    // Clears the bucket of each minute skipped since Last, but never more than one
                    // full turn. For example, with 20 minutes and Last 100, curr 103 clears
                    // buckets 1, 2 and 3, while curr 160 clears minutes 101 to 120, which is every
                    // bucket.
                    for (int i = Last + 1, e = Math.Min(Last + Minutes, curr); i <= e; i++)
                    {
                        Statistics[i % Minutes].Clear();
                    }
                    Last = curr;
                }
                Statistics[Last % Minutes].Add(user);
            }
        }

        public Tuple<int, int> GetStatistics(string user)
        {
            var total = 0;
            var count = 0;
            lock (m_locker)
            {
                // Buckets are only cleared inside Add, so this sums them as the last Add left
                // them.
                foreach (var attack in Statistics.Values)
                {
                    total += attack.Count;
                    count += attack.GetCount(user);
                }
            }
            return Tuple.Create(total, count);
        }

        private int GetMinutes()
        {
            var now = DateTime.UtcNow;
            var days = 0;
            // Adds the length of each earlier year (the DayOfYear of its 31 December) from a fixed
            // start year, so the minute number keeps growing across year ends.
            for (int y = 2021, e = now.Year; y <= e; ++y)
            {
                days += new DateTime(y, 1, 1).AddDays(-1).DayOfYear;
            }
            return (days + now.DayOfYear) * 24 * 60 + now.Hour * 60 + now.Minute;
        }
    }
}
