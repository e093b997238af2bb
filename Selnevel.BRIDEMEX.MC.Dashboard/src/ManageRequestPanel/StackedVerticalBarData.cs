/*
 * Holds one named integer value for a stacked vertical bar chart, serialized with lowercase JSON
 * keys.
 */
using Selnevel.BRIDEMEX.MC.Commons.G10NUtils;
using Selnevel.BRIDEMEX.MC.DTO.MA;
using Selnevel.BRIDEMEX.MC.Commons.DbUtils;
using Selnevel.BRIDEMEX.MC.Dashboard.Model;
using Selnevel.BRIDEMEX.MC.ManagerCore.Region;
using Selnevel.BRIDEMEX.MC.Node;
using Newtonsoft.Json;

namespace Selnevel.BRIDEMEX.MC.Dashboard.ManageRequestPanel
{
    public class StackedVerticalBarData
    {
        public StackedVerticalBarData(string name, int value)
        {
            Name = name;
            Value = value;
        }

        /// <summary>
        /// The JsonProperty attributes fix the JSON key names independently of the C# property
        /// names.
        /// </summary>
        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("value")]
        public int Value { get; set; }
    }
}
