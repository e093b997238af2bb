namespace Selnevel.BRIDEMEX.MC.Dashboard.DeviceInfoPanel
{
    using System.Collections.Generic;
    using Newtonsoft.Json;

    /// <summary>
    /// Class DeviceInfoDataItem.
    /// </summary>
    public class DeviceInfoDataItem 
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="DeviceInfoDataItem"/> class.
        /// </summary>
        /// <param name="name">The name.</param>
        /// <param name="value">The value.</param>
        public DeviceInfoDataItem(string name, int value)
        {
            // Children starts as an empty list from its initializer, so a leaf item serializes
            // with an empty children array rather than null. Name and value are required by the
            // constructor to build tree nodes.
            this.Name = name;
            this.Value = value;
        }

        /// <summary>
        /// Gets or sets the name.
        /// </summary>
        /// <value>The name.</value>
        [JsonProperty(PropertyName = "name")]
        public string Name { get; set; }
        /// <summary>
        /// Gets or sets the value.
        /// </summary>
        /// <value>The value.</value>
        [JsonProperty(PropertyName = "value")]
        public int Value { get; set; }
        /// <summary>
        /// Gets or sets the children.
        /// </summary>
        /// <value>The children.</value>
        [JsonProperty(PropertyName = "children")]
        public ICollection<DeviceInfoDataItem> Children { get; set; } = new List<DeviceInfoDataItem>();
    }
}
