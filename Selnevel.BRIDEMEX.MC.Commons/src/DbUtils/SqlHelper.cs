/*
 * Runs SQL through a provider-neutral ADO.NET backend reached via a SqlFactory, and adds helpers
 * for tables, views, a versions table and a cache of parameter arrays. Public Execute* members
 * either open their own connection through OpenConnection and release it (readers do so through
 * CommandBehavior.CloseConnection), or run on a caller's connection or transaction and leave it
 * open. Every execution path goes through PrepareCommand, which builds a fresh command and opens
 * the connection if needed. The Do* methods then run it, retry once after reopening a closed
 * connection when no transaction is involved, and detach the parameters afterwards. Schema
 * queries, version bookkeeping and error classification are forwarded to the factory, which
 * receives a back-reference to this helper on construction.
 */
namespace Selnevel.BRIDEMEX.MC.Commons.DbUtils
{
    using Newtonsoft.Json;

    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Data.Common;
    using System.Linq;
    using System.Text;
    using System.Globalization;

    /// <summary>
    /// Apart from Factory, the only state shared between callers is the parameter cache, and that
    /// is guarded by m_lockParmCache.
    /// </summary>
    public class SqlHelper
    {
        /// <summary>
        /// Built with the factory from SqlFactoryFactory.CreateFactory during type initialization,
        /// so if that call throws, the first use of SqlHelper fails with a
        /// TypeInitializationException.
        /// </summary>
        public static readonly SqlHelper Instance = new SqlHelper();

        /// <summary>
        /// The table name is placed inside square brackets and the definition is appended verbatim
        /// after a space.
        /// </summary>
        private const string   SqlCmdCreateTable = "CREATE TABLE [{0}] {1}";

        private const string   SqlCmdDropTable = "DROP TABLE [{0}]";

        private const string   SqlCmdDropView = "DROP VIEW [{0}]";

        /// <summary>
        /// Sentinel meaning "keep the provider's default timeout". PrepareCommand assigns
        /// CommandTimeout only when the value differs from -1, and the ExecuteReader overloads
        /// accept -1 but reject every other value of zero or below.
        /// </summary>
        public const int       DEFALT_COMMAND_TIMEOUT = -1;

        /// <summary>
        /// Backend that creates connections, commands and adapters and answers schema questions. It
        /// is set by the constructor and replaced nowhere in this class.
        /// </summary>
        public SqlFactory      Factory { get; private set; }

        /// <summary>
        /// Held only around a single dictionary read or write, never while a command runs or while
        /// parameters are cloned.
        /// </summary>
        private readonly object m_lockParmCache = new object();

        /// <summary>
        /// store parameters for stored procedures, no need to derive parameters each time.
        /// </summary>
        private readonly Dictionary<string, DbParameter[]> m_parmCache = new Dictionary<string, DbParameter[]>();

        /// <summary>
        /// Uses whatever factory SqlFactoryFactory.CreateFactory returns.
        /// </summary>
        public SqlHelper() : this(SqlFactoryFactory.CreateFactory())
        {

        }

