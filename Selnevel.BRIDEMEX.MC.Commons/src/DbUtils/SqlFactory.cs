/*
 * Abstract base for database-specific factories. Subclasses supply connections, commands,
 * parameters, constraint-error checks, schema queries and table clearing. The base implements the
 * SYS_Versions table, which stores name/version rows, and dependency-ordered clearing, on top of
 * Helper.
 */
using NLog;
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;

namespace Selnevel.BRIDEMEX.MC.Commons.DbUtils {

  public abstract class SqlFactory {

    /// <summary>
    /// The setter is internal. The virtual version methods call through Helper, so it must be
    /// assigned before they are used.
    /// </summary>
    public SqlHelper Helper { get; internal set; }

    private const string _sqlParamsName = "@Name";
    private const string _sqlParamsVersion = "@Version";

    /// <summary>
    /// Name is the primary key, so inserting a name that is already stored fails. Version defaults
    /// to 0.
    /// </summary>
    private const string _queryCreateVersions = "CREATE TABLE [SYS_Versions]" +
               " ( [Name] nvarchar(50) NOT NULL PRIMARY KEY," +
                 " [Version] int NOT NULL DEFAULT 0," +
                 " CONSTRAINT [UNIQ_SYS_Versions_Name] UNIQUE ([Name])" +
               " )";
    private const string _queryGetVersions = "SELECT Name, Version FROM [SYS_Versions]";
    private const string _queryInsertVersion =
        "INSERT INTO [SYS_Versions] (Name, Version) VALUES ( @Name, @Version)";
    private const string _queryDropVersions = "DROP TABLE [SYS_Versions]";

    public abstract DbConnection CreateConnection(string connectionString);
    public abstract DbParameter CreateParameter(string name, object value);
    public abstract DbDataAdapter CreateDataAdapter(DbCommand cmd);
    public abstract DbCommand CreateCommand();
    public abstract bool IsCheckContraintError(DbException exception);
    public abstract bool IsUniqueContraintError(DbException exception);

    public abstract void ReOpenConnection(DbConnection connection);

    public abstract bool TableExists(string tablename);
    public abstract bool ColumnExists(string tablename, string columnname);
    public abstract KeyValuePair<string, int> GetColumnDefinition(string i_tableName, string i_columnName);

    public abstract ICollection<string> ListTables();
    public abstract ICollection<string> ListViews();
    public abstract IDictionary<string, ICollection<string>> ListTableRefs();

    /// <summary>
    /// Returns the result of the CREATE statement when the table was created, or 0 when it already
    /// existed.
    /// </summary>
    public virtual int CreateVersionsIfNotExists() {
      if (!TableExists("SYS_Versions"))
        return Helper.ExecuteNonQueryNoParam(
          System.Data.CommandType.Text, _queryCreateVersions);
      return 0;
    }

    /// <summary>
    /// Column 0 is read as the string name and column 1 as the int version. The primary key keeps
    /// names unique, so Add does not meet duplicates.
    /// </summary>
    public virtual IDictionary<string, int> GetVersions() {
      var versions = new Dictionary<string, int>();
      using (var reader = Helper.ExecuteReader(System.Data.CommandType.Text, _queryGetVersions))
        while (reader.Read())
          versions.Add(reader.GetString(0), reader.GetInt32(1));
      return versions;
    }

    /// <summary>
    /// Runs one INSERT per entry, each with new parameter objects. Names already stored break the
    /// key, so stored rows are deleted first, as Migration.WriteVersions does.
    /// </summary>
    public virtual void AddVersions(IDictionary<string, int> versions) {
      foreach (var version in versions) {
        var pName = CreateParameter(_sqlParamsName, version.Key);
        var pVersion = CreateParameter(_sqlParamsVersion, version.Value);
        Helper.ExecuteNonQuery(
          System.Data.CommandType.Text, _queryInsertVersion, pName, pVersion);
      }
    }

    /// <summary>
    /// Removes the rows through the subclass's ClearTable but keeps the table; DropVersions removes
    /// the table itself.
    /// </summary>
    public virtual void DeleteVersions() {
      ClearTable("SYS_Versions");
    }

    public virtual int DropVersions() {
      return Helper.ExecuteNonQueryNoParam(System.Data.CommandType.Text, _queryDropVersions);
    }

    public abstract void ClearTable(string tablename);
    public virtual void CreateDatabase() { }

    /// <summary>
    /// Clears tables that no remaining table references first, so foreign keys are never violated.
    /// A table's reference to itself is ignored; a cycle of tables leaves no candidate and an
    /// InvalidOperationException is thrown.
    /// </summary>
    public void ClearTables() {
      var tableRefs = ListTableRefs();
      while (tableRefs.Any()) {
        var tables = tableRefs.Keys;
        // For example, with Orders → {Customers} and Customers → {}, Customers is referenced, so
        // Orders is cleared in the first pass and Customers in the second.
        var referencedTables = tableRefs
          .Aggregate(new List<string>(), (list, r) => { list.AddRange(r.Value.Where(t => t != r.Key)); return list; })
          .Distinct();
        // ToList fixes the candidates before the loop removes entries from tableRefs, whose live
        // Keys collection would otherwise change during enumeration.
        var candidates = tables.Except(referencedTables).ToList();
        if (candidates.Count == 0)
          throw new InvalidOperationException("Remaining tables reference each other in a cycle and cannot be cleared in order.");
        foreach (var nonReferencingTable in candidates) {
          ClearTable(nonReferencingTable);
          tableRefs.Remove(nonReferencingTable);
        }
      }
    }

    public abstract Type SqlExceptionType { get; }
    public abstract string TypeOfDB { get; }

  }
}
