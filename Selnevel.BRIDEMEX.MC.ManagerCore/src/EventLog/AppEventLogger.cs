/*
 * Writes application events to NLog as one JSON string per event. Log first checks the category
 * against this class's own Enables set, then wraps the username and event fields in an AppMessage
 * and serializes it. SetEnables must be called before the first Log, because the set stays null
 * until then and the check would fail on it.
 */
using System.Collections.Generic;

using Newtonsoft.Json;
using NLog;

namespace Selnevel.BRIDEMEX.MC.EventLog
{
    class AppMessage : Message
    {
        public AppMessage(string username, string category, string action, bool success, string error, object content) : base(category, action, success, error, content)
        {
            Username = username;
        }
        [JsonProperty(PropertyName = "username")]
        public string Username { get; set; }
    }
    public static class AppEventLogger
    {
        static private Logger s_logger = LogManager.GetCurrentClassLogger();
        static private Enables s_enables = new Enables();

        /// <summary>
        /// Each string passed in is stored as an enabled category, whatever the parameter is
        /// called; "*" enables every category.
        /// </summary>
        public static void SetEnables(IEnumerable<string> disables) => s_enables.SedEnables(disables);

        public static void Log(string username, string category, string action, bool success, string error, object contents)
        {
            if (!s_enables.IsEnabled(category))
                return;

            var message = new AppMessage(username, category, action, success, error, contents);
            s_logger.Info(JsonConvert.SerializeObject(message));
        }
    }
}