        public SqlHelper(SqlFactory factory)
        {
            this.Factory = factory;
#pragma warning disable S2696 // Instance members should not write to "static" fields
            // Gives the factory a back-reference so it can call into this helper. With a null
            // factory the link is skipped, and any later member that goes through Factory throws
            // NullReferenceException.
            if (null != this.Factory)
            {
                this.Factory.Helper = this;
            }
#pragma warning restore S2696 // Instance members should not write to "static" fields
        }
        public void CreateDatabase()
        {
            this.Factory.CreateDatabase();
        }
        /// <summary>
        /// Each call asks the factory for a new connection built from
        /// SqlConnectionString.ConnectionString, and the caller owns and disposes it.
        /// PrepareCommand opens it later if it is not already open.
        /// </summary>
        public DbConnection OpenConnection()
        {
            return this.Factory.CreateConnection(SqlConnectionString.ConnectionString);
        }
        public bool TableExists(string i_tableName)
        {
            return this.Factory.TableExists(i_tableName);
        }
        public bool ColumnExists(string i_tableName, string i_columnName)
        {
            return this.Factory.ColumnExists(i_tableName, i_columnName);
        }
        /// <summary>
        /// Returns whatever pair the factory reports for the column. What the string and the int
        /// stand for is decided by the factory.
        /// </summary>
        public KeyValuePair<string, int> GetColumnDefinition(string i_tableName, string i_columnName)
        {
            return this.Factory.GetColumnDefinition(i_tableName, i_columnName);
        }
        /// <summary>
        /// For an existing table, i_overwrite drops it first; otherwise the call returns without
        /// changes. Nothing checks whether the existing table matches i_tableDefinition.
        /// </summary>
        public void CreateTable(string i_tableName, string i_tableDefinition, bool i_overwrite)
        {
            if (this.TableExists(i_tableName))
            {
                if (i_overwrite)
                {
                    this.DropTable(i_tableName);
                }
                else
                {
                    return;
                }
            }
            // Example: ("T", "(Id INT)") gives CREATE TABLE [T] (Id INT). The drop and the create
            // each go through ExecuteNonQuery on their own connection, so they do not share a
            // transaction.
            string cmd = String.Format(SqlCmdCreateTable, i_tableName, i_tableDefinition);
            this.ExecuteNonQuery(CommandType.Text, cmd);
        }
        public void CreateTableIfNotExist(string i_tableName, string i_tableDefinition)
        {
            this.CreateTable(i_tableName, i_tableDefinition, false);
        }
        public void ClearTable(string i_tabeName)
        {
            this.Factory.ClearTable(i_tabeName);
        }
        public void ClearTables()
        {
            this.Factory.ClearTables();
        }
        public void DropTable(string i_tableName)
        {
            // A null or empty name throws before any SQL is sent. Any other name is inserted
            // between brackets unchanged.
            if (String.IsNullOrEmpty(i_tableName))
            {
                throw new ArgumentException("empty table name specified.");
            }

            string cmd = String.Format(SqlCmdDropTable, i_tableName);
            this.ExecuteNonQuery(CommandType.Text, cmd);
        }
        public void DropView(string i_viewName)
        {
            if (String.IsNullOrEmpty(i_viewName))
            {
                throw new ArgumentException("empty view name specified.");
            }
            // Uses the same bracketed format as DropTable, on a fresh helper-owned connection.
            string cmd = String.Format(SqlCmdDropView, i_viewName);
            this.ExecuteNonQuery(CommandType.Text, cmd);
        }
        public ICollection<string> ListTables()
        {
            return this.Factory.ListTables();
        }
        public IDictionary<string, ICollection<string>> ListTableRefs()
        {
            return this.Factory.ListTableRefs();
        }
        public ICollection<string> ListViews()
        {
            return this.Factory.ListViews();
        }
        /// <summary>
        /// Drops tables in dependency order. A table is dropped only once no remaining table lists
        /// it as referenced. Example: if A references B, the first pass drops only A and the next
        /// pass drops B. Each key removed from tableRefs no longer contributes its references to
        /// later passes. A table's reference to itself is ignored; tables that reference each other
        /// in a cycle throw InvalidOperationException.
        /// </summary>
        public void DropTables()
        {
            // The loop removes entries from this dictionary, so the factory must return a mutable
            // one. An empty map means the loop never runs.
            IDictionary<string, ICollection<string>> tableRefs = this.ListTableRefs();
            while (tableRefs.Any())
            {
                // A snapshot of the keys, so the foreach below enumerates this set rather than
                // tableRefs, and Remove during the loop does not disturb the enumeration.
                HashSet<string> tables     = new HashSet<string>(tableRefs.Keys);
                // Union of every name referenced by any table still in the map. Names that are not
                // keys, such as tables already dropped, have no effect because only keys are
                // candidates.
                HashSet<string> referenced = tableRefs.Aggregate(
                    new HashSet<string>(), 
                    (h, rs) =>
                    {
                        // Skipping self-references stops a table that points to itself from
                        // blocking its own drop.
                        foreach (string r in rs.Value.Where(n => n != rs.Key))
                        {
                            h.Add(r);
                        }
                        return h;
                    });
                bool dropped = false;
                // Candidates are tables no remaining table points to. Example: keys {A, B, C} with
                // A→B and B→C give {A} on the first pass, {B} on the second and {C} on the third.
                foreach (string t in tables.Except(referenced))
                {
                    this.DropTable(t);
                    tableRefs.Remove(t);
                    dropped = true;
                }
                if (!dropped)
                {
                    throw new InvalidOperationException("remaining tables reference each other and cannot be dropped in order.");
                }
            }
        }
        /// <summary>
        /// Works in repeated passes. Each pass tries every listed view, ignores DbException, and
        /// then lists the views again. It stops when none remain or a pass removes nothing.
        /// Example: with three views where one fails until another is gone, the count goes 3→1 and
        /// the loop continues, then 1→0 and it stops. Views that can never be dropped stay in place
        /// and no exception is raised.
        /// </summary>
        public void DropViews()
        {
            ICollection<string> views = this.ListViews();
            int viewCountBefore;
            do
            {
                viewCountBefore = views.Count;
                foreach (string v in views)
                {
                    try
                    {
                        this.DropView(v);
                    }
                    catch(DbException)
                    {
                        // In case of interdependency among views, try to drop later
                    }
                }
                // The list is read again from the database rather than tracked locally, so the
                // count reflects only what was actually dropped.
                views = this.ListViews();
            } while (views.Count > 0 && views.Count != viewCountBefore); // while any view cannot be dropped or any view left
        }
        /// <summary>
        /// Uses a helper-owned connection, no transaction and the default timeout. The using block
        /// disposes the connection even when the command throws.
        /// </summary>
        public int ExecuteNonQuery(CommandType i_commandType, string i_commandText, params DbParameter[] i_commandParameters)
        {
            using (DbConnection connection = this.OpenConnection())
            {
                return this.DoExecuteNonQuery(connection, null, i_commandType, i_commandText, DEFALT_COMMAND_TIMEOUT, i_commandParameters);
            }
        }

