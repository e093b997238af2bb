using Selnevel.BRIDEMEX.MC.Plugin.PrinterDcm.Manager.SsDb.DbModel;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;

namespace Selnevel.BRIDEMEX.MC.Plugin.PrinterDcm.Manager.SsDb
{
    /// <summary>
    /// Owns one native connection handle, so callers must dispose it to close the database.
    /// </summary>
    internal class DbAccessor : IDisposable
    {
        /// <summary>
        /// Only rows whose condition value type is 'Match' are read, and GetResourceReplaces
        /// consumes these four columns.
        /// </summary>
        private static string SqlQuery_GetResourceReplace = "select v.VRCondition, v.VRConditionValue, r.ResourceIdName, r.VariationResourceIdName from VariationResourceConditionTBL v inner join VariationResourceTBL r on v.VRID = r.id where v.VRConditionValueType = 'Match'";
        /// <summary>
        /// There is no WHERE clause here, so GetValue's appended " and ..." extends the inner
        /// join's ON condition, which filters rows just as a WHERE would.
        /// </summary>
        private static string SqlQuery_GetValue = "select v.ValueType, v.SubValueType, v.StructID, v.DcmCommandID, v.ResourceIdNamePath, v.DcmLevel, v.DcmLevelDetail, v.DefaultInitValue, k.ConfigmanKeyPath from ValueTBL v inner join KeyPathTBL k on v.id = k.ValueId";

        public bool IsDbConnected => this.DbHandle != IntPtr.Zero;
        private IntPtr DbHandle { get; set; } = IntPtr.Zero;

        /// <summary>
        /// The path is converted from the system default code page into UTF-8 bytes before it is
        /// handed to sqlite3_open.
        /// </summary>
        public DbAccessor(string path, string password)
        {
            if (path != null && System.IO.File.Exists(path))
            {
                IntPtr dbHandle;
                NativeMethods.sqlite3_open(Encoding.Convert(Encoding.Default, Encoding.UTF8, Encoding.Default.GetBytes(path)), out dbHandle);
                this.DbHandle = dbHandle;
                this.ExecuteSql("PRAGMA key ='" + EscapeSqlParam(password ?? string.Empty) + "'", null);
            }
            else
            {
                // A null path or a file that does not exist throws before any handle is opened.
                throw new System.IO.FileNotFoundException("ssdb file not found : " + path);
            }
        }

        public ICollection<ResourceIdMng> GetResources()
        {
            // Every row becomes one ResourceIdMng; id uses int.Parse, so a NULL id (read back as
            // "") or a non-numeric id throws.
            return this.ExecuteSelect("select id, ResourceIdName, Lang, DispMessage from ResourceIdMngTBL").Aggregate(
                new List<ResourceIdMng>(),
                (acc, row) =>
                {
                    acc.Add(new ResourceIdMng()
                    {
                        id = int.Parse(row["id"]),
                        ResourceIdName = row["ResourceIdName"],
                        Lang = row["Lang"],
                        DispMessage = row["DispMessage"]
                    });
                    return acc;
                });
        }

        /// <summary>
        /// Collapses a lower-cased condition value to one of three destinations: "jp" and "us" pass
        /// through, and anything else, such as "de" or "", becomes "eu".
        /// </summary>
        private string GetReplaceDestination(string dst)
        {
            if (dst == "jp" || dst == "us")
            {
                return dst;
            }
            return "eu";
        }

