/*
 * Describes the JSON body for a new region: its name, single IPv4 addresses held as longs, IPv4
 * address ranges and host names, each bound to a camel-case JSON key.
 */
using Selnevel.BRIDEMEX.MC.Commons.IPUtils;
using Selnevel.BRIDEMEX.MC.Commons.JsonUtils;
using Newtonsoft.Json;
using System.Collections.Generic;

namespace Selnevel.BRIDEMEX.MC.Manager.WebApp.Models.Region
{
    public class NewRegionDTO
    {
        [JsonProperty("name")]
        public string Name { set; get; }
        [JsonProperty("ipv4Addresses")]
        public ICollection<long> IPv4Addresses { set; get; }
        [JsonProperty("ipv4AddressRanges")]
        public ICollection<AddressRange> IPv4AddressRanges { set; get; }
        [JsonProperty("fqdns")]
        public ICollection<string> FQDNs { set; get; }
    }
}
