/*
 * Records a failed login, then blocks the calling thread for a delay that grows with all failures
 * and with this user's failures in the last 20 minutes.
 */
using System;
using System.Threading;

namespace Selnevel.BRIDEMEX.MC.Manager.WebApp.Libraries.BruteForce
{
    public static class Defender
    {
        private const int TotalFactor = 250;
        private const int UserFactor = 1000;

        private const int MaxDelay = 15000;

        private static AttackStatistics s_statistics = new AttackStatistics(20);
        private static Random s_rnd = new Random(Guid.NewGuid().GetHashCode());

        public static void Add(string user)
        {
            s_statistics.Add(user);
            var statistics = s_statistics.GetStatistics(user);
            // For example, 10 failures with 3 from this user gives 10*250 + 3*1000 = 5500 ms. The
            // result is capped at 15000 ms, then 1000 to 2999 ms of jitter is added.
            var delay = statistics.Item1 * TotalFactor + statistics.Item2 * UserFactor;
            Thread.Sleep(Math.Min(MaxDelay, delay) + s_rnd.Next(UserFactor, 3000));
        }
    }
}
