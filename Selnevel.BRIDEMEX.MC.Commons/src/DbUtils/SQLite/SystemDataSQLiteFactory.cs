using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Data.SQLite;
using System.Linq;
using System.Text.RegularExpressions;

namespace Selnevel.BRIDEMEX.MC.Commons.DbUtils.SQLite
{
    /// <summary>
    /// SqlFactory of the provider invariant "System.Data.SQLite" (database type "sqlite").
    /// </summary>
    public class SystemDataSQLiteFactory : SqlFactory
    {
        private readonly string m_connectionString;

        public SystemDataSQLiteFactory()
            : this(null)
        {
        }

        public SystemDataSQLiteFactory(string connectionString)
        {
            m_connectionString = connectionString;
        }

        public override string TypeOfDB => "sqlite";

        public override DbCommand CreateCommand()
        {
            return new SQLiteCommand();
        }

        public override DbConnection CreateConnection(string connectionString)
        {
            return new SQLiteConnection(m_connectionString ?? connectionString);
        }

        public override DbDataAdapter CreateDataAdapter(DbCommand cmd)
        {
            return new SQLiteDataAdapter((SQLiteCommand)cmd);
        }

        public override DbParameter CreateParameter(string name, object value)
        {
            return new SQLiteParameter(name, value);
        }

        public override bool IsCheckContraintError(DbException exception)
        {
            return ((SQLiteException)exception).ResultCode == SQLiteErrorCode.Constraint_Check;
        }

        public override bool IsUniqueContraintError(DbException exception)
        {
            var code = ((SQLiteException)exception).ResultCode;
            return code == SQLiteErrorCode.Constraint_Unique || code == SQLiteErrorCode.Constraint_PrimaryKey;
        }

        public override void ReOpenConnection(DbConnection connection)
        {
            SQLiteConnection.ClearPool((SQLiteConnection)connection);
            connection.Open();
        }

        public override bool TableExists(string tablename)
        {
            return 0 != Count(SqlCmdTableExists, CreateParameter(SqlParmTableName, tablename));
        }

        public override bool ColumnExists(string tablename, string columnname)
        {
            return 0 != Count(SqlCmdColumnExists, CreateParameter(SqlParmTableName, tablename),
                CreateParameter(SqlParmColumnName, columnname));
        }

        /// <summary>
        /// The declared type split as SQL Server reports it: "nvarchar(50)" gives ("nvarchar", 50);
        /// the length is 0 for types without one.
        /// </summary>
        public override KeyValuePair<string, int> GetColumnDefinition(string i_tableName, string i_columnName)
        {
            var type = Helper.ExecuteScalar(CommandType.Text, SqlCmdGetColumnDef,
                CreateParameter(SqlParmTableName, i_tableName), CreateParameter(SqlParmColumnName, i_columnName)) as string;
            if (type == null)
            {
                throw new KeyNotFoundException($"'{i_columnName}' not found in '{i_tableName}'.");
            }
            var match = Regex.Match(type, @"^\s*([^(\s]+)\s*(?:\(\s*(\d+)\s*\))?");
            return new KeyValuePair<string, int>(match.Groups[1].Value,
                match.Groups[2].Success ? int.Parse(match.Groups[2].Value) : 0);
        }

        public override ICollection<string> ListTables()
        {
            return ListNames(SqlCmdListTables);
        }

        public override ICollection<string> ListViews()
        {
            return ListNames(SqlCmdListViews);
        }

        public override IDictionary<string, ICollection<string>> ListTableRefs()
        {
            return ListTables().ToDictionary(t => t,
                t => (ICollection<string>)new HashSet<string>(ListNames(SqlCmdGetTableRefs, CreateParameter(SqlParmTableName, t))));
        }

        public override Type SqlExceptionType => typeof(SQLiteException);

        public override void ClearTable(string tablename)
        {
            if (!string.IsNullOrEmpty(tablename) && !SafeTableName.IsMatch(tablename))
            {
                throw new ArgumentException("Invalid table name.", "tablename");
            }

            Helper.ExecuteNonQuery(CommandType.Text, string.Format(SqlCmdDelete, tablename));
        }

        private int Count(string sql, params DbParameter[] parms)
        {
            return Convert.ToInt32(Helper.ExecuteScalar(CommandType.Text, sql, parms));
        }

        private ICollection<string> ListNames(string sql, params DbParameter[] parms)
        {
            var names = new List<string>();
            using (var r = Helper.ExecuteReader(CommandType.Text, sql, parms))
            {
                while (r.Read())
                {
                    names.Add(r.GetString(0));
                }
            }
            return names;
        }

        private static readonly Regex SafeTableName = new Regex(@"^[\w\.\[\]#$@]+$");

        private const string SqlParmTableName = "@TableName";
        private const string SqlParmColumnName = "@ColumnName";
        private const string SqlCmdTableExists = "SELECT COUNT(*) FROM sqlite_master WHERE type='table' AND name=@TableName";
        private const string SqlCmdColumnExists = "SELECT COUNT(*) FROM pragma_table_info(@TableName) WHERE name=@ColumnName";
        private const string SqlCmdGetColumnDef = "SELECT type FROM pragma_table_info(@TableName) WHERE name=@ColumnName";
        private const string SqlCmdListTables = "SELECT name FROM sqlite_master WHERE type='table' AND name NOT LIKE 'sqlite_%'";
        private const string SqlCmdListViews = "SELECT name FROM sqlite_master WHERE type='view'";
        private const string SqlCmdGetTableRefs = "SELECT DISTINCT \"table\" FROM pragma_foreign_key_list(@TableName)";
        private const string SqlCmdDelete = "DELETE FROM {0}";
    }
}
