/*
 * Narrows the inherited device-with-latest-backup table to devices matching the fixed filters
 * IsSupport 1 and DevicePlatform NADA_XPT, inside the signed-in user's regions. The data callback
 * first resolves what kind of node groupId is. It returns no rows for an invalid id, an empty user
 * region filter, or a region outside the user's regions. Otherwise it hands backupType, a
 * DcmAbility, the group id, the query and the combined filters to the backup storage provider.
 */
using System;
using System.Collections.Generic;
using Selnevel.BRIDEMEX.MC.Commons.DbUtils;
using Selnevel.BRIDEMEX.MC.Manager.TableUtils;
using Selnevel.BRIDEMEX.MC.ManagerCore.Region;
using Selnevel.BRIDEMEX.MC.Node;
using Selnevel.BRIDEMEX.MC.Node.Model;
using Selnevel.BRIDEMEX.MC.Node.Storage;
using Selnevel.BRIDEMEX.MC.Node.Storage.Model;
using Selnevel.BRIDEMEX.MC.Manager.WebApp.Models.Backup;
using Selnevel.BRIDEMEX.MC.Manager.WebApp.Models.Device;
using Selnevel.BRIDEMEX.MC.Manager.WebApp.Models.DeviceGroup;
using Selnevel.BRIDEMEX.MC.Plugin.PrinterDcm.Manager.Model;

namespace Selnevel.BRIDEMEX.MC.Manager.WebApp.Plugin.PrinterDcm.Models.DcmDataManage
{
    public class DevicesWithLatestXptDcmBackupTableSettings : DevicesWithLatestBackupTableSettings
    {
        public DevicesWithLatestXptDcmBackupTableSettings(string Language, string backupType, Guid groupId)
            : base(Language, backupType, groupId)
        {
            this.DataFrom<BackupStorageProvider>((query, provider) =>
            {
                // Declared outside the using block so the filter outlives the disposed
                // NodeProvider and can be added to the filter list later.
                Filter regionFilter;
                using (var nodeProvider = new NodeProvider())
                {
                    var nodeType = nodeProvider.GetTypeOf(groupId);
                    if (!DeviceHelper.IsValidId(nodeType))
                    {
                        return Array.Empty<DeviceWithLatestBackupStorage>();
                    }

                    var userRegionInfo = nodeProvider.GetUserRegionInfo(this.Username); // user regions
#pragma warning disable CS0618
                    regionFilter = RegionUtils.GetRegionFilter(userRegionInfo);
                    // An empty filter means the user has no regions to see, so no devices are
                    // returned rather than an unfiltered list.
                    if (RegionUtils.IsFilterEmpty(regionFilter))
                    {
                        return Array.Empty<DeviceWithLatestBackupStorage>();
                    }

                    // A region id is checked against the user's regions and then merged into the
                    // region filter. groupId becomes Guid.Empty, so the provider receives no group
                    // and only the region filter narrows the devices.
                    if (nodeType == NodeProvider.TypeOfId.Region)
                    {
                        if (!RegionUtils.RegionInUserRegions(groupId, userRegionInfo, nodeProvider))
                        {
                            return Array.Empty<DeviceWithLatestBackupStorage>();
                        }
                        regionFilter = RegionUtils.MergeRegionFilter(regionFilter, new Guid[] { groupId });
                        groupId = Guid.Empty;
                    }
#pragma warning restore CS0618
                }

                var ability = new DcmAbility();
                var filters = new List<Filter>
                {
                    new Filter { Name = "IsSupport", Operation = Selnevel.BRIDEMEX.MC.Commons.DbUtils.Filter.Op.Equal, Values = new string[] { "1" } },
                    new Filter { Name = "DevicePlatform", Operation = Selnevel.BRIDEMEX.MC.Commons.DbUtils.Filter.Op.Equal, Values = new string[] { "NADA_XPT" } }
                };
                // The user's region filter, merged with the selected region when one was chosen,
                // joins the two fixed device filters.
                if (regionFilter != null)
                {
                    filters.Add(regionFilter);
                }

                return provider.GetDeviceWithLatestBackupStorage(
                    backupType,
                    ability, 
                    groupId,
                    query,
                    filters.ToArray());
            });
        }
    }
}