        public async System.Threading.Tasks.Task<int> ExecuteNonQueryAsync(CommandType i_commandType,
            string i_commandText, params DbParameter[] i_commandParameters)
        {
            // The connection is disposed only after the awaited command completes. Opening it is
            // still synchronous.
            using (DbConnection connection = this.OpenConnection())
            {
                return await this.DoExecuteNonQueryAsync(connection, null, i_commandType, i_commandText, DEFALT_COMMAND_TIMEOUT, i_commandParameters);
            }
        }
        public async System.Threading.Tasks.Task<int> ExecuteNonQueryNoParamAsync(CommandType i_commandType,
            string i_commandText)
        {
            // Passes an empty parameter array through the params overload.
            return await this.ExecuteNonQueryAsync(i_commandType, i_commandText);
        }

        /// <summary>
        /// The caller's connection is used and left open. Its ConnectionTimeout value becomes the
        /// command timeout, so a connection timeout of 15 also gives the command 15. Text that is
        /// only whitespace is rejected.
        /// </summary>
        public async System.Threading.Tasks.Task<int> ExecuteNonQueryAsync(DbConnection i_connection, CommandType i_commandType, string i_commandText, params DbParameter[] i_commandParameters)
        {
            if (null == i_connection || String.IsNullOrWhiteSpace(i_commandText))
            {
                throw new ArgumentException("null connection or empty command (" + i_commandText + ") specified.");
            }
            return await this.DoExecuteNonQueryAsync(i_connection, null, i_commandType, i_commandText, i_connection.ConnectionTimeout, i_commandParameters);
        }

        /// <summary>
        /// Runs on the transaction's connection with the default timeout. Commit, rollback and
        /// disposal stay with the caller, and no reconnect retry happens on this path.
        /// </summary>
        public async System.Threading.Tasks.Task<int> ExecuteNonQueryAsync(DbTransaction i_transaction, CommandType i_commandType, string i_commandText, params DbParameter[] i_commandParameters)
        {
            if (null == i_transaction || String.IsNullOrWhiteSpace(i_commandText))
            {
                throw new ArgumentException("null transaction or empty command (" + i_commandText + ") specified.");
            }
            return await this.DoExecuteNonQueryAsync(i_transaction.Connection, i_transaction, i_commandType, i_commandText, DEFALT_COMMAND_TIMEOUT, i_commandParameters);
        }

        /// <summary>
        /// The connection is not disposed here. The reader is opened with
        /// CommandBehavior.CloseConnection, so closing or disposing the returned reader closes the
        /// connection. If preparing or executing fails, the connection is closed before the
        /// exception is rethrown. The timeout must be -1 or positive: 0 or -5 throw, and 30 is
        /// applied.
        /// </summary>
        public async System.Threading.Tasks.Task<DbDataReader> ExecuteReaderAsync(CommandType i_commandType, string i_commandText, int i_timeout, params DbParameter[] i_commandParameters)
        {
            if (String.IsNullOrWhiteSpace(i_commandText) || (DEFALT_COMMAND_TIMEOUT != i_timeout && i_timeout <= 0))
            {
                throw new ArgumentException($"empty command or invalid timeout value ({i_timeout}) specified");
            }
            DbConnection connection = this.OpenConnection();
            try
            {
                return await this.DoExecuteReaderAsync(connection, null, i_commandType, i_commandText, i_timeout, i_commandParameters);
            }
            catch
            {
                connection.Close();
                throw;
            }
        }
        public async System.Threading.Tasks.Task<DbDataReader> ExecuteReaderAsync(CommandType i_commandType, string i_commandText, params DbParameter[] i_commandParameters)
        {
            // Delegates with the -1 sentinel, so the provider default timeout applies.
            return await this.ExecuteReaderAsync(i_commandType, i_commandText, DEFALT_COMMAND_TIMEOUT, i_commandParameters);
        }
        /// <summary>
        /// This reader uses CommandBehavior.Default, so closing it leaves the transaction's
        /// connection open for later commands.
        /// </summary>
        public async System.Threading.Tasks.Task<DbDataReader> ExecuteReaderAsync(DbTransaction i_transaction, CommandType i_commandType, string i_commandText, params DbParameter[] i_commandParameters)
        {
            if (null == i_transaction || String.IsNullOrWhiteSpace(i_commandText))
            {
                throw new ArgumentException("null transaction or empty command (" + i_commandText + ") specified.");
            }
            return await this.DoExecuteReaderAsync(i_transaction.Connection, i_transaction, i_commandType, i_commandText, DEFALT_COMMAND_TIMEOUT, i_commandParameters);
        }

