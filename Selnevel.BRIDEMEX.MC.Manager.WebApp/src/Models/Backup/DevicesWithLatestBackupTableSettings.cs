/*
 * Builds the table of devices with their latest backup of a given type, limited to what the
 * current user's regions allow. On each data request, NodeProvider classifies the group id and the
 * user's region filter is built. When the id names a region, that region is checked against the
 * user's regions and merged into the filter, and only then is BackupStorageProvider queried. A
 * failed check yields an empty result instead of a query. Columns map
 * DeviceWithLatestBackupStorage properties to the joined backup-file and device entities.
 */
using System;
using Selnevel.BRIDEMEX.MC.Commons.DbUtils;
using Selnevel.BRIDEMEX.MC.Manager.TableUtils;
using Selnevel.BRIDEMEX.MC.Manager.WebApp.Models.Device;
using Selnevel.BRIDEMEX.MC.ManagerCore.Region;
using Selnevel.BRIDEMEX.MC.Node;
using Selnevel.BRIDEMEX.MC.Node.Storage;
using Selnevel.BRIDEMEX.MC.Node.Storage.DBModel;
using Selnevel.BRIDEMEX.MC.Node.Storage.Model;

namespace Selnevel.BRIDEMEX.MC.Manager.WebApp.Models.Backup
{
    public class DevicesWithLatestBackupTableSettings : TableSettings<DeviceWithLatestBackupStorage, DeviceBackupStorageFileEntity>
    {
        public DevicesWithLatestBackupTableSettings(string Language, string backupType, Guid groupId)
            : base(Language, "base")
        {
            // Setting data source
            DataFrom<BackupStorageProvider>((query, provider) =>
            {
                // Stays null when the region filter is null, in which case no extra filters are
                // passed to the storage query.
                Filter[] filters = null;
                // The node provider is disposed before the storage query runs, because it is only
                // needed for the id and region checks.
                using (var nodeProvider = new NodeProvider())
                {
                    var typeOfId = nodeProvider.GetTypeOf(groupId);
                    // An id that DeviceHelper does not accept ends the request with no rows.
                    if (!DeviceHelper.IsValidId(typeOfId)) return Array.Empty<DeviceWithLatestBackupStorage>();

                    var user = nodeProvider.GetUserRegionInfo(Username);
                    var regionFilter = RegionUtils.GetRegionFilter(user);
                    // A user whose region filter is empty sees no devices at all, so no query is
                    // issued.
                    if (RegionUtils.IsFilterEmpty(regionFilter)) return Array.Empty<DeviceWithLatestBackupStorage>();

                    if (typeOfId == NodeProvider.TypeOfId.Region)
                    {
                        // Rejects regions outside the user's own, even when the user has some
                        // region access.
                        if (!RegionUtils.RegionInUserRegions(groupId, user, nodeProvider))
                            return Array.Empty<DeviceWithLatestBackupStorage>();

                        regionFilter = RegionUtils.MergeRegionFilter(regionFilter, new[] { groupId });
                        // The region now constrains results through the merged filter, so the id
                        // is cleared before it is passed to the storage query as the group.
                        groupId = Guid.Empty;
                    }

                    filters = regionFilter == null ? null : new[] { regionFilter };
                }

                // Receives the original group id, or Guid.Empty after a region was merged into the
                // filters.
                return provider.GetDeviceWithLatestBackupStorage(backupType, groupId, query, filters);
            });
            
            // DeviceId is given no entity query. IPv4Address is filtered as a number, while the
            // other device fields are filtered as strings.
            Table(Column(DeviceWithLatestBackup => DeviceWithLatestBackup.LastUpdate,
                    X("deviceWithLatestBackup.lastUpdate"), false,
                    true,
                    null, "lastUpdate", Query(DeviceBackupStorageFileEntity => DeviceBackupStorageFileEntity.backupStorageFileEntity.LastUpdate),
                    null, true),
                Column(DeviceWithLatestBackup => DeviceWithLatestBackup.DeviceId,
                    X("device.deviceId"), false,
                    false,
                    null, null,
                    null,
                    null, true),
                Column(DeviceWithLatestBackup => DeviceWithLatestBackup.DeviceName,
                    X("device.deviceName"), true,
                    true,
                    null, "deviceName", Query(DeviceBackupStorageFileEntity => DeviceBackupStorageFileEntity.deviceBaseEntity.DeviceName, true, Filter(FilterSettings.FilterType.String)),
                    null, true),
                Column(DeviceWithLatestBackup => DeviceWithLatestBackup.ProductName,
                    X("device.productName"), false,
                    true, null, null,
                    Query(DeviceBackupStorageFileEntity => DeviceBackupStorageFileEntity.deviceBaseEntity.ProductName, true,
                        Filter(FilterSettings.FilterType.String))
                    , null, true),
                Column(DeviceWithLatestBackup => DeviceWithLatestBackup.SerialNumber,
                    X("device.serialNumber"), false,
                    true, null, null,
                    Query(DeviceBackupStorageFileEntity => DeviceBackupStorageFileEntity.deviceBaseEntity.SerialNumber, true,
                        Filter(FilterSettings.FilterType.String))
                    , null, true),
                Column(DeviceWithLatestBackup => DeviceWithLatestBackup.IPv4Address,
                    X("device.ipv4Address"), false,
                    true, null, null,
                    Query(DeviceBackupStorageFileEntity => DeviceBackupStorageFileEntity.deviceBaseEntity.IPv4Address,
                        true, Filter(FilterSettings.FilterType.Number))
                    , null, true),
                Column(DeviceWithLatestBackup => DeviceWithLatestBackup.Location,
                    X("device.location"), false,
                    true, null, null,
                    Query(DeviceBackupStorageFileEntity => DeviceBackupStorageFileEntity.deviceBaseEntity.Location
                        , true, Filter(FilterSettings.FilterType.String))
                    , null, true),
                Column(DeviceWithLatestBackup => DeviceWithLatestBackup.Organization,
                    X("device.organization"), false,
                    true, null, null,
                    Query(DeviceBackupStorageFileEntity => DeviceBackupStorageFileEntity.deviceBaseEntity.Organization
                        , true, Filter(FilterSettings.FilterType.String))
                    , null, true)
            );
        }
    }
}
