using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Selnevel.BRIDEMEX.MC.Node.Model
{
    /// <summary>
    /// Common data of static and dynamic device groups.
    /// </summary>
    public abstract class DeviceGroupBase
    {
        /// <summary>
        /// deserialize
        /// </summary>
        protected DeviceGroupBase()
        { }

        /// <summary>
        /// when creating device
        /// </summary>
        protected DeviceGroupBase(Guid i_id)
        {
            GroupId = i_id;
        }

        public enum DeviceGroupType
        {
            Static,
            Dynamic
        }


        /// <summary>
        /// Every group will has a unique Guid as its identity
        /// </summary>
        [JsonProperty("groupId")]
        public Guid GroupId { get; protected set; } = Guid.NewGuid();

        /// <summary>
        /// user defined which would be mapped to model's properties
        /// </summary>
        [JsonProperty("name")]
        public string Name { get; set; }

        /// <summary>
        /// A memo use to describe this group
        /// </summary>
        [JsonProperty("comment")]
        public string Comment { get; set; }

        /// <summary>
        /// There are two kind of group : static and dynamic.
        /// </summary>
        [JsonProperty("type")]
        [JsonConverter(typeof(StringEnumConverter))]
        public DeviceGroupType Type { get; set; }

        /// <summary>
        /// A device group separator which indicates different levels of the tag 
        /// </summary>
        [JsonProperty("separator")]
        public string Separator { get; set; } = string.Empty;

        /// <summary>
        /// The path of the group's father root
        /// </summary>
        [JsonProperty("parentpath")]
        public string Parentpath { get; set; } = string.Empty;

        /// <summary>
        /// Same value as GroupId, written again under a second JSON name.
        /// </summary>
        [JsonProperty("uniqueId")]
        public Guid UniqueId => GroupId;

        [JsonProperty("anyRegion")]
        public bool AnyRegion { get; set; } = true;

        [JsonConverter(typeof(IsoDateTimeConverter))]
        [JsonProperty("lastModified")]
        public DateTime? LastModified { get; set; } = DateTime.UtcNow;

    }
}
