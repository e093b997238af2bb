using Newtonsoft.Json;
using System.Collections.Generic;
using System.Linq.Expressions;

namespace Selnevel.BRIDEMEX.MC.Manager.TableUtils
{
    /// <summary>
    /// Filter settings used to filter/sort/search table.
    /// </summary>
    public class FilterSettings
    {
        /// <summary>
        /// Abstract filter type.
        /// </summary>
        public enum FilterType
        {
            /// <summary>
            /// Names are sent to the browser as strings via ToString, so renaming a member changes
            /// the filter type the table view receives.
            /// </summary>
            None,
            Selection,
            String,
            Number,
            IPv4,
            Percentage,
            Date,
            MacAddress,
            CategolizedSelect,
            IntegerArray,
            NumericRange,
            MultiSelect,
            MultiSelectCheckbox
        }

        /// <summary>
        /// Filter type name.
        /// </summary>
        [JsonProperty(PropertyName = "type")]
        public string Type { get; private set; }

        /// <summary>
        /// List of filter params. Such as selection filter will require items as its params. 
        /// </summary>
        [JsonProperty(PropertyName = "params")]
        public FilterParam[] Params { get; private set; }

        /// <summary>
        /// An enum type is will to easier create a <see cref="FilterSettings"/>
        /// </summary>
        /// <param name="type"></param>
        /// <param name="params"></param>
        public FilterSettings(FilterType type, params FilterParam[] @params) : this(type.ToString(), @params) { }

        /// <summary>
        /// Constructor used by Newtonsoft JSON deserializer.
        /// </summary>
        /// <param name="type">Type of filter</param>
        /// <param name="params">List of filter param</param>
        [JsonConstructor]
        public FilterSettings(string type, params FilterParam[] @params)
        {
            // The type is kept as a plain string, so names outside FilterType are accepted as they
            // stand.
            Type = type;
            Params = @params;
        }
    }

    /// <summary>
    /// Filter param settings.
    /// </summary>
    public class FilterParam
    {
        /// <summary>
        /// Display name. If the name starts with '$', it will be converted to translation.
        /// </summary>
        [JsonProperty(PropertyName = "name")]
        public string Name { get; set; }

        /// <summary>
        /// Value of param.
        /// </summary>
        [JsonProperty(PropertyName = "value")]
        public string Value { get; set; }

        /// <summary>
        /// Constructor of param.
        /// </summary>
        /// <param name="Name"></param>
        /// <param name="Value"></param>
        public FilterParam(string Name, string Value)
        {
            this.Name = Name;
            this.Value = Value;
        }
    }
    /// <summary>
    /// Filter param settings with category.
    /// </summary>
    public class CategolizedFilterParam : FilterParam
    {
        /// <summary>
        /// Param category. 
        /// e.g. : 1. Country can be grouped by continent. 2. Different domain model list.
        /// </summary>
        [JsonProperty(PropertyName = "cat")]
        public string Category { get; set; }
        /// <summary>
        /// Constructor of param.
        /// </summary>
        /// <param name="Name"></param>
        /// <param name="Value"></param>
        /// <param name="Category"></param>
        public CategolizedFilterParam(string Name, string Value, string Category) : base(Name, Value)
        {
            // Name and Value are set by the base constructor before the category is added.
            this.Category = Category;
        }
    }

    /// <summary>
    /// Table query settings
    /// </summary>
    public class QuerySettings
    {
        /// <summary>
        /// Query key
        /// </summary>
        [JsonProperty(PropertyName = "key")]
        public string Key { get; set; }

        /// <summary>
        /// If this column is sortable
        /// </summary>
        [JsonProperty(PropertyName = "sortable")]
        public bool Sortable { get; set; }

        /// <summary>
        /// If this column is filterable
        /// </summary>
        [JsonProperty(PropertyName = "filterable")]
        public bool Filterable { get; set; }

        /// <summary>
        /// Filter settings
        /// </summary>
        [JsonProperty(PropertyName = "filter")]
        public FilterSettings FilterSettings { get; set; }

        /// <summary>
        /// The table view renders the filter's options from the column's values
        /// </summary>
        [JsonProperty(PropertyName = "renderOptions")]
        public bool RenderOptions { get; set; }

        /// <summary>
        /// Query column selector
        /// </summary>
        [JsonIgnore]
        public LambdaExpression Selector { get; set; }
    }
}
