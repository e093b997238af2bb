/*
 * Keeps each login session's last access time in one process-wide instance and decides whether a
 * request counts as logged out for inactivity. Login records a session, and IsTimeout checks and
 * refreshes it under the shared lock. Requests that match ignore rules loaded from JSON files are
 * checked but do not refresh the session.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using Newtonsoft.Json;
using System.IO;
using Selnevel.BRIDEMEX.MC.LocalConfig;
using Selnevel.BRIDEMEX.MC.Commons.CustomJsonConverter;

namespace Selnevel.BRIDEMEX.MC.Manager.WebApp.Libraries
{
    public class InactivityLogout
    {
        private class Access
        {
            public DateTime LastAccess { get; set; }

            public bool IsIwa { get; set; }
        }

        private static string s_ignoreFolder = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "resource", "inactive_logout");

        public static InactivityLogout Instance = new InactivityLogout();

        private ICollection<Ignore> m_ignores;
        /// <summary>
        /// The inactivity limit in minutes, read from local config with a default of 0; a value of
        /// 0 turns the timeout off.
        /// </summary>
        private uint m_timeout;

        Dictionary<string, Access> m_sessions = new Dictionary<string, Access>();

        object m_locker = new object();

        private InactivityLogout()
        {
            m_ignores = JsonHelper.FromFilesMultiple<Ignore>(s_ignoreFolder, "*.ignores.json");
            LoadTimeout();
        }

        public void LoadTimeout()
        {
            using (var lc = new LocalConfigProvider())
            {
                m_timeout = (uint)lc.GetConfig("base", "inactivityLogout$$", 0L);
            }
        }

        public void Login(string session, bool isIwa)
        {
            // Every login first drops sessions that have not been used for more than a day, so
            // abandoned entries do not pile up.
            CleanUp();
            var access = new Access
            {
                LastAccess = DateTime.UtcNow,
                IsIwa = isIwa
            };
            lock (m_locker)
            {
                m_sessions[session] = access;
            }
        }

        public bool IsTimeout(string session, HttpMethod method, string path)
        {
            lock (m_locker)
            {
                Access access;
                // A session that was never logged in, or that was already removed, counts as timed
                // out.
                if (m_sessions.TryGetValue(session, out access))
                {
                    // With a 15-minute limit, a session last used 10 minutes ago passes, while one
                    // last used 20 minutes ago is removed, so this check and every later one
                    // return true. IWA sessions never expire.
                    if (access.IsIwa || m_timeout == 0 || (DateTime.UtcNow - access.LastAccess).TotalMinutes < m_timeout)
                    {
                        // A request that matches an ignore rule leaves LastAccess unchanged, so it
                        // cannot keep an idle session alive.
                        if (m_ignores.FirstOrDefault(i => i.Includes(method, path)) == null)
                        {
                            access.LastAccess = DateTime.UtcNow;
                            m_sessions[session] = access;
                        }

                        return false;
                    }
                    else
                    {
                        m_sessions.Remove(session);
                    }
                }
            }

            return true;
        }

        private void CleanUp()
        {
            var yesterday = DateTime.UtcNow.AddDays(-1);
            lock (m_locker)
            {
                foreach (var key in m_sessions.Where(kv => kv.Value.LastAccess < yesterday).Select(kv => kv.Key).ToList())
                {
                    m_sessions.Remove(key);
                }
            }
        }

        private class Ignore
        {
            [JsonProperty(PropertyName = "method")]
            public string _Method
            {
                set
                {
                    try
                    {
                        // A string that HttpMethod rejects, such as an empty one, leaves Method
                        // null. A null Method never equals a request's method, so that rule never
                        // matches.
                        Method = new HttpMethod(value);
                    }
                    catch
                    {
                        Method = null;
                    }
                }
            }

            [JsonProperty(PropertyName = "path")]
            public string Path { get; set; }

            public HttpMethod Method { get; private set; }

            public bool Includes(HttpMethod method, string path)
            {
                // Matches on the exact HTTP method and on a case-sensitive path prefix.
                return Method == method && path.StartsWith(Path);
            }
        }
    }
}