        /// <summary>
        /// variation resource 取得
        /// </summary>
        /// <param name="destination"></param>
        /// <returns></returns>
        public IDictionary<string, string> GetResourceReplaces(string destination)
        {
            // 4.変数replace のpath と置換先resource id
            // symbol_x -> symbol_x_jp  -> jp でreplace が有効となるように取り扱う
            // 置換先destination
            HashSet<string> exceptions = new HashSet<string>();

            // The destination argument is compared case-sensitively against "jp", "us" or "eu".
            // Any other value never equals dstVal, so ThisCountry rows never match it. Only the
            // first row kept for a ResourceIdName counts, and later rows for the same name are
            // ignored. Example with destination "jp": an ExceptThisCountry row with value "US"
            // adds symbol_x -> its variation, but an ExceptThisCountry row with value "JP" for the
            // same name puts symbol_x into exceptions.
            var dic = this.ExecuteSelect(SqlQuery_GetResourceReplace).Aggregate(
                new Dictionary<string, string>(),
                (dict, row) =>
                {
                    var dstVal = GetReplaceDestination(row["VRConditionValue"].ToLowerInvariant());
                    var condition = row["VRCondition"].ToLowerInvariant();
                    if (condition == "thiscountry")
                    {
                        if (dstVal == destination && !dict.ContainsKey(row["ResourceIdName"]))
                        {
                            dict.Add(row["ResourceIdName"], row["VariationResourceIdName"]);
                        }
                    }
                    else if (condition == "exceptthiscountry")
                    {
                        if (dstVal != destination && !dict.ContainsKey(row["ResourceIdName"]))
                        {
                            dict.Add(row["ResourceIdName"], row["VariationResourceIdName"]);
                        }
                        if (dstVal == destination)
                        {
                            exceptions.Add(row["ResourceIdName"]);
                        }
                    }

                    return dict;
                });

            // Removal happens after all rows are read, so an exception drops the name whatever the
            // row order, even if a ThisCountry row added it.
            foreach (var targetKey in exceptions)
            {
                if (dic.ContainsKey(targetKey))
                {
                    dic.Remove(targetKey);
                }
            }

            return dic;
        }

        /// <summary>
        /// ResouceIdNamePath取得用全パス取得
        /// </summary>
        /// <returns></returns>
        public ICollection<ValueWithKeyPath> GetValues()
        {
            // One object is produced per joined row, so a value with several Config.man key paths
            // appears once per path.
            return this.ExecuteSelect(SqlQuery_GetValue)
                .Aggregate(
                    new List<ValueWithKeyPath>(),
                    (acc, row) =>
                    {
                        acc.Add(ParseValueWithKeyPath(row));
                        return acc;
                    });
        }

        /// <summary>
        /// Config.manからコマンド構造体リソースIDを逆引きする
        /// </summary>
        /// <param name="path">Config.man path</param>
        /// <returns></returns>
        public ValueWithKeyPath GetValue(string path)
        {
            // Only the first matching row is used; null means no key path matched.
            var values = this.ExecuteSelect(SqlQuery_GetValue + " and k.ConfigmanKeyPath = '" + EscapeSqlParam(path) + "'");
            if (values.Any())
            {
                return ParseValueWithKeyPath(values[0]);
            }

            return null;
        }

        private static ValueWithKeyPath ParseValueWithKeyPath(IDictionary<string, string> row)
        {
            // TryParse leaves 0 on failure, so an empty DcmLevel or StructID yields 0 instead of
            // throwing.
            int.TryParse(row["DcmLevel"], out var dcmLevel);
            int.TryParse(row["StructID"], out var structId);

            return new ValueWithKeyPath()
            {
                ValueType = row["ValueType"],
                SubValueType = row["SubValueType"],
                StructID = structId,
                DcmCommandID = row["DcmCommandID"],
                ResourceIdNamePath = row["ResourceIdNamePath"],
                DcmLevel = dcmLevel,
                DcmLevelDetail = row["DcmLevelDetail"],
                ConfigmanKeyPath = row["ConfigmanKeyPath"],
                DefaultInitValue = row["DefaultInitValue"]
            };
        }

