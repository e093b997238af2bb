using Newtonsoft.Json;

namespace Selnevel.BRIDEMEX.MC.Manager.TableUtils
{
    /// <summary>
    /// Table column settings.
    /// </summary>
    public class ColumnSettings
    {
        /// <summary>
        /// Unique ID of the column. Used for rendering HTML ID.
        /// </summary>
        [JsonProperty(PropertyName = "id")]
        public string Id { get; set; }

        /// <summary>
        /// Unique DB field name bound to this column.
        /// </summary>
        [JsonProperty(PropertyName = "key")]
        public string Key { get; set; }

        /// <summary>
        /// Column title. If this string starts with '$', it will be converted to translation.
        /// </summary>
        [JsonProperty(PropertyName = "title")]
        public string Title { get; set; }

        /// <summary>
        /// MAC Content of this table is URL, so clickable attribute cannot be used here.
        /// </summary>
        [JsonProperty(PropertyName = "clickable")]
        public bool Clickable { get; set; }

        /// <summary>
        /// Column display/sorting order.
        /// </summary>
        [JsonProperty(PropertyName = "order")]
        public int Order { get; set; }

        /// <summary>
        /// Determine if this column is visible by default. (User can change this by Show/Hide Columns)
        /// </summary>
        [JsonProperty(PropertyName = "show")]
        public bool Show { get; set; } = true;

        /// <summary>
        /// Overrides default query settings.
        /// </summary>
        [JsonProperty(PropertyName = "query")]
        public QuerySettings QuerySettings { get; set; }

        /// <summary>
        /// A required column stays shown whatever the user's saved preference says.
        /// </summary>
        [JsonProperty(PropertyName = "required")]
        public bool Required { get; set; }

        /// <summary>
        /// The table is sorted by this column when the query names no sort.
        /// </summary>
        [JsonProperty(PropertyName = "sortDefault")]
        public bool SortDefault { get; set; }

        /// <summary>
        /// How the table view formats the value, e.g. "formatAsPercent".
        /// </summary>
        [JsonProperty(PropertyName = "dataType")]
        public string DataType { get; set; }

        /// <summary>
        /// Width class of the column, e.g. "size_short".
        /// </summary>
        [JsonProperty(PropertyName = "size")]
        public string Size { get; set; }

        /// <summary>
        /// A locked column keeps its place when the user moves columns.
        /// </summary>
        [JsonProperty(PropertyName = "locked")]
        public bool Locked { get; set; }

        /// <summary>
        /// Overrides default export settings.
        /// </summary>
        [JsonIgnore]
        public ExportSettings ExportSettings { get; set; }
    }
}