        /// <summary>
        /// The scalar value is fully read before the using block disposes the helper-owned
        /// connection.
        /// </summary>
        public async System.Threading.Tasks.Task<object> ExecuteScalarAsync(CommandType i_commandType, string i_commandText, params DbParameter[] i_commandParameters)
        {
            if (String.IsNullOrWhiteSpace(i_commandText))
            {
                throw new ArgumentException("empty command specified.");
            }
            using (DbConnection connection = this.OpenConnection())
            {
                return await this.DoExecuteScalarAsync(connection, i_commandType, i_commandText, DEFALT_COMMAND_TIMEOUT, i_commandParameters);
            }
        }

        /// <summary>
        /// As with the connection overload of ExecuteNonQueryAsync, the connection stays open and
        /// its ConnectionTimeout is used as the command timeout.
        /// </summary>
        public async System.Threading.Tasks.Task<object> ExecuteScalarAsync(DbConnection i_connection, CommandType i_commandType, string i_commandText, params DbParameter[] i_commandParameters)
        {
            if (null == i_connection || String.IsNullOrWhiteSpace(i_commandText))
            {
                throw new ArgumentException("null connection or empty command (" + i_commandText + ") specified.");
            }
            return await this.DoExecuteScalarAsync(i_connection, i_commandType, i_commandText, i_connection.ConnectionTimeout, i_commandParameters);
        }

        public async System.Threading.Tasks.Task<object> ExecuteScalarAsync(DbTransaction i_transaction, CommandType i_commandType, string i_commandText, params DbParameter[] i_commandParameters)
        {
            if (null == i_transaction || String.IsNullOrWhiteSpace(i_commandText))
            {
                throw new ArgumentException("null transaction or empty command (" + i_commandText + ") specified.");
            }
            // Unlike the transaction overloads for non-queries and readers, this one passes the
            // connection's ConnectionTimeout instead of the -1 sentinel.
            return await this.DoExecuteScalarAsync(i_transaction.Connection, i_transaction, i_commandType, i_commandText, i_transaction.Connection.ConnectionTimeout, i_commandParameters);
        }

        /// <summary>
        /// Retry rule shared by all Do* methods. On a DbException, if there is no transaction and
        /// the connection has ended up Closed, the factory reopens it and the same command runs
        /// once more, and a second failure propagates. With a transaction there is no retry,
        /// because a reopened connection would not carry that transaction. Exceptions other than
        /// DbException propagate at once.
        /// </summary>
        private async System.Threading.Tasks.Task<int> DoExecuteNonQueryAsync(DbConnection i_connection, DbTransaction i_transaction,
            CommandType i_commandType, string i_commandText, int i_commandTimeout, params DbParameter[] i_commandParameters)
        {
            DbCommand cmd = this.PrepareCommand(i_connection, i_transaction, i_commandType, i_commandText, i_commandTimeout,
                i_commandParameters);
            try
            {
                return await cmd.ExecuteNonQueryAsync();
            }
            catch (DbException)
            {
                // The state is checked after the failure. A connection that dropped during the
                // call gets one reopen and retry, while a failure with the connection still open,
                // such as a constraint violation, is rethrown.
                if (null == i_transaction && ConnectionState.Closed == i_connection.State)
                {
                    this.ReOpenConnection(i_connection);
                    return await cmd.ExecuteNonQueryAsync();
                }
                throw;
            }
            finally
            {
                // Detaches the parameters whatever the outcome, so the same DbParameter objects
                // can be added to another command later. Providers such as SqlClient refuse a
                // parameter that another command's collection still owns.
                cmd.Parameters.Clear();
            }
        }

        /// <summary>
        /// CloseConnection is requested only when there is no transaction. A reader on a
        /// helper-owned connection therefore releases it when closed, while a transaction's
        /// connection stays open.
        /// </summary>
        private async System.Threading.Tasks.Task<DbDataReader> DoExecuteReaderAsync(DbConnection i_connection, DbTransaction i_transaction,
            CommandType i_commandType, string i_commandText, int i_commandTimeout, params DbParameter[] i_commandParameters)
        {
            DbCommand cmd = this.PrepareCommand(i_connection, i_transaction, i_commandType, i_commandText, i_commandTimeout,
                    i_commandParameters);
            try
            {
                return await cmd.ExecuteReaderAsync(null == i_transaction ? CommandBehavior.CloseConnection : CommandBehavior.Default);
            }
            catch (DbException)
            {
                if (null == i_transaction && ConnectionState.Closed == i_connection.State)
                {
                    this.ReOpenConnection(i_connection);

                    // This branch is reached only without a transaction, so CloseConnection
                    // matches the first attempt.
                    return await cmd.ExecuteReaderAsync(CommandBehavior.CloseConnection);
                }
                throw;
            }
            finally
            {
                cmd.Parameters.Clear();
            }
        }

