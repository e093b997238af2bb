/*
 * Copies table data from the source database helper to the destination, skipping SYS_Versions and
 * copying each table only after the tables it references. Copy() first marks every table Ready,
 * then walks each one depth-first through the reference map. Marking a table Coping before
 * recursing stops reference cycles. Each table is cleared in the destination and refilled row by
 * row with parameterized INSERTs. Every state change is pushed to the subscribed callback.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using System.Data.Common;

namespace Selnevel.BRIDEMEX.MC.Commons.DbUtils
{
    public class Copier
    {
        private readonly SqlHelper m_src;
        private readonly SqlHelper m_dst;
        /// <summary>
        /// Set by Subscript; a later call replaces the earlier callback rather than adding to it.
        /// </summary>
        private Action<IDictionary<string, State>> m_callback;

        private const string _sqlCmdSelectAll = @"SELECT * FROM [{0}]";
        private const string _sqlCmdInsert = @"INSERT INTO [{0}] ({1}) VALUES ({2})";

        public enum State
        {
            Ready,
            Coping,
            Copied
        }

        /// <summary>
        /// Per-table progress shared by all Copy overloads; a table is copied only while it is
        /// Ready.
        /// </summary>
        private readonly IDictionary<string, State> m_copied = new Dictionary<string, State>();

        public Copier(SqlHelper src, SqlHelper dst)
        {
            m_src = src;
            m_dst = dst;
        }

        public void Subscript(Action<IDictionary<string, State>> callback)
        {
            m_callback = callback;
        }

        public void Copy()
        {
            // The result maps each table name to the names of the tables it references; those
            // referenced tables are copied first.
            var refs = m_src.ListTableRefs();
            foreach (var table in refs.Keys.Where(t => t != "SYS_Versions"))
            {
                // All tables must be Ready before any copying starts, because the recursive Copy
                // skips any name not yet in m_copied. A reference to a table that comes later in
                // the loop would otherwise be dropped.
                m_copied[table] = State.Ready;
            }
            foreach (var table in refs.Keys.Where(t => t != "SYS_Versions"))
            {
                Copy(table, refs);
            }
        }

        private void Copy(string table, IDictionary<string, ICollection<string>> refs)
        {
            // Referenced tables that are unknown, already in progress or already copied are
            // skipped, so a cycle such as A→B→A ends at the second visit of A.
            if (!m_copied.ContainsKey(table) || m_copied[table] != State.Ready || !refs.ContainsKey(table)) return;

            UpdateState(table, State.Coping);
            foreach (var reference in refs[table])
            {
                Copy(reference, refs);
            }
            Copy(table);
        }

        private void Copy(string table)
        {
            UpdateState(table, State.Coping);
            // The destination table is emptied first, so the copy replaces its contents instead of
            // appending to them.
            m_dst.ClearTable(table);
            using (var reader = m_src.ExecuteReader(CommandType.Text, string.Format(_sqlCmdSelectAll, EscapeName(table))))
            {
                var count = reader.FieldCount;
                while(reader.Read())
                {
                    var cols = new List<string>();
                    var valus= new List<string>();
                    var parms = new List<DbParameter>();
                    for (var i = 0; i < count; i++)
                    {
                        // Null binary columns are left out of the INSERT, so the destination
                        // column gets its default or NULL.
                        if (reader.GetFieldType(i) == typeof(byte[]) && DBNull.Value.Equals(reader.GetValue(i))) continue;
                        cols.Add($"[{EscapeName(reader.GetName(i))}]");
                        // Parameters are named by column ordinal, so a row with three kept columns
                        // binds @0, @1 and @2.
                        valus.Add($"@{i}");
                        parms.Add(m_dst.Factory.CreateParameter($"@{i}", reader.GetValue(i)));
                    }

                    var sqlCmd = string.Format(_sqlCmdInsert, EscapeName(table), string.Join(",", cols), string.Join(", ", valus));
                    m_dst.ExecuteNonQuery(CommandType.Text, sqlCmd, parms.ToArray());
                }
            }
            UpdateState(table, State.Copied);
        }

        private static string EscapeName(string name)
        {
            // Doubling ']' keeps the name inside one bracket pair, so "a]b" becomes "a]]b"; null
            // passes through as null.
            return name?.Replace("]", "]]");
        }

        private void UpdateState(string name, State state)
        {
            m_copied[name] = state;
            // The callback receives the live dictionary itself, so it sees later updates too.
            m_callback?.Invoke(m_copied);
        }
    }
}
