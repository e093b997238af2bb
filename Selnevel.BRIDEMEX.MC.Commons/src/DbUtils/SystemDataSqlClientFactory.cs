/*
 * SQL Server implementation of SqlFactory. It creates SqlClient connections, commands, adapters
 * and parameters, and sorts SqlException numbers into check or unique constraint errors. It
 * answers schema questions (table and column existence, column type and length, table and view
 * names, foreign-key targets) through INFORMATION_SCHEMA, sys catalog queries and connection
 * schema collections. Queries run through the inherited Helper. A connection string given to the
 * constructor takes precedence over the one passed to CreateConnection.
 */
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Data.SqlClient;
using System.Globalization;
using System.Text.RegularExpressions;

namespace Selnevel.BRIDEMEX.MC.Commons.DbUtils
{
    public class SystemDataSqlClientFactory : SqlFactory
    {
        /// <summary>
        /// SQL Server error 547 is a statement conflicting with a constraint, such as a check or
        /// foreign key. Error 2627 is a violation of a unique or primary key constraint.
        /// </summary>
        private const int ERROR_CHECK_CONSTRAINT = 547;
        private const int ERROR_UNIQUE_CONSTRAINT = 2627;
        private readonly string m_connectionString;

        public SystemDataSqlClientFactory()
            : this(null)
        {
        }

        public SystemDataSqlClientFactory(string connectionString)
        {
            m_connectionString = connectionString;
        }

        public override string TypeOfDB
        {
            get
            {
                return "mssql";
            }
        }

        public override DbCommand CreateCommand()
        {
            return new SqlCommand();
        }

        public override DbConnection CreateConnection(string connectionString)
        {
            // The parameterless constructor leaves m_connectionString null, so only then is the
            // argument used.
            return new SqlConnection(m_connectionString ?? connectionString);
        }

        public override DbDataAdapter CreateDataAdapter(DbCommand cmd)
        {
            return new SqlDataAdapter((SqlCommand)cmd);
        }

        public override DbParameter CreateParameter(string name, object value)
        {
            return new SqlParameter(name, value);
        }

        public override bool IsCheckContraintError(DbException exception)
        {
            // The exception must be a SqlException; any other DbException type makes this cast
            // throw InvalidCastException.
            return ERROR_CHECK_CONSTRAINT == ((SqlException)exception).Number;
        }

        public override bool IsUniqueContraintError(DbException exception)
        {
            return ERROR_UNIQUE_CONSTRAINT == ((SqlException)exception).Number;
        }

        public override void ReOpenConnection(DbConnection connection)
        {
            SqlConnection conn = connection as SqlConnection;
            // ClearPool discards the pooled connections for this connection's string, so Open gets
            // a new physical connection.
            SqlConnection.ClearPool(conn);
            conn.Open();
        }

        public override bool TableExists(string tablename)
        {
            DbParameter tableNameParm = CreateParameter(SqlParmTableName, tablename);
            // COUNT(*) returns an int, so the cast holds. The match is on TABLE_NAME alone, across
            // all schemas.
            int count = (int)Helper.ExecuteScalar(CommandType.Text, SqlCmdTableExists, tableNameParm);
            return 0 != count;
        }

        public override bool ColumnExists(string tablename, string columnname)
        {
            DbParameter tableNameParm = CreateParameter(SqlParmTableName, tablename);
            DbParameter columnNameParm = CreateParameter(SqlParmColumnName, columnname);
            int count = (int)Helper.ExecuteScalar(CommandType.Text, SqlCmdColumnExists,
                    tableNameParm, columnNameParm);
            return 0 != count;
        }

        /// <summary>
        /// Returns the data type name and, only for varchar, nvarchar and varbinary,
        /// CHARACTER_MAXIMUM_LENGTH. Every other type gets 0. A column declared nvarchar(50) gives
        /// ("nvarchar", 50), and a (max) column gives -1 as SQL Server reports it.
        /// </summary>
        public override KeyValuePair<string, int> GetColumnDefinition(string i_tableName, string i_columnName)
        {
            DbParameter tableNameParm = CreateParameter(SqlParmTableName, i_tableName);
            DbParameter columnNameParm = CreateParameter(SqlParmColumnName, i_columnName);
            using (DbDataReader r = Helper.ExecuteReader(CommandType.Text, SqlCmdGetColumnDef, tableNameParm, columnNameParm))
            {
                if (r.Read())
                {
                    string dataTypes = r.GetString(0);
                    int maxlen = 0;
                    string dataTypeLowered = dataTypes.ToLower(CultureInfo.InvariantCulture);
                    if ("varchar" == dataTypeLowered || "nvarchar" == dataTypeLowered
                        || "varbinary" == dataTypeLowered)
                    {
                        maxlen = r.GetInt32(1);
                    }

                    return new KeyValuePair<string, int>(dataTypes, maxlen);
                }
            }

            // Reached only when the query returns no row; by then the using block has disposed the
            // reader.
            throw new System.Collections.Generic.KeyNotFoundException(
                string.Format(
                    "'{0}' not found in '{1}'.",
                    i_columnName,
                    i_tableName
                )
            );
        }

