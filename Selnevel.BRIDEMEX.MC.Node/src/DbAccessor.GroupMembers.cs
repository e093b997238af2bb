/*
 * Turns a device group id into a queryable set of the devices that belong to it. The group is read
 * through GetDeviceGroup. Static groups draw on their own Devices collection, while dynamic groups
 * apply the filters stored in FilterJson to everything GetDevices returns. Both kinds keep only
 * devices with State 0 and, unless AnyRegion is set, only devices in the regions linked to the
 * group in SYS_DeviceGroupsNRegions. The agent-name variant can also narrow the result to a set of
 * ids and turns alert-code filters into device ids. It then passes the devices through
 * LeftJoinDeviceBaseEntityAndAgent to attach agent and region names.
 */
using Selnevel.BRIDEMEX.MC.Account.BRIDEMEXData;
using Selnevel.BRIDEMEX.MC.Commons.DbUtils;
using Selnevel.BRIDEMEX.MC.Node.DBModel;
using Selnevel.BRIDEMEX.MC.Node.Model;
using NLog;
using Newtonsoft.Json;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.Entity.Validation;
using System.Linq;
using OIPMCCommons = Selnevel.BRIDEMEX.MC.Commons;

namespace Selnevel.BRIDEMEX.MC.Node
{
    internal partial class DbAccessor : DbDisposable<NodeDbContext>
    {
        #region DeviceGroup

        /// <summary>
        /// Returns an empty queryable when the group is missing or is neither static nor dynamic,
        /// so callers can enumerate the result without a null check.
        /// </summary>
        public IQueryable<DeviceBaseEntity> GetDevicesInDeviceGroup(Guid i_groupId)
        {
            var group = GetDeviceGroup(i_groupId);
            // Because && binds tighter than ||, this reads as "no group, or a type that is neither
            // Static nor Dynamic".
            if (group == null || group.Type != DeviceGroupEntity.GroupType.Static && group.Type != DeviceGroupEntity.GroupType.Dynamic)
            {
                return Enumerable.Empty<DeviceBaseEntity>().AsQueryable();
            }

            // The linked region ids are read into an array before any branch is chosen, even when
            // AnyRegion later makes them unused. For example, a group linked to R1 and R2 drops a
            // device in R3 unless AnyRegion is true.
            var regions = db.SYS_DeviceGroupsNRegions.Where(a => a.GroupId == group.GroupId)
                                            .Select(a => a.RegionId).ToArray();

            if (group.Type == DeviceGroupEntity.GroupType.Static)
            {
                if (group.Devices == null)
                {
                    return Enumerable.Empty<DeviceBaseEntity>().AsQueryable();
                }

                if (group.AnyRegion == false)
                {
                    // Devices is the group's own collection, so this filter runs as LINQ to
                    // Objects, and AsQueryable only wraps the in-memory result.
                    return group.Devices.Where(d => d.State == 0 && regions.Contains(d.RegionId)).AsQueryable();
                }
                else
                {
                    return group.Devices.Where(d => d.State == 0).AsQueryable();
                }
            }
            else
            {
                // The filters stored for a dynamic group are deserialized and combined with AND
                // into one predicate on DeviceBaseEntity.
                var filter = Filter.CreateAndExpression<DeviceBaseEntity>(
                                         JsonConvert.DeserializeObject<ICollection<Filter>>(group.FilterJson)
                                         );
                if (group.AnyRegion == false)
                {
                    // The state and region conditions are applied first, and the stored filter
                    // predicate is applied on top of them.
                    return GetDevices().Where(d => d.State == 0 && regions.Contains(d.RegionId)).Where(filter).AsQueryable();
                }
                else
                {
                    return GetDevices().Where(d => d.State == 0).Where(filter).AsQueryable();
                }
            }
        }