        private async System.Threading.Tasks.Task<object> DoExecuteScalarAsync(DbConnection i_connection, CommandType i_commandType,
            string i_commandText, int i_commandTimeout, params DbParameter[] i_commandParameters)
        {
            // Supplies a null transaction, which makes the reconnect retry possible.
            return await this.DoExecuteScalarAsync(i_connection, null, i_commandType, i_commandText, i_commandTimeout, i_commandParameters);
        }

        private async System.Threading.Tasks.Task<object> DoExecuteScalarAsync(DbConnection i_connection, DbTransaction i_transaction,
            CommandType i_commandType, string i_commandText, int i_commandTimeout, params DbParameter[] i_commandParameters)
        {
            DbCommand cmd = this.PrepareCommand(i_connection, i_transaction, i_commandType, i_commandText, i_commandTimeout,
                i_commandParameters);
            try
            {
                return await cmd.ExecuteScalarAsync();
            }
            catch (DbException)
            {
                if (null == i_transaction && ConnectionState.Closed == i_connection.State)
                {
                    this.ReOpenConnection(i_connection);
                    return await cmd.ExecuteScalarAsync();
                }
                throw;
            }
            finally
            {
                cmd.Parameters.Clear();
            }
        }

        public int ExecuteNonQueryNoParam(CommandType i_commandType, string i_commandText)
        {
            // Synchronous counterpart of ExecuteNonQueryNoParamAsync, which passes an empty
            // parameter array.
            return this.ExecuteNonQuery(i_commandType, i_commandText);
        }

        /// <summary>
        /// All version-table work is done by the factory, and these members only forward to it.
        /// </summary>
        public int CreateVersionsTableIfNotExists()
        {
            return this.Factory.CreateVersionsIfNotExists();
        }
        public IDictionary<string, int> GetVersions()
        {
            return this.Factory.GetVersions();
        }
        public void AddVersions(IDictionary<string, int> versions)
        {
            this.Factory.AddVersions(versions);
        }
        public void DeleteVersions()
        {
            this.Factory.DeleteVersions();
        }
        public int DropVersionsTable()
        {
            return this.Factory.DropVersions();
        }

        /// <summary>
        /// Uses the caller's connection, leaves it open and takes its ConnectionTimeout as the
        /// command timeout. The text is checked with IsNullOrEmpty, so whitespace-only text reaches
        /// the provider, whereas the async overloads reject it.
        /// </summary>
        public int ExecuteNonQuery(DbConnection i_connection, CommandType i_commandType, string i_commandText, params DbParameter[] i_commandParameters)
        {
            if (null == i_connection || String.IsNullOrEmpty(i_commandText))
            {
                throw new ArgumentException("null connection or empty command (" + i_commandText + ") specified.");
            }
            return this.DoExecuteNonQuery(i_connection, null, i_commandType, i_commandText, i_connection.ConnectionTimeout, i_commandParameters);
        }

        public int ExecuteNonQuery(DbTransaction i_transaction, CommandType i_commandType, string i_commandText, params DbParameter[] i_commandParameters)
        {
            if (null == i_transaction || String.IsNullOrEmpty(i_commandText))
            {
                throw new ArgumentException("null transaction or empty command (" + i_commandText + ") specified.");
            }
            // Runs on the transaction's connection with the default timeout, and nothing is
            // committed or disposed here.
            return this.DoExecuteNonQuery(i_transaction.Connection, i_transaction, i_commandType, i_commandText, DEFALT_COMMAND_TIMEOUT, i_commandParameters);
        }

