/*
 * Holds the combined address criteria of one or more regions: single IPv4 addresses stored as
 * longs, IPv4 ranges, and host-name suffixes.
 */
using System.Collections.Generic;
using Selnevel.BRIDEMEX.MC.Commons.IPUtils;

namespace Selnevel.BRIDEMEX.MC.ManagerCore.Region
{
    public class RegionAddresses
    {
        public List<long> Addresses { get; set; } = new List<long>();

        public List<AddressRange> AddressRanges { get; set; } = new List<AddressRange>();

        public List<string> FQDNs { get; set; } = new List<string>();

        public RegionAddresses(){}

        /// <summary>
        /// Keeps the given lists as they are. A null argument replaces the empty default with null.
        /// </summary>
        public RegionAddresses(List<long> addresses, List<AddressRange> addressRanges, List<string> fqdns)
        {
            Addresses = addresses;
            AddressRanges = addressRanges;
            FQDNs = fqdns;
        }
    }
}
