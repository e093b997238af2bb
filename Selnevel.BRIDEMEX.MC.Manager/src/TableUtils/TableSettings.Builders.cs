using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using Selnevel.BRIDEMEX.MC.Commons.G10NUtils;
using Selnevel.BRIDEMEX.MC.Commons.ReflectionUtils;
using Newtonsoft.Json;

namespace Selnevel.BRIDEMEX.MC.Manager.TableUtils
{
    /// <summary>
    /// Table settings. This object comminucates with Javascript TableView module and helps you generate a table.
    /// This is an abstract object containing common methods that can be used by normal <see cref="TableSettings{TMODEL,TENTITY}"/> or table with entity <see cref="TableSettings"/>.
    /// </summary>
    public abstract class TableSettings
    {
        /// <summary>
        /// Column settings of this object.
        /// </summary>
        [JsonProperty(PropertyName = "columns")]
        public List<ColumnSettings> ColumnSettings { get; private set; } = new List<ColumnSettings>();

        /// <summary>
        /// Used to record query key selector.
        /// </summary>
        [JsonIgnore]
        public IDictionary<string, LambdaExpression> QuerySelectors { get; } = new Dictionary<string, LambdaExpression>();

        /// <summary>
        /// Preference name of this table.
        /// </summary>
        public virtual string PreferenceName { get; }

        /// <summary>
        /// Giving the language key to do translate in L10N.X
        /// </summary>
        [JsonIgnore]
        public string Language { get; private set; }

        /// <summary>
        /// Username used to do table customize.
        /// </summary>
        [JsonIgnore]
        public string Username { get; internal set; }

        /// <summary>
        /// L10N Resource bundle.
        /// </summary>
        [JsonIgnore]
        public string Resource { get; private set; }

        /// <summary>
        /// Counter used to inscrease if there no order specified.
        /// </summary>
        [JsonIgnore]
        public int DefaultOrderCounter { get; private set; }

        /// <summary>
        /// Put data source here.
        /// We used two methods to fetch data. Please see <see cref="DataSourceSettings.From"/> and <see cref="DataSourceSettings.ExportFrom"/>.
        /// </summary>
        [JsonIgnore]
        public DataSourceSettings DataSourceSettings { get; protected set; }

        /// <summary>
        /// TableSettings constructor.
        /// This constructor would accept language string in order to do translation and resource for translation resource bundle.
        /// </summary>
        /// <param name="Language">Language key for translation.</param>
        /// <param name="Resource">L10N resource bundle. Can be null if you specify the resource in each columns</param>
        protected TableSettings(string Language, string Resource = null)
        {
            // Translation in X always passes Language, so an empty language is refused up front
            // rather than at the first lookup.
            if (string.IsNullOrEmpty(Language))
            {
                throw new ArgumentException("Language cannot be null or empty string.");
            }
            this.Language = Language;
            this.Resource = Resource;
        }

        /// <summary>
        /// Shortcut method used to do translattion.
        /// </summary>
        /// <param name="Title">Key of translation, you can specify the key you want to transale if there's no default resource bundle. (It would be better to use '$' as the prefix of key generally)</param>
        /// <param name="Resource">Resource bundle used to do translation, you might specify it if there's already specifying a default in <see cref="Resource"/> </param>
        /// <returns>Transalted string.</returns>
        public string X(string Title, string Resource = null)
        {
            // An explicit resource wins; an empty or null one falls back to the table default, and
            // if both are missing the call throws.
            Resource = string.IsNullOrEmpty(Resource) ? this.Resource : Resource;
            if (string.IsNullOrEmpty(Title) || string.IsNullOrEmpty(Resource))
            {
                throw new ArgumentException("Required arguments cannot be null or empty string.");
            }
            return L10N.X(Resource, Title, Language);
        }

        /// <summary>
        /// Generate a table by columns.
        /// !!! Warning : This would override all columns you specified before !!!
        /// </summary>
        /// <param name="Columns">Columns you would like the table to have.</param>
        /// <returns></returns>
        public TableSettings Table(params ColumnSettings[] Columns)
        {
            // The order counter restarts so columns built after this call are numbered from zero
            // again.
            DefaultOrderCounter = 0;
            // Clear then AddRange keeps the same list instance, since the setter is private and
            // the list is serialised as "columns".
            ColumnSettings.Clear();
            ColumnSettings.AddRange(Columns);
            return this;
        }

