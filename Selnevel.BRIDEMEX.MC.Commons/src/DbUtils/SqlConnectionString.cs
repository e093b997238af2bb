/*
 * Reads the "DefaultConnection" connection string and provider name once, when the type is first
 * used. Both stay null when the entry is missing or the configuration throws
 * ConfigurationErrorsException.
 */
using System.Configuration;
using System;

namespace Selnevel.BRIDEMEX.MC.Commons.DbUtils {
  public static class SqlConnectionString {

    const string DefaultConnectionName = "DefaultConnection";

    public static readonly string ConnectionString;

    public static readonly string ProviderName;

    static SqlConnectionString() {
      try {
        var connectionString =
          ConfigurationManager.ConnectionStrings[DefaultConnectionName];
        if (connectionString != null) {
          ConnectionString = connectionString.ConnectionString;
          ProviderName = connectionString.ProviderName;
        }
      } catch (ConfigurationErrorsException) {
        ConnectionString = null;
      }
    }

    public static String InstanceName {
      get {
        // Dots are removed, so "System.Data.SqlClient" becomes "SystemDataSqlClient";
        // SqlFactoryFactory uses this name to select a factory.
        return SqlConnectionString.ProviderName.Replace(".", "");
      }
    }
  }

}
