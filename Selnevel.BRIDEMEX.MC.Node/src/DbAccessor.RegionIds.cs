/*
 * Works out which regions a device belongs to by testing its IPv4 address against each region's
 * single addresses and address ranges and, when asked, its hostname against the region's FQDN
 * suffixes. Only regions in UserRegions are tested when that set is present.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Entity;
using System.Linq;
using Selnevel.BRIDEMEX.MC.Commons.Crypto;
using Selnevel.BRIDEMEX.MC.Commons.DbUtils;
using Selnevel.BRIDEMEX.MC.Commons.IPUtils;
using Selnevel.BRIDEMEX.MC.Node.DBModel;
using Selnevel.BRIDEMEX.MC.Node.Log;
using Selnevel.BRIDEMEX.MC.Node.Model;
using DeviceBaseEntity = Selnevel.BRIDEMEX.MC.Node.DBModel.DeviceBaseEntity;

namespace Selnevel.BRIDEMEX.MC.Node
{
    internal partial class DbAccessor : DbDisposable<NodeDbContext>
    {
        /// <summary>
        /// Returns the ids of every matching region, or an empty list when none match. Pass
        /// hostname as false to match on address alone.
        /// </summary>
        private List<Guid> GetRegionIds(DeviceBaseEntity dev, bool hostname)
        {
            List<RegionEntity> regions;
            // A null UserRegions means no restriction, so every region is checked.
            if (UserRegions != null)
            {
                // filter out regions with given user has no permission to access
                regions = DbContext.Regions.Where(a => UserRegions.Contains(a.Id)).ToList();
            }
            else
            {
                regions = DbContext.Regions.ToList();
            }

            var regionList = new List<Guid>();
            foreach (var regionEntity in regions)
            {
                Tuple<ICollection<long>, ICollection<AddressRange>> region = ModelConverter.ConvertAgentIpV4Addresses(regionEntity.IPv4Addresses);
                ICollection<AddressRange> addressRangeList = region.Item2;

                // Range bounds are inclusive, so a range from 10 to 20 matches both 10 and 20. The
                // hostname test is a case-insensitive suffix match and runs only when hostname is
                // true and the device has a hostname.
                if (region.Item1.Any(i => i == dev.IPv4Address) ||
                    addressRangeList.Any(r => r.FromAddr <= dev.IPv4Address && dev.IPv4Address <= r.ToAddr) ||
                    hostname && dev.Hostname != null && ModelConverter.ConvertAgentFqdns(regionEntity.FQDNs).Any(n => dev.Hostname.EndsWith(n, StringComparison.InvariantCultureIgnoreCase)))
                {
                    regionList.Add(regionEntity.Id);
                }
            }

            return regionList;
        }
    }
    
    
    
}