        /// <summary>
        /// Create a column.
        /// The settings might be override by 4xx Admin Customize Table page if there's already customized store in database.
        /// </summary>
        /// <param name="Key">Key name of DB field bound to this column. e.g. : ip4Address will bind to ip4Address field in PrinterViewMode and its display title might be IP Address specified by Title argument which mapping to L10N resource bundle.</param>
        /// <param name="Title">Display text. e.g. : IP Address</param>
        /// <param name="Clickable">if we cannot determin the default value, this column would be presented by URL generate with helper. In such case, we cannot tag this column as clickable, but we specify this to tell table control to allow creating HTML link tag using this field.</param>
        /// <param name="Show">If this column are visible by default.</param>
        /// <param name="Order">display order.</param>
        /// <param name="Id">Generated element ID.</param>
        /// <param name="Query">Query settings.</param>
        /// <param name="Export">Export settings.</param>
        /// <returns>We can do more customize in later.</returns>
        public ColumnSettings Column(string Key, string Title, bool Clickable = false, bool Show = true, int? Order = null, string Id = null, QuerySettings Query = null, ExportSettings Export = null,
            bool sortable = false, bool filterable = false, bool searchable = false,
            bool isRequired = false, bool isSortDefault = false, string dataType = null, string size = null, bool isLocked = false)
        {
            // sortable marks the column's query sortable; a column without a query sorts by its own key.
            if (sortable)
            {
                Query = Query ?? new QuerySettings();
                Query.Sortable = true;
            }
            // filterable/searchable mark the column's query filterable, by text unless its query names a filter.
            if (filterable || searchable)
            {
                Query = Query ?? new QuerySettings();
                Query.Filterable = true;
                Query.FilterSettings = Query.FilterSettings ?? new FilterSettings(FilterSettings.FilterType.String);
            }
            // Title is not translated here, so no default resource is needed. An empty Title is
            // allowed; only null is refused.
            if (string.IsNullOrEmpty(Key) || Title == null)
            {
                throw new ArgumentException("Required arguments cannot be null or empty string.");
            }
            // An explicit order moves the counter, so following columns without an order continue
            // from it; e.g. orders null, 5, null give 0, 5, 6.
            if (Order != null)
            {
                DefaultOrderCounter = (int)Order;
            }
            if (Query != null)
            {
                // A query without its own key takes the column key, and that key is used to
                // register the selector.
                Query.Key = Query.Key ?? Key;
                if (Query.Selector != null)
                {
                    // A later column with the same query key replaces the earlier selector.
                    QuerySelectors[Query.Key] = Query.Selector;
                }
            }
            return new ColumnSettings()
            {
                Key = Key,
                Title = Title,
                Clickable = Clickable,
                Show = Show,
                Order = DefaultOrderCounter++,
                Id = Id,
                QuerySettings = Query,
                ExportSettings = Export,
                Required = isRequired,
                SortDefault = isSortDefault,
                DataType = dataType,
                Size = size,
                Locked = isLocked
            };
        }

        /// <summary>
        /// Create Query settings.
        /// </summary>
        /// <param name="Key">Key name of DB field bound to this column. e.g. : ip4Address will bind to ip4Address field in PrinterViewMode and its display title might be IP Address specified by Title argument which mapping to L10N resource bundle.</param>
        /// <param name="Sortable">If this query's result sortable.</param>
        /// <param name="Filter">Filter to be used in this query.</param>
        /// <returns>Query settings.</returns>
        public QuerySettings Query(string Key, bool Sortable = false, FilterSettings Filter = null)
        {
            // Filterable is derived rather than passed: a null filter or one of type None leaves
            // the column unfilterable.
            return new QuerySettings()
            {
                Key = Key,
                Sortable = Sortable,
                Filterable = Filter != null && Filter.Type != FilterSettings.FilterType.None.ToString(),
                FilterSettings = Filter
            };
        }

        /// <summary>
        /// Create a Filter settings by type name <see cref="FilterSettings.FilterType"/>.
        /// </summary>
        /// <param name="FilterType">Type name of filter</param>
        /// <param name="Params">Params of the filter.</param>
        /// <returns></returns>
        public FilterSettings Filter(string FilterType, params FilterParam[] Params)
        {
            return new FilterSettings(FilterType, Params);
        }

