/*
 * Configures the DSC monitor log table, whose rows pair a log digest with its device, and loads
 * them through PrinterDcmProvider for one group or region. The data callback turns the incoming
 * query into one limited to the user's regions on Device.RegionId. It returns no rows for an
 * invalid group id, an empty user region filter or a region outside the user's regions. When a
 * region is chosen, it narrows the query to that region and clears the group id. The columns map
 * digest and device fields to headers and to entity queries.
 */
using System;
using Selnevel.BRIDEMEX.MC.Commons.DbUtils;
using Selnevel.BRIDEMEX.MC.Commons.G10NUtils;
using Selnevel.BRIDEMEX.MC.Manager.TableUtils;
using Selnevel.BRIDEMEX.MC.Manager.WebApp.Models.Device;
using Selnevel.BRIDEMEX.MC.ManagerCore.Region;
using Selnevel.BRIDEMEX.MC.Node;
using Selnevel.BRIDEMEX.MC.Plugin.PrinterDcm.DTO.MA.DscMonitor;
using Selnevel.BRIDEMEX.MC.Plugin.PrinterDcm.Manager;
using Selnevel.BRIDEMEX.MC.Plugin.PrinterDcm.Manager.DBModel;
using Selnevel.BRIDEMEX.MC.Plugin.PrinterDcm.Manager.Model;

namespace Selnevel.BRIDEMEX.MC.Manager.WebApp.Plugin.PrinterDcm.Models.DscMonitorLog
{
    /// <summary>
    /// DscMonitorLogsTableSettings
    /// </summary>
    public class DscMonitorLogsTableSettings : TableSettings<DscMonitorLogDigestWithDevice, DscMonitorLogEntity>
    {
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="language">language</param>
        /// <param name="groupId">groupId</param>
        public DscMonitorLogsTableSettings(string language, Guid groupId)
            : base(language, "dcm")
        {
            this.DataFrom<PrinterDcmProvider>(
                (query, provider) =>
                {
                    Query filter;
                    // A local copy, so clearing it for a region leaves the captured groupId
                    // unchanged for later loads of this table.
                    var targetGroupId = groupId;
                    using (var nodeProviderRef = new NodeProvider())
                    {
                        var nodeType = nodeProviderRef.GetTypeOf(groupId);
                        if (!DeviceHelper.IsValidId(nodeType))
                        {
                            return Array.Empty<DscMonitorLogDigestWithDevice>();
                        }

                        var userRegionDto = nodeProviderRef.GetUserRegionInfo(this.Username);
                        // The query is scoped to the user's regions through the device's RegionId
                        // path before the emptiness check, which rebuilds the plain region filter
                        // from the same user info.
                        filter = RegionUtils.SetRegionFilter(query, userRegionDto, "Device.RegionId");

                        if (RegionUtils.IsFilterEmpty(RegionUtils.GetRegionFilter(userRegionDto)))
                        {
                            return Array.Empty<DscMonitorLogDigestWithDevice>();
                        }

                        // For a region id, the region must belong to the user. The query is then
                        // narrowed to it on the same Device.RegionId path, and the group id is
                        // cleared so only the region filter selects devices.
                        if (nodeType == NodeProvider.TypeOfId.Region)
                        {
                            if (!RegionUtils.RegionInUserRegions(groupId, userRegionDto, nodeProviderRef))
                            {
                                return Array.Empty<DscMonitorLogDigestWithDevice>();
                            }

                            filter = RegionUtils.MergeRegionFilter(filter, new Guid[] { groupId }, "Device.RegionId"); // get specific region as key
                            targetGroupId = Guid.Empty;
                        }
                    }

                    // The provider receives either the original group id with the region-scoped
                    // query, or Guid.Empty with a query narrowed to the chosen region.
                    return provider.GetDscMonitorLogsWithDevice(targetGroupId, filter);
                });

            // Device name is the default sort, and the IP address is queried as a long on the
            // entity. Status shows localized text: a status of 2 looks up the dcm key
            // dsc.monitor.tasklog.detail.component.status.2 in the given language. Device Id and
            // Log Id have fixed English headers and pass false for both flags.
            this.Table(
                Column(Digest => Digest.Device.DeviceName, X("dsc-monitor-log.deviceName", null), isSortDefault: true, Query: Query<string>(DscLogEntity => DscLogEntity.Device.DeviceName), Id: "deviceName"),
                Column(Digest => Digest.Device.SerialNumber, X("dsc-monitor-log.serialNumber", null), false, Query: Query<string>(DscLogEntity => DscLogEntity.Device.SerialNumber), Id: "serialNumber"),
                Column(Digest => Digest.Device.ProductName, X("dsc-monitor-log.productName", null), Query: Query<string>(DscLogEntity => DscLogEntity.Device.ProductName), Id: "productName"),
                Column(Digest => Digest.Device.IPv4Address, X("dsc-monitor-log.ipAddress", null), Query: Query<long>(DscLogEntity => DscLogEntity.Device.IPv4Address), Id: "ipAddress"),
                Column(Digest => Digest.Filename, X("dsc-monitor-log.filename", null), Query:Query<string>(DscLogEntity => DscLogEntity.Filename), Id: "fileName"),
                Column(Digest => Digest.LastModified, X("dsc-monitor-log.lastModified", null), Query: Query<DateTime>(DscLogEntity => DscLogEntity.LastModified), Id: "lastModified"),
                Column(Digest => Digest.Status, X("dsc-monitor-log.status", null), false, true, null, "status", Query<int>(DscLogEntity => DscLogEntity.Status), stt => L10N.X("dcm", "dsc.monitor.tasklog.detail.component.status." + stt.ToString(), language)),
                Column(Digest => Digest.NumOfDiffs, X("dsc-monitor-log.numOfDiffs", null), Query: Query<int>(DscLogEntity => DscLogEntity.NumOfDiffs), Id: "numOfDiffs"),
                Column(Digest => Digest.Device.DeviceId, "Device Id", false, false, Id: "deviceId"),
                Column(Digest => Digest.LogId, "Log Id", false, false, Id: "logId")
                );
        }
    }
}