        public override ICollection<string> ListTables()
        {
            return ListSchemas("Tables");
        }

        public override ICollection<string> ListViews()
        {
            return ListSchemas("Views");
        }

        /// <summary>
        /// Runs one extra query per table to collect its references.
        /// </summary>
        public override IDictionary<string, ICollection<string>> ListTableRefs()
        {
            var retVal = new Dictionary<string, ICollection<string>>();
            foreach (string name in ListTables())
            {
                retVal.Add(name, ListRefs(name));
            }

            return retVal;
        }

        private ICollection<string> ListSchemas(string name)
        {
            using (DbConnection conn = Helper.OpenConnection())
            {
                List<string> retVal = new List<string>();
                conn.Open();
                foreach (DataRow row in conn.GetSchema(name).Rows)
                {
                    // Column 2 of the Tables and Views schema collections is TABLE_NAME, so only
                    // bare names are returned, without schema.
                    retVal.Add((string)row[2]);
                }

                return retVal;
            }
        }

        /// <summary>
        /// Returns the names of the tables that this table's foreign keys point to. The HashSet
        /// removes repeats when several keys point to the same table.
        /// </summary>
        private ICollection<string> ListRefs(string name)
        {
            DbParameter tableNameParm = CreateParameter(SqlParmTableName, name);
            using (DbDataReader r = this.Helper.ExecuteReader(CommandType.Text, SqlCmdGetTableRefs, tableNameParm))
            {
                var retVal = new HashSet<string>();
                while (r.Read())
                {
                    retVal.Add(r.GetString(0));
                }

                return retVal;
            }
        }

        public override System.Type SqlExceptionType
        {
            get
            {
                return typeof(SqlException);
            }
        }

        public override void ClearTable(string tablename)
        {
            // The name is formatted into the statement text, not passed as a parameter, so a
            // non-empty name must match SafeTableName.
            if (!string.IsNullOrEmpty(tablename) && !SafeTableName.IsMatch(tablename))
            {
                throw new System.ArgumentException("Invalid table name.", "tablename");
            }

            Helper.ExecuteNonQuery(CommandType.Text, string.Format(SqlCmdDelete, tablename));
        }

        /// <summary>
        /// Allows only word characters, dots, brackets, #, $ and @. For example, "dbo.[Orders]"
        /// passes, and "Orders; x" fails on its space and semicolon.
        /// </summary>
        private static readonly Regex SafeTableName = new Regex(@"^[\w\.\[\]#$@]+$");

        private const string SqlParmTableName = "@TableName";
        private const string SqlParmColumnName = "@ColumnName";
        private const string SqlCmdTableExists = "SELECT COUNT(*) FROM INFORMATION_SCHEMA.TABLES WHERE TABLE_NAME=@TableName";
        private const string SqlCmdColumnExists = "SELECT COUNT(*) FROM INFORMATION_SCHEMA.COLUMNS WHERE TABLE_NAME=@TableName AND COLUMN_NAME=@ColumnName";
        private const string SqlCmdGetColumnDef = "SELECT DATA_TYPE, CHARACTER_MAXIMUM_LENGTH FROM INFORMATION_SCHEMA.COLUMNS WHERE TABLE_NAME=@TableName AND COLUMN_NAME=@ColumnName";
        private const string SqlCmdGetTableRefs = "SELECT OBJECT_NAME (f.referenced_object_id) AS referenced_object FROM sys.foreign_keys AS f INNER JOIN sys.foreign_key_columns AS fc ON f.object_id = fc.constraint_object_id WHERE f.parent_object_id = OBJECT_ID( @TableName )";
        private const string SqlCmdDelete = "DELETE FROM {0}";
    }
}
