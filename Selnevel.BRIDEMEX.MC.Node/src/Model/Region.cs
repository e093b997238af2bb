using Selnevel.BRIDEMEX.MC.Commons.IPUtils;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace Selnevel.BRIDEMEX.MC.Node.Model
{
    /// <summary>
    ///     Class Region that represents a region, which has the following properties:
    /// </summary>
    public class Region
    {
        /// <summary>
        ///     Gets or sets regionId.
        /// </summary>
        /// <value>
        ///     RegionId
        /// </value>
        [JsonProperty("regionId")]
        public Guid RegionId { get; set; } = Guid.NewGuid();

        /// <summary>
        ///     Gets or sets LastModified.
        /// </summary>
        /// <value>
        ///     LastModified
        /// </value>
        [JsonProperty("lastModified")]
        public DateTime? LastModified { get; set; } = DateTime.UtcNow;

        /// <summary>
        /// Parameterless constructor so Json.NET can create the object; a fresh RegionId and
        /// LastModified are set each time.
        /// </summary>
        public Region() { }

        /// <summary>
        /// Stores the given collections as they are; any of them may be null.
        /// </summary>
        public Region(string name, ICollection<long> ipv4Addresses, ICollection<AddressRange> ipv4AddressRanges, ICollection<string> fqdns)
        {
            this.Name = name;
            this.IPv4Addresses = ipv4Addresses;
            this.IPv4AddressRanges = ipv4AddressRanges;
            this.FQDNs = fqdns;
        }

        /// <summary>
        ///     Gets or sets name.
        /// </summary>
        /// <value>
        ///     Name
        /// </value>
        [JsonProperty("name")]
        public string Name { get; set; }

        /// <summary>
        ///     Gets or sets ipv4Addresses.
        /// </summary>
        /// <value>
        ///     The ipv4Addresses.
        /// </value>
        [JsonProperty("ipv4Addresses")]
        public ICollection<long> IPv4Addresses { get; set; }

        /// <summary>
        ///     Gets or sets ipv4AddressRanges.
        /// </summary>
        /// <value>
        ///     The ipv4AddressRanges.
        /// </value>
        [JsonProperty("ipv4AddressRanges")]
        public ICollection<AddressRange> IPv4AddressRanges { get; set; }

        /// <summary>
        ///     Gets or sets fqdns.
        /// </summary>
        /// <value>
        ///     The fqdns.
        /// </value>
        [JsonProperty("fqdns")]
        public ICollection<string> FQDNs { get; set; }
    }
}
