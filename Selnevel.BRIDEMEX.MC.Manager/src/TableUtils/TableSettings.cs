/*
 * Typed table configuration that ties column definitions to a query source and to file export.
 * DataFrom stores two delegates: one runs a query, and the other runs the same query and pipes the
 * rows through an exporter built by CreateExporter. Both delegates first apply the default sort
 * and then attach the configured query selectors. Column builds a column from a property
 * expression, deriving its JSON selector and its export formatter from that one expression.
 * CreateExporter gathers the export settings of the columns and copies them into CSV,
 * tab-separated or XLSX exporter settings.
 */
using Selnevel.BRIDEMEX.MC.Manager.Export;
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using Selnevel.BRIDEMEX.MC.Commons.DbUtils;
using Selnevel.BRIDEMEX.MC.Commons.ReflectionUtils;
using System.Linq;

namespace Selnevel.BRIDEMEX.MC.Manager.TableUtils
{
    public abstract class TableSettings<TMODEL> : TableSettings
        where TMODEL : class
    {
        protected TableSettings(string Language, string Resource = null)
            : base(Language, Resource)
        {
        }

        public IExporter<TMODEL> CreateExporter(ExportAs ExportAs)
        {
            IExporter<TMODEL> Exporter = null;

            var Settings = new ExporterSettings<TMODEL>();
            // Columns are added in their configured order. Typed settings supply a ready formatted
            // selector, and the others are added by key and formatter.
            this.ColumnSettings.Where(cs => cs.ExportSettings != null).ToList().ForEach(cs =>
            {
                if (cs.ExportSettings is ExportSettings<TMODEL>)
                {
                    var exportSettings = cs.ExportSettings as ExportSettings<TMODEL>;
                    Settings.Add(cs.Title, exportSettings.FormattedSelector);
                }
                else
                {
                    Settings.Add(cs.Title, cs.ExportSettings.Key, cs.ExportSettings.Formatter);
                }
            });

            // An ExportAs value other than these three leaves Exporter null.
            switch (ExportAs)
            {
                case ExportAs.CSV: Exporter = new CsvExporter<TMODEL>(Settings.CopyTo(new CsvExporterSettings<TMODEL>())); break;
                // Tab-separated output reuses the CSV exporter, with "\t" passed as the separator.
                case ExportAs.TSV: Exporter = new CsvExporter<TMODEL>(Settings.CopyTo(new CsvExporterSettings<TMODEL>("\t"))); break;
                case ExportAs.XLSX: Exporter = new XlsxExporter<TMODEL>(Settings.CopyTo(new XlsxExporterSettings<TMODEL>())); break;
            }
            return Exporter;
        }

        public TableSettings<TMODEL> DataFrom(System.Func<Query, TableQueryResult<TMODEL>> Source, string fileName = "")
        {
            this.DataSourceSettings = new DataSourceSettings<TMODEL>(
                dr =>
                {
                    // The default sort can replace dr with a new Query, so the selectors are set
                    // afterwards, on the object that is actually passed to Source.
                    dr = this.WithDefaultSort(dr);
                    if (dr != null) dr.Selectors = this.QuerySelectors;
                    return Source(dr);
                },
                (dr, exportAs) =>
                {
                    dr = this.WithDefaultSort(dr);
                    if (dr != null) dr.Selectors = this.QuerySelectors;
                    // If Source returns null or its Data is null, stream is null and the result
                    // carries a null Stream.
                    var stream = Source(dr)?.Data?.Export(this.CreateExporter(exportAs));
                    // With no fileName the model type name is used: for TMODEL Order and CSV the
                    // file becomes "Order.csv".
                    return new TableExportResult(string.IsNullOrEmpty(fileName) ? typeof(TMODEL).Name : fileName, stream, exportAs);
                });
            return this;
        }

        /// <summary>
        /// A query that names no sort is sorted ascending by the column marked isSortDefault.
        /// </summary>
        private Query WithDefaultSort(Query dr)
        {
            // A null query, or one that already names a sort, gets no default column. If no column
            // is marked SortDefault, dr comes back unchanged.
            var column = dr == null || dr.Sort != null ? null : this.ColumnSettings.FirstOrDefault(cs => cs.SortDefault);
            // The sort key prefers the column's QuerySettings key over its own Key. Filters, Skip
            // and Take carry over into the new query.
            return column == null ? dr : new Query(dr.Filters, new Sort(column.QuerySettings?.Key ?? column.Key), dr.Skip, dr.Take);
        }

        public TableSettings<TMODEL> DataFrom<TPROVIDER>(System.Func<Query, TPROVIDER, IEnumerable<TMODEL>> Source, string fileName = "")
            where TPROVIDER : IDisposable, new()
        {
            return this.DataFrom(query =>
            {
                // Each query creates a new provider. ToList materialises the rows before the using
                // block disposes it, and Count is null when query is null.
                using (TPROVIDER provider = new TPROVIDER())
                {
                    return new TableQueryResult<TMODEL>
                    {
                        Data = Source(query, provider)?.ToList(),
                        Count = query?.Count(Commons.DbUtils.Query.Of.Filtered)
                    };
                }
            }, fileName);
        }

        public ExportSettings<TMODEL> Export<TKEY>(Expression<System.Func<TMODEL, TKEY>> Key, System.Func<TKEY, string> Formatter = null, bool Exportable = true)
        {
            // The expression is compiled once, and every row's selector reuses the compiled
            // delegate.
            var key = Key.Compile();
            return new ExportSettings<TMODEL>
            {
                FormattedSelector = Formatter != null
                                        ? new System.Func<TMODEL, string>(model => Formatter(key(model)))
                                        : new System.Func<TMODEL, string>(model => key(model)?.ToString()),
                Exportable = Exportable
            };
        }

        public ColumnSettings Column<TKEY>(
            Expression<Func<TMODEL, TKEY>> Key, string Title, bool Clickable = false, bool Show = true, int? Order = default, string Id = null, QuerySettings Query = null,
            System.Func<TKEY, string> ExportFormatter = null, bool Exportable = true, bool sortable = false, bool filterable = false, bool searchable = false,
            bool isRequired = false, bool isSortDefault = false, string dataType = null, string size = null, bool isLocked = false
        )        {
            string selector = Reflection.GenerateJsonSelector(Key);
            // Thrown when the expression yields no JSON selector.
            if (string.IsNullOrEmpty(selector)) throw new ArgumentException("Required arguments are not provided.");
            // The export settings take their Exportable flag from Show.
            return this.Column(selector, Title, Clickable, Show, Order, Id, Query, this.Export(Key, ExportFormatter, Show), sortable, filterable, searchable,
                isRequired, isSortDefault, dataType, size, isLocked);
        }
    }
}
