using System.Collections.Generic;
using Selnevel.BRIDEMEX.MC.Commons.CustomJsonConverter;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using static Selnevel.BRIDEMEX.MC.DTO.MA.DeviceStatusDTO;
using Selnevel.BRIDEMEX.MC.Commons.DbUtils;
using System.Resources;
using Newtonsoft.Json.Linq;
using System;
using NLog;
using Selnevel.BRIDEMEX.MC.Commons.IPUtils;
using Selnevel.BRIDEMEX.MC.DTO.MA;

namespace Selnevel.BRIDEMEX.MC.Node.Model

{
    /// <summary>
    ///     Class DynamicDeviceGroup that represents a group of devices. A group of static devices is built
    ///     by using a list of devices, while a group of dynamic devices is built by applying some filters
    /// </summary>
    public class DynamicDeviceGroup : DeviceGroupBase
    {
        /// <summary>
        ///     Initializes a new instance of the <see cref="DynamicDeviceGroup" /> class.
        /// </summary>
        public DynamicDeviceGroup()
        {
        }

        /// <summary>
        ///     Initializes a new instance of the <see cref="DynamicDeviceGroup" /> class.
        /// </summary>
        /// <param name="groupId">The group identifier.</param>
        internal DynamicDeviceGroup(Guid groupId) : base(groupId)
        {
        }

        /// <summary>
        ///     Gets or sets the filters.
        /// </summary>
        /// <value>The filters.</value>
        [JsonProperty(PropertyName = "filters")]
        public ICollection<Filter> Filters { get; set; }
    }

    /// <summary>
    ///     Class StaticDeviceGroup that represents a group of static devices whose membership is not evaluated
    /// </summary>
    public class StaticDeviceGroup : DeviceGroupBase
    {
        /// <summary>
        ///     Initializes a new instance of the <see cref="StaticDeviceGroup" /> class.
        /// </summary>
        public StaticDeviceGroup()
        {
        }

        /// <summary>
        ///     Initializes a new instance of the <see cref="StaticDeviceGroup" /> class.
        /// </summary>
        /// <param name="groupId">The group identifier.</param>
        internal StaticDeviceGroup(Guid groupId) : base(groupId)
        {
        }
    }
}
