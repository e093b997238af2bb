/*
 * Translates counter column names for a device type into a given language. On first use, the
 * column mappings are loaded from files matching the device type plus ".counter.json" in
 * resource/columns and cached per device type. Each mapping names a resource and a key, which
 * L10N.X turns into text. Both public methods load the cache first and then read from it.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;

using Selnevel.BRIDEMEX.MC.Commons.CustomJsonConverter;
using Selnevel.BRIDEMEX.MC.Commons.G10NUtils;

using Newtonsoft.Json;

namespace Selnevel.BRIDEMEX.MC.ManagerCore.Resource
{
    public static class CounterColumnL10N
    {
        private const string RESOURCE_POSTFIX = ".counter.json";
        /// <summary>
        /// Keyed by device type; entries are only added under lockObj.
        /// </summary>
        static private IDictionary<string, ICollection<Column>> s_columns = new ConcurrentDictionary<string, ICollection<Column>>();

        static private string s_columnPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "resource", "columns");

        static object lockObj = new object();

        class Column
        {
            [JsonProperty(PropertyName = "column")]
            public string ColumnName { get; set; }

            [JsonProperty(PropertyName = "resource")]
            public string Resource { get; set; }

            [JsonProperty(PropertyName = "key")]
            public string ResourceKey { get; set; }
        }

        private static void CacheColumnResource(string deviceType)
        {
            // Double-checked lookup; the first read is done without the lock, which the
            // ConcurrentDictionary allows while another thread writes.
            if (s_columns.TryGetValue(deviceType, out var columns)) return;
            lock (lockObj)
            {
                if (s_columns.TryGetValue(deviceType, out var columns2)) return;
                columns2 = JsonHelper.FromFilesMultiple<Column>(s_columnPath, deviceType + RESOURCE_POSTFIX);
                // An empty or missing result isn't cached, so later calls read the files again. In
                // that case GetLocalizedCounters returns null and X returns the column name
                // unchanged.
                if (columns2 != null && columns2.Any())
                {
                    s_columns[deviceType] = columns2;
                }
            }

        }

        public static IEnumerable<CounterColumn> GetLocalizedCounters(string deviceType, string language)
        {
            CacheColumnResource(deviceType);
            s_columns.TryGetValue(deviceType, out var column);
            // The result is lazy: each CounterColumn is built and localized only when the sequence
            // is enumerated.
            return column?.Select(x => new CounterColumn(x.ColumnName, X(x, language)));
        }

        public static string X(string deviceType, string columnName, string language)
        {
            CacheColumnResource(deviceType);
            var column = GetColumn(deviceType, columnName);
            if (column == null)
            {
                // column mapping is not found
                return columnName;
            }
            return X(column, language);
        }

        private static string X(Column column, string language)
        {
            return L10N.X(column.Resource, column.ResourceKey, language);
        }

        private static Column GetColumn(string deviceType, string columnName)
        {
            s_columns.TryGetValue(deviceType, out var columns);
            // If the files list the same column twice, the first matching mapping wins.
            return columns?.FirstOrDefault(x => x.ColumnName == columnName);
        }
    }
}
