/*
 * Lists the devices under a node with their security policy status, limited to the regions the
 * current user may see. The data lambda first uses a node provider to check the id and build a
 * region filter. A region id is folded into that filter, and only then is the printer provider
 * queried with the group id and the filter. Several of these checks end early with an empty array
 * instead of querying.
 */
using System;
using System.Collections.Generic;
using Selnevel.BRIDEMEX.MC.ManagerCore.Region;
using Selnevel.BRIDEMEX.MC.Manager.TableUtils;
using Selnevel.BRIDEMEX.MC.Node;
using Selnevel.BRIDEMEX.MC.Plugin.PrinterDcm.Manager;
using Selnevel.BRIDEMEX.MC.Plugin.PrinterDcm.Manager.DBModel;
using Selnevel.BRIDEMEX.MC.Plugin.PrinterDcm.Manager.Model;
using Selnevel.BRIDEMEX.MC.Manager.WebApp.Models.Device;

namespace Selnevel.BRIDEMEX.MC.Manager.WebApp.Plugin.PrinterDcm.Models.SecurityPolicy
{
    public class SecurityPolicyTableSettings : TableSettings<DeviceWithSecurityPolicyStatus, DeviceSpLogAuditLogJoinedEntity>
    {
        public SecurityPolicyTableSettings(string Language, Guid groupId) : base(Language, @"dcm")
        {
            DataFrom<PrinterDcmProvider>(
              (query, provider) =>
              {
                  // Stays null when the user's region filter is itself null, and then no region
                  // restriction is passed to the provider.
                  Commons.DbUtils.Query regionFilterQuery = null;
                  // The node provider is needed only for these lookups, and the using block
                  // disposes it before the main query runs.
                  using (var nodes = new NodeProvider())
                  {
                      var deviceType = nodes.GetTypeOf(groupId);
                      // An id that is not a valid node type gives an empty table rather than an
                      // error.
                      if (!DeviceHelper.IsValidId(deviceType))
                      {
                          return Array.Empty<DeviceWithSecurityPolicyStatus>();
                      }

                      // The current user's region info drives every region check below.
                      var userRegionInfo = nodes.GetUserRegionInfo(Username);
                      var regionFilter = RegionUtils.GetRegionFilter(userRegionInfo);
                      // An empty region filter ends the fetch with no rows.
                      if(RegionUtils.IsFilterEmpty(regionFilter))
                      {
                          return Array.Empty<DeviceWithSecurityPolicyStatus>();
                      }

                      regionFilterQuery = regionFilter != null ? new Commons.DbUtils.Query(new List<Commons.DbUtils.Filter> { regionFilter}) : null;

                      // Region ids take a different path from group ids. They are checked against
                      // the user's regions and then carried by the filter instead of the id.
                      if (deviceType == NodeProvider.TypeOfId.Region)
                      {
                          // A region outside the user's regions gives an empty table, not the
                          // user's whole allowed set.
                          if (!RegionUtils.RegionInUserRegions(groupId, userRegionInfo, nodes))
                          {
                              return Array.Empty<DeviceWithSecurityPolicyStatus>();
                          }

                          // The requested region is merged into the user's filter, and groupId is
                          // then set to Guid.Empty. From here on, the region reaches the provider
                          // only through the filter.
                          regionFilterQuery = RegionUtils.MergeRegionFilter(regionFilterQuery, new[] { groupId });
                          groupId = Guid.Empty;
                      }
                  }
                  // For a group id, this call receives both the group and the user's region
                  // filter, so both limit the rows.
                  return provider.GetDeviceWithSecuritPolicyLogs(groupId, query, regionFilterQuery);
              }
          );

            // The device columns read their fields through the joined entity's Device part.
            // lastUpdate sorts on the policy log's LoggedUntil, and status is exported as the text
            // X gives for the status value.
            Table(
                Column(
                        (SecurityPolicyLog) => SecurityPolicyLog.DeviceId, X("dcm-sp.component.device.deviceId"), Id: "deviceId", Show: false
                    ),
                    Column(
                        (SecurityPolicyLog) => SecurityPolicyLog.DeviceName, X("dcm-sp.component.device.deviceName"), isRequired: true, sortable: true, Id: "deviceName",
                        Query: Query((logEntity) => logEntity.Device.DeviceName)
                    ),
                    Column(
                        (SecurityPolicyLog) => SecurityPolicyLog.SerialNumber, X("dcm-sp.component.device.serialNumber"), sortable: true,
                        Query: Query((logEntity) => logEntity.Device.SerialNumber)
                    ),
                    Column(
                        (SecurityPolicyLog) => SecurityPolicyLog.ProductName, X("dcm-sp.component.device.productName"), sortable: true,
                        Query: Query((logEntity) => logEntity.Device.ProductName)
                    ),
                    Column(
                        (SecurityPolicyLog) => SecurityPolicyLog.IPv4Address, X("dcm-sp.component.device.ipv4Address"), sortable: true,
                        Query: Query((logEntity) => logEntity.Device.IPv4Address)
                    ),
                    Column(
                        (SecurityPolicyLog) => SecurityPolicyLog.IPv6Address, X("dcm-sp.component.device.ipv6Address"), sortable: true,
                        Query: Query((logEntity) => logEntity.Device.IPv6Address)
                    ),
                    Column(
                        (SecurityPolicyLog) => SecurityPolicyLog.LastUpdate, X("dcm-sp.component.update.date"), sortable: true, Id: "lastUpdate",
                        Query: Query((logEntity) => logEntity.SpLog.LoggedUntil)
                    ),
                    Column(
                        (SecurityPolicyLog) => SecurityPolicyLog.SecurityPolicyStatus, X("dcm-sp.component.status"), sortable: true,
                        Query: Query((logEntity) => logEntity.Status), Id: "status",
                        ExportFormatter: (status) => X(status)
                    )
                );
        }
    }
}
