using Selnevel.BRIDEMEX.MC.Commons.DbUtils;
using System;
using System.Collections.Generic;
using System.Configuration;

namespace SQLite2SQLServerGui
{
    /// <summary>
    /// The work of the ProgressBar window, kept out of the window so that it uses no WPF types.
    /// </summary>
    public static class SqlCopy
    {
        /// <summary>
        /// Brings the target's schema to the Manager's definitions (dbdefs/, Commons' Migration), which
        /// also writes its SYS_Versions, then copies the rows of every other table from the source.
        /// i_progress gets the copier's state of every table after each change.
        /// </summary>
        public static void Copy(SqlHelper i_dst, SqlHelper i_src, Action<IDictionary<string, Copier.State>> i_progress)
        {
            new Migration(i_dst).Migrate();
            Copier copier = new Copier(i_src, i_dst);
            copier.Subscript(i_progress);
            copier.Copy();
        }

        /// <summary>
        /// Points the Manager's DefaultConnection at the SQL Server database the data was copied to.
        /// </summary>
        public static void UseSqlServer(string i_exeName, string i_connectionString)
        {
            Configuration config = ConfigurationManager.OpenExeConfiguration(i_exeName);
            ConnectionStringSettings settings = config.ConnectionStrings.ConnectionStrings["DefaultConnection"];
            settings.ConnectionString = i_connectionString;
            settings.ProviderName = "System.Data.SqlClient";
            config.Save();
        }
    }
}
