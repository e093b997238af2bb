/*
 * Holds REST route segments as lowercase string constants, usable in attributes because they are
 * compile-time values.
 */
namespace Selnevel.BRIDEMEX.MC.DTO.MA
{
    public static class RestApiPath
    {
        public const string Accounts = "accounts";
        public const string Agents = "agents";
        public const string AgentNotifications = "agentnotifications";
        /// <summary>
        /// Only Api carries a trailing slash, so a segment appended directly after it needs no
        /// separator of its own.
        /// </summary>
        public const string Api = "api/";
        public const string Commons = "commons";
        public const string DeviceGroups = "devicegroups";
        public const string Devices = "devices";
        public const string L10n = "l10n";
        public const string LocalConfigs = "localconfigs";
        public const string Sls = "sls";
        public const string SqlQueries = "sqlqueries";
        public const string Storages = "storages";
        public const string Tasks = "tasks";
        public const string Plugins = "plugins";
    }
}
