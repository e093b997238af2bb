/*
 * Holds the settings of one counter-ratio dashboard panel and maps them to camelCase JSON names
 * through Json.NET attributes. The enum properties are written and read as their names rather than
 * numbers, because of StringEnumConverter. The full constructor fills every property except
 * PanelWidth, which keeps its enum default until it is assigned or read from JSON.
 */
using Newtonsoft.Json;

namespace Selnevel.BRIDEMEX.MC.Manager.WebApp.Models.DashBoard
{
    public class CounterRatioPanel
    {
        public CounterRatioPanel(
            dynamic scheme,
            bool legend,
            bool explodeSlices,
            JobType jobType,
            bool colorBlack,
            bool oneSideTwoSide,
            bool largeSmall,
            PeriodType periodType,
            string resource,
            string key)
        {
            Scheme = scheme;
            Legend = legend;
            ExplodeSlices = explodeSlices;
            JobType = jobType;
            ColorBlack = colorBlack;
            OneSideTwoSide = oneSideTwoSide;
            LargeSmall = largeSmall;
            PeriodType = periodType;
            Resource = resource;
            Key = key;
        }

        /// <summary>
        /// Leaves every property at its default, so Json.NET can create the object through this
        /// constructor and then fill the properties from the JSON names.
        /// </summary>
        public CounterRatioPanel() { }

        /// <summary>
        /// Declared dynamic, so it is serialized as whatever object it holds at run time.
        /// </summary>
        [JsonProperty(PropertyName = "scheme")]
        public dynamic Scheme { get; set; }

        [JsonProperty(PropertyName = "legend")]
        public bool Legend { get; set; }

        [JsonProperty(PropertyName = "explodeSlices")]
        public bool ExplodeSlices { get; set; }

        [JsonProperty(PropertyName = "panelWidth")]
        [JsonConverter(typeof(Newtonsoft.Json.Converters.StringEnumConverter))]
        public PanelWidth PanelWidth { get; set; }

        [JsonProperty(PropertyName = "jobType")]
        [JsonConverter(typeof(Newtonsoft.Json.Converters.StringEnumConverter))]
        public JobType JobType { get; set; }

        [JsonProperty(PropertyName = "colorBlack")]
        public bool ColorBlack { get; set; }

        [JsonProperty(PropertyName = "oneSideTwoSide")]
        public bool OneSideTwoSide { get; set; }

        [JsonProperty(PropertyName = "largeSmall")]
        public bool LargeSmall { get; set; }

        [JsonProperty(PropertyName = "periodType")]
        [JsonConverter(typeof(Newtonsoft.Json.Converters.StringEnumConverter))]
        public PeriodType PeriodType { get; set; }

        [JsonProperty(PropertyName = "resource")]
        public string Resource { get; set; }

        [JsonProperty(PropertyName = "key")]
        public string Key { get; set; }
    }
}
