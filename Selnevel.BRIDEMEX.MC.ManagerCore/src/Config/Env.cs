using System.Collections.Generic;
using Selnevel.BRIDEMEX.MC.Commons.DbUtils;

namespace Selnevel.BRIDEMEX.MC.Config
{
    /// <summary>
    /// The settings the database migration runs with: "databaseType" is the type of the
    /// DefaultConnection database ("sqlite" or SQL Server's).
    /// </summary>
    public static class Env
    {
        public static IDictionary<string, string> MigratorConf { get; } = new Dictionary<string, string>
        {
            ["databaseType"] = SqlHelper.Instance.TypeOfDB
        };
    }
}