        /// <summary>
        /// Same ownership rules as the async version. The returned reader closes the helper-owned
        /// connection, and on failure the connection is closed before rethrowing. Timeout -1 keeps
        /// the default, and other values must be positive.
        /// </summary>
        public DbDataReader ExecuteReader(CommandType i_commandType, string i_commandText, int i_timeout, params DbParameter[] i_commandParameters)
        {
            if (String.IsNullOrEmpty(i_commandText) || (DEFALT_COMMAND_TIMEOUT != i_timeout && i_timeout <= 0))
            {
                throw new ArgumentException($"empty command or invalid timeout value ({i_timeout}) specified");
            }
            DbConnection connection = this.OpenConnection();
            try
            {
                return this.DoExecuteReader(connection, null, i_commandType, i_commandText, i_timeout, i_commandParameters);
            }
            catch
            {
                connection.Close();
                throw;
            }
        }
        public DbDataReader ExecuteReader(CommandType i_commandType, string i_commandText, params DbParameter[] i_commandParameters)
        {
            return this.ExecuteReader(i_commandType, i_commandText, DEFALT_COMMAND_TIMEOUT, i_commandParameters);
        }
        /// <summary>
        /// A reader inside a transaction leaves the connection open when closed, so further
        /// commands in the same transaction can run after it.
        /// </summary>
        public DbDataReader ExecuteReader(DbTransaction i_transaction, CommandType i_commandType, string i_commandText, params DbParameter[] i_commandParameters)
        {
            if (null == i_transaction || String.IsNullOrEmpty(i_commandText))
            {
                throw new ArgumentException("null transaction or empty command (" + i_commandText + ") specified.");
            }
            return this.DoExecuteReader(i_transaction.Connection, i_transaction, i_commandType, i_commandText, DEFALT_COMMAND_TIMEOUT, i_commandParameters);
        }
        public object ExecuteScalar(CommandType i_commandType, string i_commandText, params DbParameter[] i_commandParameters)
        {
            if (String.IsNullOrEmpty(i_commandText))
            {
                throw new ArgumentException("empty command specified.");
            }
            // The scalar value is fully read before the connection is disposed, so nothing
            // returned depends on it.
            using (DbConnection connection = this.OpenConnection())
            {
                return this.DoExecuteScalar(connection, i_commandType, i_commandText, DEFALT_COMMAND_TIMEOUT, i_commandParameters);
            }
        }
        /// <summary>
        /// The caller's connection is left open, and its ConnectionTimeout is used as the command
        /// timeout.
        /// </summary>
        public object ExecuteScalar(DbConnection i_connection, CommandType i_commandType, string i_commandText, params DbParameter[] i_commandParameters)
        {
            if (null == i_connection || String.IsNullOrEmpty(i_commandText))
            {
                throw new ArgumentException("null connection or empty command (" + i_commandText + ") specified.");
            }
            return this.DoExecuteScalar(i_connection, i_commandType, i_commandText, i_connection.ConnectionTimeout, i_commandParameters);
        }
        public object ExecuteScalar(DbTransaction i_transaction, CommandType i_commandType, string i_commandText, params DbParameter[] i_commandParameters)
        {
            if (null == i_transaction || String.IsNullOrEmpty(i_commandText))
            {
                throw new ArgumentException("null transaction or empty command (" + i_commandText + ") specified.");
            }
            // Like ExecuteScalarAsync with a transaction, this uses the connection's
            // ConnectionTimeout rather than the default sentinel.
            return this.DoExecuteScalar(i_transaction.Connection, i_transaction, i_commandType, i_commandText, i_transaction.Connection.ConnectionTimeout, i_commandParameters);
        }
        /// <summary>
        /// i_start is the zero-based index of the first row copied and i_count is the most rows
        /// copied. For example, start 20 and count 10 put rows 20 to 29 of the result into the
        /// table named i_tableName. A count of 0 tells the adapter to take every row after the
        /// start, and negative values throw.
        /// </summary>
        public DataSet Fill(CommandType i_commandType, string i_commandText, int i_start, int i_count, string i_tableName,
            params DbParameter[] i_commandParameters)
        {
            if (String.IsNullOrEmpty(i_commandText) || String.IsNullOrEmpty(i_tableName))
            {
                throw new ArgumentException("empty command (" + i_commandText + ") or empty table name (" + i_tableName + ") specified.");
            }
            if (0 > i_start || 0 > i_count)
            {
                throw new ArgumentOutOfRangeException($"invalid start ({i_start}) or count ({i_count}) specified.");
            }
            using (DbConnection connection = this.OpenConnection())
            {
                DbCommand cmd = this.PrepareCommand(connection, null, i_commandType, i_commandText, DEFALT_COMMAND_TIMEOUT,
                    i_commandParameters);
                // The adapter comes from the factory so it matches the provider. It runs the
                // command already prepared and opened above, and this path has no reconnect retry.
                DbDataAdapter ada = this.Factory.CreateDataAdapter(cmd);
                // The locale follows the calling thread's culture, which drives culture-sensitive
                // DataSet behaviour such as string comparison and sorting.
                var ds = new DataSet {Locale = System.Threading.Thread.CurrentThread.CurrentCulture};
                ada.Fill(ds, i_start, i_count, i_tableName);
                // Detaches the parameters so the same objects can be attached to another command.
                cmd.Parameters.Clear();
                return ds;
            }
        }
        
        // Parameter caching

        /// <summary>
        /// add parameter array to cache
        /// </summary>
        /// <param name="i_cacheKey">A key to lookup parameters </param>
        /// <param name="i_commandParameters">Array of DbParameters to be cached </param>
        public void CacheParameters(string i_cacheKey, params DbParameter[] i_commandParameters)
        {
            // Null or empty keys and null or empty arrays throw, so every cached entry holds at
            // least one parameter.
            if (String.IsNullOrEmpty(i_cacheKey) || null == i_commandParameters || 0 == i_commandParameters.Length)
            {
                throw new ArgumentException("empy cache key (" + i_cacheKey + ") or empty command parameters specified.");
            }
            lock (this.m_lockParmCache)
            {
                // Assigning through the indexer replaces any earlier array stored under the same
                // key. The caller's array reference is stored as is, not copied.
                this.m_parmCache[i_cacheKey] = i_commandParameters;
            }
        }
        /// <summary>
        /// Retrieve cached parameters
        /// </summary>
        /// <param name="i_cacheKey">key used to lookup parameters </param>
        /// <returns>Cached DbParameters array </returns>
        public DbParameter[] GetCachedParameters(string i_cacheKey)
        {
            if (String.IsNullOrEmpty(i_cacheKey))
            {
                throw new ArgumentException("empty cache key specified");
            }
            DbParameter[] cachedParms;
            lock (this.m_lockParmCache)
            {
                // For a missing key TryGetValue leaves cachedParms null, and the method then
                // returns null.
                this.m_parmCache.TryGetValue(i_cacheKey, out cachedParms);
            }

            // Each call returns a new array. Parameters that implement ICloneable are cloned, so
            // callers can set values and attach them to a command without touching the cached
            // originals. Any others are the cached instances themselves. Cloning runs after the
            // lock has been released.
            return cachedParms?.Select(p => p is ICloneable c ? (DbParameter)c.Clone() : p).ToArray();
        }