        /// <summary>
        /// keypathからalias情報を取得する。
        /// </summary>
        /// <param name="path"></param>
        /// <returns></returns>
        public IDictionary<string, string> GetAliases(string path)
        {
            // Two-step lookup: take the ValueId of the first key path row, then fetch its aliases
            // by that id. An unknown path returns an empty dictionary without running the second
            // query.
            var dbItems = ExecuteSelect("select ValueId from KeyPathTBL where ConfigmanKeyPath='" + EscapeSqlParam(path) + "'");
            if (!dbItems.Any()) return new Dictionary<string, string>();

            try
            {
                string valueId = dbItems[0]["ValueId"];

                string commandText =
                      "select a.AliasValue, a.AliasResourceIdName "
                    + "from AliasResourceTBL a "
                    + "inner join multipleindex_ValueTBL_AliasResourceTBL m on m.AliasId=a.id" + " where m.ValueID = '" + EscapeSqlParam(valueId) + "'";

                dbItems = ExecuteSelect(commandText);

                // ToDictionary throws on a duplicate AliasValue; the catch turns that, like any
                // query error, into an empty dictionary.
                return dbItems.ToDictionary((e) => e["AliasValue"], (e) => e["AliasResourceIdName"]);
            }
            catch
            {
            }

            return new Dictionary<string, string>();
        }

        /// <summary>
        /// detailIdからalias情報を取得する。
        /// </summary>
        /// <param name="detailId"></param>
        /// <returns></returns>
        public IDictionary<string, string> GetAliases(int detailId)
        {
            var commandText =
                  "select a.AliasValue, a.AliasResourceIdName "
                + "from AliasResourceTBL a "
                + "inner join multipleindex_ValueTBL_AliasResourceTBL m on m.AliasId=a.id"
                + $" where m.DetailId = '{detailId}'";

            try
            {
                var dbItems = ExecuteSelect(commandText);

                // As in the path overload, a duplicate AliasValue or a failed query yields an
                // empty dictionary.
                return dbItems.ToDictionary((e) => e["AliasValue"], (e) => e["AliasResourceIdName"]);
            }
            catch
            {
            }

            return new Dictionary<string, string>();
        }

        /// <summary>
        /// structIdからstruct定義情報を取得する。
        /// </summary>
        /// <param name="structId"></param>
        /// <returns></returns>
        public IEnumerable<StructDetail> GetStructDetail(int structId)
        {
            // SQLite LIKE treats the brackets literally and ignores ASCII case, so rows whose
            // ValueType starts with "[unused]" are excluded, and the rest come back in ValueIndex
            // order.
            string query =
                "select id, StructID, ValueSize, ValueType, ValueIndex, ResourceIdNamePath from StructDetailTBL" +
                $" where StructID = {structId} and ValueType not like '[unused]%' order by ValueIndex";

            try
            {
                var dt = ExecuteSelect(query);
                // Select is lazy, so int.Parse runs when the caller enumerates, outside this try;
                // the catch covers only the query itself.
                return dt.Select(r => new StructDetail()
                {
                    Id = int.Parse(r["id"]),
                    StructId = int.Parse(r["StructID"]),
                    ValueIndex = int.Parse(r["ValueIndex"]),
                    ValueSize = int.Parse(r["ValueSize"]),
                    ValueType = r["ValueType"],
                    ResourceIdNamePath = r["ResourceIdNamePath"]
                });
            }
            catch
            {
            }
            return Array.Empty<StructDetail>();
        }

        public string GetStructRangeUnit(int detailId)
        {
            // Returns the first row's RangeUnit, or null when there is no row or the query fails.
            var query = $"select RangeUnit from StructRangeTBL where DetailID={detailId}";
            try
            {
                var dbItems = ExecuteSelect(query);
                if (dbItems.Any())
                {
                    return dbItems[0]["RangeUnit"];
                }
            }
            catch
            {
            }
            return null;
        }

