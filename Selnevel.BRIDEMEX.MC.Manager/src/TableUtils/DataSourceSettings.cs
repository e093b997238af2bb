using System;
using Selnevel.BRIDEMEX.MC.Commons.DbUtils;

namespace Selnevel.BRIDEMEX.MC.Manager.TableUtils
{
    /// <summary>
    /// Abstract DataSource Settings.
    /// </summary>
    public abstract class DataSourceSettings
    {
        /// <summary>
        /// Method called when table query since type of result will only known in sub-class of <see cref="DataSourceSettings" />.
        /// </summary>
        public Func<Query, TableQueryResult> From { get; protected set; }

        /// <summary>
        /// Method called when exporting table since type of result will only known in sub-class of <see cref="DataSourceSettings" />.
        /// </summary>
        public Func<Query, ExportAs, TableExportResult> ExportFrom { get; protected set; }
    }

    /// <summary>
    /// Wrapper of data source query method and export method.
    /// </summary>
    /// <typeparam name="TMODEL">Model of table view. Please use View Model instead of Entity Model.</typeparam>
    public class DataSourceSettings<TMODEL> : DataSourceSettings
    {
        /// <summary>
        /// Initiate data source settings.
        /// </summary>
        /// <param name="From">Method used to query model list used for displaying table data</param>
        /// <param name="ExportFrom">Method used to query and save model list to file stream.</param>
        public DataSourceSettings(Func<Query, TableQueryResult<TMODEL>> From, Func<Query, ExportAs, TableExportResult> ExportFrom)
        {
            // The typed delegate is stored in the untyped property; this relies on
            // TableQueryResult<TMODEL> being a TableQueryResult, so callers of the base class get
            // results without knowing TMODEL.
            this.From = From;
            this.ExportFrom = ExportFrom;
        }
    }
}
