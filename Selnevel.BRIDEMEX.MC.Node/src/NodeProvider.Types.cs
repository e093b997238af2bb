using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Selnevel.BRIDEMEX.MC.Commons.DbUtils;
using Selnevel.BRIDEMEX.MC.Commons.ReflectionUtils;
using Selnevel.BRIDEMEX.MC.DTO.MA;
using Selnevel.BRIDEMEX.MC.Node.DBModel;
using C = Selnevel.BRIDEMEX.MC.Node.DBModel;
using Selnevel.BRIDEMEX.MC.Node.Model;
using NLog;

namespace Selnevel.BRIDEMEX.MC.Node
{
    /// <summary>
    /// This node provider aggregates several provider.
    /// </summary>
    public partial class NodeProvider : ProviderDisposable
    {
        public enum TypeOfId
        {
            Others,
            Device,
            Agent,
            DeviceGroup,
            Region,
            Null,
            Empty
        }

        /// <summary>
        /// Returns the type of given Id
        /// </summary>
        /// <param name="id">Guid to classify</param>
        /// <returns>The kind of entity the id belongs to.</returns>
        public TypeOfId GetTypeOf(Guid id)
        {
            return db.GetTypeOf(id);
        }

        /// <summary>
        /// Evaluated once when the type is first used, so the database type is read a single time
        /// per process.
        /// </summary>
        private static bool IsSQLite = SqlHelper.Instance.TypeOfDB == "sqlite";

        #region Cleaning action containers.
        /// <summary>
        /// These lists are static and shared by every NodeProvider instance; List&lt;T&gt; is not
        /// synchronized, so concurrent registration needs outside locking.
        /// </summary>
        private static IList<Action<Guid>> DeviceCleaners = new List<Action<Guid>>();
        private static IList<Action<Guid>> GroupCleaners = new List<Action<Guid>>();
        private static IList<Action<Guid>> AgentCleaners = new List<Action<Guid>>();

        #endregion

        private static NamedInstanceFactory<IDeviceAlerts> s_alertsFactory = new NamedInstanceFactory<IDeviceAlerts>("");

        private class _YieldRunout
        {
            internal Guid DeviceId;

            internal DateTime Runout;

            internal double PerMille;
        }

        #region AgentStatus Cache

        /// <summary>
        /// A static, process-wide cache keyed by agent id. Dictionary is not thread-safe.
        /// </summary>
        private static IDictionary<Guid, AgentDTO.AgentStatus> s_agentStatusCache = new Dictionary<Guid, AgentDTO.AgentStatus>();

        #endregion

        private static NamedInstanceFactory<DeviceAccessor> s_accessorFactory = new NamedInstanceFactory<DeviceAccessor>("DeviceAccessor");

        /// <summary>
        /// 提取Alert Code Filter参数
        /// </summary>
        /// <param name="filters"></param>
        /// <returns></returns>
        public static IDictionary<string, int[]> ExtractAlertCodeFilter(ICollection<Filter> filters)
        {
            // Null or empty input gives an empty dictionary. A filter named with the prefix
            // followed by "Toner" and values "1","2" maps to key "Toner" with codes [1, 2].
            // int.Parse throws on any value that is not an integer, and two filters with the same
            // suffix make ToDictionary throw.
            if (filters == null || !filters.Any()) return new Dictionary<string, int[]>();

            // Prefixed filters with no values are dropped here, so they never produce an entry
            // with an empty code array.
            return filters.Where(f => f.Name.StartsWith(AlertCodeFilterPrefix) && f.Values.Any())
                .Select(f => new { Type = f.Name.Substring(AlertCodeFilterPrefix.Length), AlertCodes = f.Values.Select(v => int.Parse(v)).ToArray() })
                .ToDictionary(f => f.Type, f => f.AlertCodes);
        }

        /// <summary>
        /// 去除Alert Code Filter参数
        /// </summary>
        /// <param name="filters"></param>
        /// <returns></returns>
        public static Filter[] RemoveAlertCodeFilter(ICollection<Filter> filters)
        {
            // Null in gives null out, unlike ExtractAlertCodeFilter, which returns an empty
            // dictionary.
            if (filters == null) return null;
            return filters.Where(f => !f.Name.StartsWith(AlertCodeFilterPrefix)).ToArray();
        }
    }

    /// <summary>
    /// A class to encapsulate the result of Device/Status/By Date query.
    /// </summary>
    public class CounterByDevice
    {
        /// <summary>
        /// Target device.
        /// </summary>
        public DeviceBase Device { get; set; }

        /// <summary>
        /// Total count of target device status.
        /// </summary>
        public IEnumerable<CounterByFrequency> Counters { get; set; }
    }
    public class CounterByFrequency
    {
        /// <summary>
        /// Target date. TruncateTo Day by default.
        /// </summary>
        public DateTime Date { get; set; }
        /// <summary>
        /// Total counter.
        /// </summary>
        public Nullable<long> Count { get; set; }
    }

    public class CounterByDate
    {
        public DateTime Date { get; set; }
        public Nullable<long>[] Count { get; set; }

        /// <summary>
        /// This method just add the values element by element,whether they are the same date or not.
        /// </summary >
        /// <param name="counter">The counter to add.</param>
        /// <returns>Result of this.Count + Count passed in.</returns>
        public CounterByDate Add(CounterByDate counter)
        {
            // Iterates over this.Count's length, so the counter passed in must have at least as
            // many elements. A slot stays null only when both sides are null, otherwise null
            // counts as 0: [null, 3] + [null, null] gives [null, 3].
            for (int i = 0, len = this.Count.Length; i < len; ++i)
            {
                Count[i] = (Count[i] == null && counter.Count[i] == null)
                                    ? (Nullable<long>)null
                                    : Count[i].GetValueOrDefault() + counter.Count[i].GetValueOrDefault();
            }
            // Mutates and returns this instance instead of creating a new one, so calls can be
            // chained.
            return this;
        }
    }
}