        /// <summary>
        /// Create a Filter settings. <see cref="FilterSettings.FilterType"/>.
        /// </summary>
        /// <param name="FilterType">Type name of filter</param>
        /// <param name="Params">Params of the filter.</param>
        /// <returns></returns>
        public FilterSettings Filter(FilterSettings.FilterType FilterType, params FilterParam[] Params)
        {
            return new FilterSettings(FilterType, Params);
        }

        /// <summary>
        /// Create a text (String) filter, the filter of a column that names no type.
        /// </summary>
        public FilterSettings Filter()
        {
            return new FilterSettings(FilterSettings.FilterType.String);
        }

        /// <summary>
        /// Create a filter params.
        /// </summary>
        /// <param name="Name">Name of the param. e.g. : Male/Female for selection filter.</param>
        /// <param name="Value">Value of the filter. If selection filter, this value might be posted to server side when there are users searching by this filter.</param>
        /// <returns>Filter param.</returns>
        public FilterParam Param(string Name, string Value)
        {
            return new FilterParam(Name, Value);
        }

        /// <summary>
        /// Create a filter parans.
        /// </summary>
        /// <param name="Name">Name of the param. e.g. : Male/Female for selection filter.</param>
        /// <param name="Value">Value of the filter. If selection filter, this value might be posted to server side when there are users searching by this filter.</param>
        /// <returns>Filter param.</returns>
        public FilterParam Param(string Name, Enum Value)
        {
            // The "d" format sends the enum's numeric value instead of its name, so the posted
            // value matches the underlying number.
            return Param(Name, Value.ToString("d"));
        }

        /// <summary>
        /// Create a export setting.
        /// </summary>
        /// <param name="Key">Key name of DB field bound to this column. e.g. : ip4Address will bind to ip4Address field in PrinterViewMode and its display title might be IP Address specified by Title argument which mapping to L10N resource bundle.</param>
        /// <param name="Formatter">Formatter used to format the value displayed in column</param>
        /// <param name="Exportable">if this column is exportable. e.g. : Some special columns are not exportable.</param>
        /// <returns></returns>
        public ExportSettings Export(string Key, Func<object, string> Formatter = null, bool Exportable = true)
        {
            return new ExportSettings() { Key = Key, Formatter = Formatter, Exportable = Exportable };
        }
    }


    /// <summary>
    /// Table settings. This object comminucates with Javascript TableView module and helps you generate a table.
    /// </summary>
    /// <typeparam name="TMODEL">View model type.</typeparam>
    /// <typeparam name="TENTITY">Entity model type.</typeparam>
    public abstract class TableSettings<TMODEL, TENTITY> : TableSettings<TMODEL> where TMODEL : class where TENTITY : class
    {
        /// <summary>
        /// Constructor
        /// </summary>
        protected TableSettings(string Language, string Resource = null) : base(Language, Resource) { }

        /// <summary>
        /// Create Query settings.
        /// </summary>
        /// <typeparam name="TKEY">Key name of DB field bound to this column. e.g. : ip4Address will bind to ip4Address field in PrinterViewMode and its display title might be IP Address specified by Title argument which mapping to L10N resource bundle.</typeparam>
        /// <param name="Key"> Selector which map view model field to entity field. (Since we want to reuse this method for different entity and view model)</param>
        /// <param name="Sortable">>If this query's result sortable.</param>
        /// <param name="Filter">Filter to be used in this query.</param>
        /// <returns>Query settings.</returns>
        public QuerySettings Query<TKEY>(Expression<Func<TENTITY, TKEY>> Key, bool Sortable = false, FilterSettings Filter = null, bool searchable = false, bool renderOptions = false)
        {
            // A searchable query without a filter of its own is searched by text.
            Filter = Filter ?? (searchable ? this.Filter() : null);
            // realKey stays null when no DB selector can be generated, and Column then falls back
            // to the column key.
            string realKey = null;
            try
            {
                // Only ArgumentException is swallowed; any other failure from selector generation
                // still propagates.
                realKey = Reflection.GenerateDbSelector<TENTITY, TKEY>(Key);
            }
            catch (ArgumentException)
            {
                // When using view based in query, this exception is expected.
            }
            // The expression is kept as the selector even without a DB key, so Column can still
            // register it in QuerySelectors.
            return new QuerySettings()
            {
                Key = realKey,
                Selector = Key,
                Sortable = Sortable,
                Filterable = Filter != null && Filter.Type != FilterSettings.FilterType.None.ToString(),
                FilterSettings = Filter,
                RenderOptions = renderOptions
            };
        }
    }
}