        /// <summary>
        /// Works like GetDevicesInDeviceGroup but returns devices joined with agent and region
        /// names. A null i_deviceIds means no id restriction, and a non-null set keeps only the
        /// devices whose DeviceId it contains.
        /// </summary>
        public IQueryable<DeviceBaseEntityWithAgentName> GetDevicesWithAgentNameInDeviceGroup(Guid i_groupId, HashSet<Guid> i_deviceIds)
        {
            var group = GetDeviceGroup(i_groupId);
            if (group == null || group.Type != DeviceGroupEntity.GroupType.Static && group.Type != DeviceGroupEntity.GroupType.Dynamic)
            {
                return Enumerable.Empty<DeviceBaseEntityWithAgentName>().AsQueryable();
            }

            var regions = db.SYS_DeviceGroupsNRegions.Where(a => a.GroupId == group.GroupId)
                                            .Select(a => a.RegionId).ToArray();

            if (group.Type == DeviceGroupEntity.GroupType.Static)
            {
                if (group.Devices == null)
                {
                    return Enumerable.Empty<DeviceBaseEntityWithAgentName>().AsQueryable();
                }

                // For static groups the id set only narrows the group's own devices, and the
                // stored filters play no part.
                if (i_deviceIds != null)
                {
                    if (group.AnyRegion == false)
                    {
                        return LeftJoinDeviceBaseEntityAndAgent(group.Devices.Where(d => (d.State == 0
                                                                                          && i_deviceIds.Contains(d.DeviceId)
                                                                                          && regions.Contains(d.RegionId))).AsQueryable());
                    }
                    else
                    {
                        return LeftJoinDeviceBaseEntityAndAgent(group.Devices.Where(d => (d.State == 0
                                                                                          && i_deviceIds.Contains(d.DeviceId))).AsQueryable());
                    }
                }
                else
                {
                    if (group.AnyRegion == false)
                    {
                        return LeftJoinDeviceBaseEntityAndAgent(group.Devices.Where(d => d.State == 0 && regions.Contains(d.RegionId)).AsQueryable());
                    }
                    else
                    {
                        return LeftJoinDeviceBaseEntityAndAgent(group.Devices.Where(d => d.State == 0).AsQueryable());
                    }
                }
            }
            else
            {
                // Alert-code filters are pulled out of the stored filters because they are
                // resolved into device ids through GetDevicesWithAlerts rather than turned into
                // the predicate.
                var filters = JsonConvert.DeserializeObject<ICollection<Filter>>(group.FilterJson);
                var alertCodes = NodeProvider.ExtractAlertCodeFilter(filters);

                IQueryable<DeviceBaseEntityWithAgentName> queryable;
                //Contain alert code filter
                if (alertCodes.Any())
                {
                    // Ids found from alerts are collected in a set of their own and narrowed to the
                    // ones passed in, as the other filters do; the caller's set is left unchanged.
                    var alertDeviceIds = new HashSet<Guid>();

                    foreach (var fc in alertCodes)
                    {
                        // Collects the ids found for every alert code into one set, so a device
                        // that matches any of the codes is kept.
                        foreach (Guid p in GetDevicesWithAlerts(fc.Key, fc.Value))
                        {
                            alertDeviceIds.Add(p);
                        }
                    }

                    if (i_deviceIds != null)
                    {
                        // Narrowing example: alerts give {A, B, C} and the caller passed {B, D},
                        // which leaves {B}.
                        alertDeviceIds.IntersectWith(i_deviceIds);
                    }
                    // After this reassignment the alert-derived set acts as the id restriction, so
                    // the i_deviceIds != null branches below are the ones taken whenever alert
                    // codes were present.
                    i_deviceIds = alertDeviceIds;

                    // No device that is found by alert (and passed in, if ids were) gives an empty
                    // result here, because an empty id set would otherwise match nothing further
                    // down anyway.
                    if (!i_deviceIds.Any())
                    {
                        return Array.Empty<DeviceBaseEntityWithAgentName>().AsQueryable();
                    }
                }

                // The remaining filters are ANDed into a predicate on the joined type, so they can
                // also test the agent and region name fields filled by the join.
                var filterExpression = Filter.CreateAndExpression<DeviceBaseEntityWithAgentName>(NodeProvider.RemoveAlertCodeFilter(filters));

                if (i_deviceIds != null)
                {
                    if (group.AnyRegion == false)
                    {
                        var dbs = LeftJoinDeviceBaseEntityAndAgent(GetDevices()
                        .Where(d => (d.State == 0
                                         && i_deviceIds.Contains(d.DeviceId)
                                         && regions.Contains(d.RegionId)))
                        .AsQueryable());
                        // LeftJoinDeviceBaseEntityAndAgent returns null only for a null input, and
                        // that null is passed on to the caller as it is.
                        if (dbs == null)
                        {
                            return null;
                        }
                        // The filter runs after the join, on the in-memory queryable the join
                        // produces, and not in the database.
                        return dbs.Where(filterExpression).AsQueryable();
                    }
                    else
                    {
                        return LeftJoinDeviceBaseEntityAndAgent(
                          GetDevices().Where(d => d.State == 0
                                             && i_deviceIds.Contains(d.DeviceId)).AsQueryable())
                              .Where(filterExpression).AsQueryable();
                    }
                }
                else
                {
                    if (group.AnyRegion == false)
                    {
                        var dbs = LeftJoinDeviceBaseEntityAndAgent(GetDevices()
                               .Where(d => d.State == 0 && regions.Contains(d.RegionId))
                               .AsQueryable());
                        if (dbs == null)
                        {
                            return null;
                        }
                        return dbs.Where(filterExpression).AsQueryable();
                    }
                    else
                    {
                        // This is the case with no id set and any region: every device with State
                        // 0 is joined, then filtered.
                        return LeftJoinDeviceBaseEntityAndAgent(GetDevices().Where(d => d.State == 0).AsQueryable()).Where(filterExpression).AsQueryable();
                    }
                }
            }
        }