        // Execution functions
        /// <summary>
        /// Execute a dynamic SQL
        /// </summary>
        /// <param name="i_connection">Connection used to execute the query </param>
        /// <param name="i_transaction">Transaction used to execute the query, can be null </param>
        /// <param name="i_commandType">One of CommandType enumeration types </param>
        /// <param name="i_commandText">SQL Text to be executed </param>
        /// <param name="i_commandTimeout">Optional Command timeout </param>
        /// <param name="i_commandParameters">Array of DbParameters to be associated w/ the command </param>
        /// <returns>Number of rows affected </returns>
        private int DoExecuteNonQuery(DbConnection i_connection, DbTransaction i_transaction, CommandType i_commandType,
            string i_commandText, int i_commandTimeout, params DbParameter[] i_commandParameters)
        {
            DbCommand cmd = this.PrepareCommand(i_connection, i_transaction, i_commandType, i_commandText, i_commandTimeout,
                i_commandParameters);
            try
            {
                int retVal = cmd.ExecuteNonQuery();
                return retVal;
            }
            catch(DbException)
            {
                // As in the async path, a DbException with the connection now Closed and no
                // transaction leads to one reopen and one more run. A failure with the connection
                // still open is rethrown.
                if (null == i_transaction && ConnectionState.Closed == i_connection.State)
                {
                    this.ReOpenConnection(i_connection);
                    int retVal = cmd.ExecuteNonQuery();
                    return retVal;
                }
                throw;
            }
            finally
            {
                cmd.Parameters.Clear();
            }
        }

        /// <summary>
        /// Execute a command that returns a DbDataReader
        /// </summary>
        /// <param name="i_connection">Connection used to execute the query </param>
        /// <param name="i_transaction">Transaction used to execute the query, can be null </param>
        /// <param name="i_commandType">One of CommandType enumeration types </param>
        /// <param name="i_commandText">SQL Text to be executed </param>
        /// <param name="i_commandTimeout">Optional Command timeout </param>
        /// <param name="i_commandParameters">Array of DbParameters to be associated w/ the command </param>
        /// <returns>DbDataReader containing the results of the query </returns>
        private DbDataReader DoExecuteReader(DbConnection i_connection, DbTransaction i_transaction, CommandType i_commandType,
            string i_commandText, int i_commandTimeout, params DbParameter[] i_commandParameters)
        {
            DbCommand cmd = this.PrepareCommand(i_connection, i_transaction, i_commandType, i_commandText, i_commandTimeout,
                i_commandParameters);
            try
            {
                DbDataReader reader;
                // Inside a transaction the reader must not close the shared connection. Without
                // one, closing the reader releases the helper-owned connection.
                if (null != i_transaction)
                {
                    reader = cmd.ExecuteReader();
                }
                else
                {
                    reader = cmd.ExecuteReader(CommandBehavior.CloseConnection);
                }
                return reader;
            }
            catch(DbException)
            {
                if (null == i_transaction && ConnectionState.Closed == i_connection.State)
                {
                    this.ReOpenConnection(i_connection);
                    DbDataReader reader = cmd.ExecuteReader(CommandBehavior.CloseConnection);
                    return reader;
                }
                else
                {
                    throw;
                }
            }
            finally
            {
                cmd.Parameters.Clear();
            }
        }

        /// <summary>
        /// Lets callers classify a DbException without knowing the provider, using the factory's
        /// rule.
        /// </summary>
        public bool IsCheckContraintError(DbException i_exception)
        {
            return this.Factory.IsCheckContraintError(i_exception);
        }

        /// <summary>
        /// Same as IsCheckContraintError, for unique-constraint violations.
        /// </summary>
        public bool IsUniqueContraintError(DbException i_exception)
        {
            return this.Factory.IsUniqueContraintError(i_exception);
        }

