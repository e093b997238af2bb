/*
 * Stores named SQL queries per category through DbAccessor and runs them with the shared SqlHelper
 * instance, which serializes the result rows into a string. Callers pass parameters as string
 * pairs, and the type prefix in each key decides how the value is parsed into a DbParameter.
 * VerifyQueryString is a separate static check that ExecuteQuery does not call.
 */
using System.Collections.Generic;
using Selnevel.BRIDEMEX.MC.Commons.DbUtils;
using Selnevel.BRIDEMEX.MC.Manager.SqlQuery.DBModel;
using System.Linq;
using System.Text.RegularExpressions;
using System;
using System.Data.Common;
using System.Data;
using System.Data.Entity;

namespace Selnevel.BRIDEMEX.MC.Manager.SqlQuery
{
    public class SqlQueryProvider : ProviderDisposable
    {
        readonly DbAccessor db;

        public SqlQueryProvider() : base(new DbAccessor())
        {
            db = this.DbAccessor as DbAccessor;
        }


        public IDictionary<string, string> GetQueries(string category)
        {
            // Blocks until the async list has loaded, so the caller's thread waits on the
            // database.
            var task = db.GetQueries(category).ToListAsync();
            task.Wait();
            // ToDictionary throws ArgumentException if two stored queries in the category share a
            // name.
            return task.Result.ToDictionary(e => e.Name, e => e.Query);
        }

        public IEnumerable<string> GetCategories()
        {
            var task = db.GetCategories().ToListAsync();
            task.Wait();
            return task.Result;
        }

        public void SetQuery(string category, string name, string query)
        {
            db.SetQuery(category, name, query);
        }

        public void DeleteQuery(string category, string name)
        {
            db.DeleteQuery(category, name);
        }


        /// <summary>
        /// Returns null when no query is stored under category and name. Parameters whose key lacks
        /// a type prefix or whose value fails to parse are dropped without error.
        /// </summary>
        public string ExecuteQuery(string category, string name, IEnumerable<KeyValuePair<string, string>> queryParams)
        {
            var queryEntity = db.GetQuery(category, name);
            if (queryEntity == null) { return null; }

            var func = new Func<KeyValuePair<string, string>, DbParameter>(
                q => KvToSqlParam(q.Key, q.Value));
            // Rejected parameters come back as null and are filtered out here; queryParams itself
            // must not be null, since Select is called on it directly.
            var sqlParams = queryParams.Select(func).Where(q => q != null).ToArray();

            string jsonString;
            // The reader is disposed as soon as it has been serialized, even if serialization
            // throws.
            using (var reader = SqlHelper.Instance.ExecuteReader(
                CommandType.Text, queryEntity.Query, sqlParams))
            {
                jsonString = SqlHelper.Instance.SerializeDataReader(reader);
            }

            return jsonString;
        }

        /// <summary>
        /// Word boundaries let names such as "updated_at" pass while a bare keyword fails, in any
        /// letter case.
        /// </summary>
        static Regex RegexProhibits = new Regex(@"\b(?:insert|update|delete)\b",
            RegexOptions.IgnoreCase | RegexOptions.Compiled);
        public static bool VerifyQueryString(string query)
        {
            return !string.IsNullOrWhiteSpace(query) && !RegexProhibits.IsMatch(query);
        }


        /// <summary>
        /// The lazy group takes the key up to its first underscore, so "s_user_name" yields "s"; a
        /// key with no underscore, or nothing after it, does not match.
        /// </summary>
        static Regex RegexQueryKey = new Regex(@"^(\w+?)_.+$", RegexOptions.Compiled);

        static DbParameter KvToSqlParam(string key, string value)
        {
            var m = RegexQueryKey.Match(key);
            if (m.Success)
            {
                // The whole key, prefix included, becomes the name, so the SQL must reference it
                // as @i_count rather than @count.
                string paramName = "@" + key;
                // Any parse failure, such as "abc" for an "i_" key, is swallowed and yields null.
                try
                {
                    // Prefixes match in any case; an unknown prefix leaves the switch and returns
                    // null.
                    switch (m.Groups[1].Value.ToLowerInvariant())
                    {
                        case "b": return SqlHelper.Instance.Factory.CreateParameter(paramName, bool.Parse(value));
                        case "i": return SqlHelper.Instance.Factory.CreateParameter(paramName, int.Parse(value));
                        case "l": return SqlHelper.Instance.Factory.CreateParameter(paramName, long.Parse(value));
                        case "s": return SqlHelper.Instance.Factory.CreateParameter(paramName, value);
                        // DateTime.Parse follows the current thread culture, so the same text can
                        // parse differently per server.
                        case "d": return SqlHelper.Instance.Factory.CreateParameter(paramName, DateTime.Parse(value));
                        case "u": return SqlHelper.Instance.Factory.CreateParameter(paramName, Guid.Parse(value));
                    }
                } catch { }
            }
            return null;
        }
    }
}