        /// <summary>
        /// Joins devices to agents on AgentId and then to regions on RegionId as left outer joins,
        /// so a device with no matching agent or region is still returned with a null AgentName or
        /// RegionName. A null input gives null back.
        /// </summary>
        public IQueryable<DeviceBaseEntityWithAgentName> LeftJoinDeviceBaseEntityAndAgent(IQueryable<DeviceBaseEntity> devices)
        {
            if (devices == null)
            {
                // nothing to do
                return null;
            }

            // AsEnumerable on both sides makes the joins run in memory over what GetDevices,
            // GetAgents and GetRegions yield. The final AsQueryable therefore wraps an in-memory
            // sequence.
            return (from dev in devices.AsEnumerable()
                    join a in GetAgents().AsEnumerable()
                    on dev.AgentId equals a.AgentId into agents
                    from myAgent in agents.DefaultIfEmpty()

                    select new
                    {
                        // DefaultIfEmpty leaves myAgent null when no agent has the device's
                        // AgentId. For example, a device whose agent was not returned gets
                        // AgentName null instead of being dropped.
                        myAgent,
                        dev
                    } into devAgent
                    join r in GetRegions().AsEnumerable()
                    on devAgent.dev.RegionId equals r.RegionId into reg
                    from myReg in reg.DefaultIfEmpty()
                    select new
                    {
                        devAgent,
                        myReg
                    } into tmp
                    select new DeviceBaseEntityWithAgentName
                    {
                        // Each device field is copied across unchanged. AlertCodes is flattened to
                        // an array of code values, and a null collection stays null because of the
                        // ?. operator.
                        AgentId = tmp.devAgent.dev.AgentId,
                        AgentName = tmp.devAgent.myAgent != null ? tmp.devAgent.myAgent.Name : null,
                        RegionId = tmp.devAgent.dev.RegionId,
                        RegionName = tmp.myReg != null ? tmp.myReg.Name : null,
                        CreationDate = tmp.devAgent.dev.CreationDate,
                        DeviceId = tmp.devAgent.dev.DeviceId,
                        DeviceName = tmp.devAgent.dev.DeviceName,
                        DeviceType = tmp.devAgent.dev.DeviceType,
                        GeoLocation = tmp.devAgent.dev.GeoLocation,
                        Hint = tmp.devAgent.dev.Hint,
                        Hostname = tmp.devAgent.dev.Hostname,
                        IPv4Address = tmp.devAgent.dev.IPv4Address,
                        SubnetMask = tmp.devAgent.dev.SubnetMask,
                        GatewayAddress = tmp.devAgent.dev.GatewayAddress,
                        IPv6Address = tmp.devAgent.dev.IPv6Address,
                        Link = tmp.devAgent.dev.Link,
                        LocalIndex = tmp.devAgent.dev.LocalIndex,
                        Location = tmp.devAgent.dev.Location,
                        Manufacturer = tmp.devAgent.dev.Manufacturer,
                        Note = tmp.devAgent.dev.Note,
                        Organization = tmp.devAgent.dev.Organization,
                        PhysicalAddress = tmp.devAgent.dev.PhysicalAddress,
                        ProductName = tmp.devAgent.dev.ProductName,
                        SerialNumber = tmp.devAgent.dev.SerialNumber,
                        State = tmp.devAgent.dev.State,
                        Timezone = tmp.devAgent.dev.Timezone,
                        ReceivedDate = tmp.devAgent.dev.ReceivedDate,
                        Status = tmp.devAgent.dev.Status,
                        Severity = tmp.devAgent.dev.Severity,
                        Training = tmp.devAgent.dev.Training,
                        AlertCodes = tmp.devAgent.dev.AlertCodes?.Select(a => a.AlertCode).ToArray(),
                    }).AsQueryable();
        }
        #endregion DeviceGroup
    }
}