        /// <summary>
        /// Execute a dynamic SQL that will return a resultset
        /// </summary>
        /// <param name="i_connection">connection used to execute the non-query </param>
        /// <param name="i_commandType">One of CommandType enumeration type </param>
        /// <param name="i_commandText">SQL Command to be executed </param>
        /// <param name="i_commandTimeout">Optional command timeout </param>
        /// <param name="i_commandParameters">Array of DbParameters to be associated w/ the command </param>
        /// <returns>1st row of 1st column of resultset </returns>
        private object DoExecuteScalar(DbConnection i_connection, CommandType i_commandType, string i_commandText,
            int i_commandTimeout, params DbParameter[] i_commandParameters)
        {
            return this.DoExecuteScalar(i_connection, null, i_commandType, i_commandText, i_commandTimeout, i_commandParameters);
        }
        private object DoExecuteScalar(DbConnection i_connection, DbTransaction i_transaction, CommandType i_commandType, string i_commandText,
            int i_commandTimeout, params DbParameter[] i_commandParameters)
        {
            DbCommand cmd = this.PrepareCommand(i_connection, i_transaction, i_commandType, i_commandText, i_commandTimeout,
                i_commandParameters);
            try
            {
                object retVal = cmd.ExecuteScalar();
                return retVal;
            }
            catch(DbException)
            {
                // Only a closed connection outside a transaction gets one reopen and retry, and
                // every other DbException is rethrown.
                if (null == i_transaction && ConnectionState.Closed == i_connection.State)
                {
                    this.ReOpenConnection(i_connection);
                    object retVal = cmd.ExecuteScalar();
                    return retVal;
                }
                else
                {
                    throw;
                }
            }
            finally
            {
                cmd.Parameters.Clear();
            }
        }

        /// <summary>
        /// re-open the given connection.
        /// </summary>
        /// <param name="i_connection">the connection to re-open</param>
        private void ReOpenConnection(DbConnection i_connection)
        {
            // Reopening is provider-specific and is left to the factory. The caller then runs the
            // same command object again.
            this.Factory.ReOpenConnection(i_connection);
        }

        /// <summary>
        /// Prepare a command for execution
        /// </summary>
        /// <param name="i_conn">DbConnection used to execute the command</param>
        /// <param name="i_trans">DbTransaction object, can be null</param>
        /// <param name="i_commandType">Command type, can be Text, StoredProcedure, etc..</param>
        /// <param name="i_commandText">SQL statement, can be a sql text, table name or stored procedure name</param>
        /// <param name="i_commandTimeout">Optional command timeout</param>
        /// <param name="i_cmdParms">DbParameters for the command, can be null</param>
        private DbCommand PrepareCommand(DbConnection i_conn, DbTransaction i_trans, CommandType i_commandType,
                                         string i_commandText, int i_commandTimeout, DbParameter[] i_cmdParms)
        {
            // A fresh command for each call, so nothing is reused between executions.
            DbCommand cmd = this.Factory.CreateCommand();

            // The value -1 keeps the provider's default. Any other value, including 0, is assigned
            // as given.
            if (DEFALT_COMMAND_TIMEOUT != i_commandTimeout)
            {
                cmd.CommandTimeout = i_commandTimeout;
            }

            // Any state other than Open leads to Open, which covers new connections from
            // OpenConnection as well as caller connections passed in closed.
            if (ConnectionState.Open != i_conn.State)
            {
                i_conn.Open();
            }

            cmd.Connection  = i_conn;
            cmd.CommandText = i_commandText;
            // The transaction may be null. When one is given, it has to belong to i_conn.
            cmd.Transaction = i_trans;
            cmd.CommandType = i_commandType;
            cmd.Parameters.Clear();
            // A null array adds no parameters. The params overloads pass an empty array when no
            // parameters are given.
            if (null != i_cmdParms)
            {
                cmd.Parameters.AddRange(i_cmdParms);
            }
            return cmd;
        }

        /// <summary>
        /// Reads the reader to its end and returns a JSON array with one object per row, mapping
        /// each column name to its value. For example, two rows give
        /// [{"Id":1,"Name":"a"},{"Id":2,"Name":"b"}], and no rows give []. The reader is not closed
        /// here.
        /// </summary>
        public string SerializeDataReader(IDataReader reader)
        {
            var sb = new StringBuilder();
            using (var w = new JsonTextWriter(new System.IO.StringWriter(sb)))
            {
                w.WriteStartArray();
                
                while (reader.Read())
                {
                    w.WriteStartObject();
                    
                    for (int i = 0, n = reader.FieldCount; i < n; ++i)
                    {
                        // Columns whose provider type name ends in "binary" after lower-casing,
                        // such as varbinary or binary, are left out of every row object.
                        if (!reader.GetDataTypeName(i).ToLower(CultureInfo.InvariantCulture).EndsWith("binary"))
                        {
                            // If the result has duplicate column names, the same object gets
                            // duplicate property names.
                            w.WritePropertyName(reader.GetName(i));
                            w.WriteValue(reader[i]);
                        }
                    }
                    w.WriteEndObject();
                }
                
                w.WriteEndArray();
            }
            
            return sb.ToString();
        }

        /// <summary>
        /// The provider label reported by the factory.
        /// </summary>
        public string TypeOfDB
        {
            get { return this.Factory.TypeOfDB; }
        }
    }
}