        private static string EscapeSqlParam(string param)
        {
            // Doubles single quotes so the value stays inside a quoted literal, for example a'b
            // becomes a''b; a null argument throws.
            return param.Replace("'", "''");
        }

        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Closes only when called from Dispose with an open handle; resetting the handle to zero
        /// makes a second Dispose do nothing.
        /// </summary>
        protected virtual void Dispose(bool i_disposing)
        {
            if (i_disposing && this.IsDbConnected)
            {
                NativeMethods.sqlite3_close(this.DbHandle);
                this.DbHandle = IntPtr.Zero;
            }
        }

        private void ExecuteSql(string sql, NativeMethods.sqlite3_callback callback)
        {
            IntPtr errorMsg = IntPtr.Zero;
            try
            {
                // A nonzero result code becomes an Exception that carries SQLite's message. The
                // message is read before the finally block frees it, and sqlite3_free accepts the
                // zero pointer left on success.
                int err_code = NativeMethods.sqlite3_exec(this.DbHandle, sql, callback, System.IntPtr.Zero, out errorMsg);
                if (err_code != 0)
                {
                    throw new Exception("SQL execution error (" + err_code + "): " + Marshal.PtrToStringAnsi(errorMsg));
                }
            }
            finally
            {
                NativeMethods.sqlite3_free(errorMsg);
            }
        }

        /// <summary>
        /// sqlite3_exec calls the callback once per result row, and returning 0 lets it continue to
        /// the next row. Keys are column names, so a duplicated column name keeps the last value.
        /// SQL NULL values end up as "".
        /// </summary>
        private List<Dictionary<string, string>> ExecuteSelect(string sql)
        {
            List<Dictionary<string, string>> result = new List<Dictionary<string, string>>();
            // The delegate is held in a local for the whole sqlite3_exec call, so it stays
            // reachable while native code calls back into it.
            NativeMethods.sqlite3_callback callback = delegate (IntPtr unused, int size, IntPtr rec, IntPtr colName)
            {
                string[] strColName = this.Ptr2Ansi(size, colName);
                string[] strRec = this.Prt2Str(size, rec);
                Dictionary<string, string> dict = new Dictionary<string, string>();
                for (int i = 0; i < size; i++)
                {
                    dict[strColName[i]] = strRec[i] ?? string.Empty;
                }
                result.Add(dict);
                return 0;
            };
            this.ExecuteSql(sql, callback);
            return result;
        }

        private string[] Ptr2Ansi(int size, IntPtr ptr)
        {
            string[] strArray = new string[size];
            for (int index = 0; index < size; ++index)
            {
                // Column names arrive as an array of char pointers, read one pointer width apart
                // and decoded as ANSI.
                IntPtr sz = Marshal.ReadIntPtr(ptr, index * IntPtr.Size);
                strArray[index] = Marshal.PtrToStringAnsi(sz);
            }
            return strArray;
        }

        private string[] Prt2Str(int size, IntPtr ptr)
        {
            string[] strArray = new string[size];
            for (int index = 0; index < size; ++index)
            {
                // convert "id" UTF-8 to ANSI
                string strUTF8 = string.Empty;
                IntPtr ptrUTF8 = Marshal.ReadIntPtr(ptr, index * IntPtr.Size);
                // A null or empty cell stays "". Otherwise the byte length is estimated from the
                // default-code-page byte count of the ANSI reading. That many raw bytes are copied
                // and decoded as UTF-8, and stray NUL characters are removed. For ASCII-only text
                // the count equals the character count.
                if (!string.IsNullOrEmpty(Marshal.PtrToStringAnsi(ptrUTF8)))
                {
                    Byte[] wkByte = new Byte[Encoding.Default.GetByteCount(Marshal.PtrToStringAnsi(ptrUTF8))];
                    Marshal.Copy(ptrUTF8, wkByte, 0, wkByte.Length);
                    strUTF8 = Encoding.UTF8.GetString(wkByte).Replace("\0", string.Empty);
                }
                strArray[index] = strUTF8;
            }
            return strArray;
        }
    }
}
