/*
 * Holds one minute's failed logins as a total count plus a per-user count, and Clear resets both
 * together. The dictionary is not synchronised; AttackStatistics uses it only under its lock.
 */
using System.Collections.Generic;

namespace Selnevel.BRIDEMEX.MC.Manager.WebApp.Libraries.BruteForce
{
    internal class Attack
    {
        public int Count { get; private set; }

        public void Add(string user)
        {
            Count++;
            // A null user throws ArgumentNullException from the dictionary.
            if (LoginFailed.TryGetValue(user, out int count))
            {
                LoginFailed[user] = count + 1;
            }
            else
            {
                LoginFailed[user] = 1;
            }
        }

        public int GetCount(string user)
        {
            return LoginFailed.TryGetValue(user, out int count) ? count : 0;
        }

        public void Clear()
        {
            Count = 0;
            LoginFailed.Clear();
        }

        private Dictionary<string, int> LoginFailed { get; set; }
            = new Dictionary<string, int>();
    }
}
