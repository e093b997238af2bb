/*
 * Lists maps in a table with each map's region name and device count. The constructor checks
 * whether any region exists, which decides whether the region column can be filtered. It then
 * registers GetMaps as the data source on a ManagerProvider and defines the columns. GetMaps
 * limits the maps to the current user's regions, adds region names and device counts, and only
 * then applies the table query in memory.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.ServiceModel;
using System.Linq;
using Selnevel.BRIDEMEX.MC.Commons.DbUtils;
using Selnevel.BRIDEMEX.MC.LocalConfig;
using Selnevel.BRIDEMEX.MC.Manager.TableUtils;
using Selnevel.BRIDEMEX.MC.ManagerCore.Model;
using Selnevel.BRIDEMEX.MC.ManagerCore.Provider;
using Selnevel.BRIDEMEX.MC.Node;
using Selnevel.BRIDEMEX.MC.Node.Model;

using Newtonsoft.Json;

namespace Selnevel.BRIDEMEX.MC.Manager.WebApp.Models.Map
{

    public class MapWithRegionName
    {
        [JsonProperty(PropertyName = "map")]
        public ManagerCore.Model.Map Map { get; set; }

        [JsonProperty(PropertyName = "regionName")]
        public string RegionName { get; set; }

        [JsonProperty(PropertyName = "numOfDevices")]
        public int NumOfDevices { get; set; }
    }

    public class MapsTableSettings : TableSettings<MapWithRegionName, MapWithRegionName>
    {

        public MapsTableSettings(string Language) : base(Language, "base")
        {
            bool regionExist = false;
            using (var np = new NodeProvider())
            {
                // With no regions at all, the region column is not offered as a filter.
                regionExist = np.GetRegions().Any();
            }

            DataFrom<ManagerProvider>(GetMaps);
            Table(
                Column<string>(MapWithR => MapWithR.Map.Name, X("map.name"), sortable: true, filterable: true, Id: "name",
                    Query: Query<string>(MapWithR => MapWithR.Map.Name, renderOptions: true)),
                Column<string>(MapWithR => MapWithR.Map.StorageFile.FileName, X("map.filename"), filterable: true, searchable:false,Id: "filename",Query: Query<string>(MapWithR=>MapWithR.Map.StorageFile.FileName,renderOptions:true)),
                Column(MapWithR => MapWithR.NumOfDevices, X("map.count"), filterable: true,Query: Query(MapWithR=>MapWithR.NumOfDevices,renderOptions:true), Id: "numOfDevices"),
                Column(MapWithR => MapWithR.RegionName, X("map.region"), filterable: regionExist, sortable: false, Id: "region",Query: Query(MapWithR=>MapWithR.RegionName,renderOptions:true)),
                Column(MapWithR => MapWithR.Map.LastModified, X("common.label.lastModified"), filterable: false,Query: Query(MapWithR=>MapWithR.Map.LastModified,renderOptions:true), Id: "lastModified"),
                Column(MapWithR => MapWithR.Map.MapId, "", false, true, Id:"deleteButton")
                );
        }

        /// <summary>
        /// The NodeProvider is disposed before any map is read, so regions and regionIds are fixed
        /// before the provider queries begin.
        /// </summary>
        private IEnumerable<MapWithRegionName> GetMaps(Query query, ManagerProvider provider)
        {
            IDictionary<Guid, string> regions = new Dictionary<Guid, string>();

            // This stays null unless the user is confined to specific regions. The null is then
            // passed unchanged to provider.GetMaps.
            Guid[] regionIds = null;
            using (var np = new NodeProvider())
            {
                var user = np.GetUserRegionInfo(Username);
                // When regions are disabled, the dictionary stays empty, so every map's RegionName
                // ends up "".
                if (user.IsRegionEnable)
                {
                    if (user.RegionInfo.IsAnyRegion == false)
                    {
                        regions = user.RegionInfo.Regions.ToDictionary(r => r.RegionId, r => r.Name);
                        regionIds = regions.Keys.ToArray();
                        // A user confined to regions but holding none gets an empty result without
                        // any map query.
                        if (!regions.Any())
                        {
                            return Array.Empty<MapWithRegionName>();
                        }

                    }
                    else
                    {
                        // A user allowed any region gets every region name for display, while
                        // regionIds stays null.
                        regions = np.GetRegions().ToDictionary(r => r.RegionId, r => r.Name);
                    }

                }

            }

            // A map absent from this dictionary is shown with 0 devices.
            var dict = provider.GetNumOfDevicesForMaps();

            // Filtering, sorting and paging from query run over the in-memory rows, after all
            // permitted maps are loaded. A map whose RegionId is not in regions shows "", and
            // ToList materializes the result.
            return provider.GetMaps(regionIds).AsEnumerable()
                .Select(m => new MapWithRegionName
                    {
                        Map = m, RegionName = (regions.ContainsKey(m.RegionId) ? regions[m.RegionId] : ""),  NumOfDevices = (dict.ContainsKey(m.MapId) ? dict[m.MapId] : 0)
                    })
                .AsQueryable().ExecuteQuery(query).ToList();
        }
    }
}
