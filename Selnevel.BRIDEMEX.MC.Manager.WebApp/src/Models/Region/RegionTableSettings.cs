/*
 * Builds the region list table by pairing every region with the number of devices assigned to it.
 * The table query runs on those pairs, and four columns show the name, id, last-modified time and
 * count. All regions and all devices are loaded through NodeProvider with no filter before the
 * query runs.
 */
using Selnevel.BRIDEMEX.MC.Commons.DbUtils;
using Selnevel.BRIDEMEX.MC.Manager.TableUtils;
using Selnevel.BRIDEMEX.MC.Node;
using Selnevel.BRIDEMEX.MC.Node.Model;
using Newtonsoft.Json;
using System;
using System.Linq;

namespace Selnevel.BRIDEMEX.MC.Manager.WebApp.Models.Region
{
    /// <summary>
    /// Row type for the table; the columns read the wrapped Region property, not the members
    /// inherited from Region.
    /// </summary>
    public class RegionWithDeviceCount : Node.Model.Region
    {
        [JsonProperty(PropertyName = "region")]
        public Node.Model.Region Region { set; get; }
        [JsonProperty(PropertyName = "count")]
        public int Count { set; get; }
    }

    public class RegionTableSettings : TableSettings<RegionWithDeviceCount, RegionWithDeviceCount>
    {
        public RegionTableSettings(string Language) : base(Language, "base")
        {
            this.DataFrom<NodeProvider>(
                (query, provider) =>
                {
                    var regions = provider.GetRegions(null);
                    // Devices with an empty RegionId are left out, so unassigned devices count
                    // nowhere; three devices in region A plus one unassigned gives A a count of 3.
                    var counts = provider.GetDevices(null).Where(d => d.RegionId != Guid.Empty).GroupBy(d => d.RegionId).Select(g => new { Region = g.Key, Count = g.Count() }).ToList();
                    // A region missing from counts gets 0 through the ?. and ?? fallback.
                    return regions.Select(r => new RegionWithDeviceCount { Region = r, Count = counts.FirstOrDefault(c => c.Region == r.RegionId)?.Count ?? 0 }).AsQueryable().ExecuteQuery(query).ToList();
                }, "");

            this.Table(
                this.Column<string>(Region => Region.Region.Name, this.X("region.name"), Query: Query<string>(Region => Region.Region.Name), sortable: true, Id: "name"),
                this.Column<Guid>(Region => Region.Region.RegionId, this.X("region.regionId")),
                this.Column<DateTime?>(Region => Region.Region.LastModified, this.X("common.label.lastModified"), Query: Query<DateTime?>(Region => Region.Region.LastModified), Id: "lastModified"),
                this.Column<int>(Region => Region.Count, this.X("common.label.numOfDevices"), Query: Query<int>(Region => Region.Count), Id: "count")
                );
        }
    }
}
