/*
 * Holds the fields common to every event-log entry, with the JSON names they serialize under. Also
 * holds the Enables set that decides which categories reach the log.
 */
using System;
using System.Collections.Generic;

using Newtonsoft.Json;

namespace Selnevel.BRIDEMEX.MC.EventLog
{
    internal class Message
    {
        public Message(string category, string action, bool success, string error, object contents)
        {
            // Local time in the round-trip "o" format, which keeps fractional seconds and the
            // local UTC offset.
            TimeStamp = DateTime.Now.ToString("o");
            Category = category;
            Action = action;
            // Only the short type name of the contents is recorded, or null when there are no
            // contents.
            Type = contents?.GetType().Name;
            Success = success;
            Error = error;
            Contents = contents;
        }

        [JsonProperty(PropertyName = "timestamp")]
        public string TimeStamp { get; set; }

        [JsonProperty(PropertyName = "category")]
        public string Category { get; set; }

        [JsonProperty(PropertyName = "action")]
        public string Action { get; set; }

        [JsonProperty(PropertyName = "success")]
        public bool Success { get; set; }

        [JsonProperty(PropertyName = "error")]
        public string Error { get; set; }

        [JsonProperty(PropertyName = "type")]
        public string Type { get; set; }

        [JsonProperty(PropertyName = "contents")]
        public object Contents { get; set; }
    }

    public class Enables
    {
        public const string EnableAll = "*";
        private object locker = new object();
        private HashSet<string> m_enables { get; set; }

        internal void SedEnables(IEnumerable<string> enables)
        {
            lock (locker)
            {
                m_enables = new HashSet<string>(enables);
            }
        }

        internal bool IsEnabled(string category)
        {
            lock (locker)
            {
                // "*" in the set enables every category. Otherwise the category must match exactly
                // and case-sensitively, because the HashSet uses the default string comparer.
                return m_enables.Contains(EnableAll) || m_enables.Contains(category);
            }
        }
    }
}
