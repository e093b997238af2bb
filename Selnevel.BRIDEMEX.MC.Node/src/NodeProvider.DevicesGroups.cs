/*
 * Adds device and device-group operations to NodeProvider, all going through the shared db field
 * and converting entities to model objects with ModelConverter or extension methods. Device
 * lookups keep only managed devices, can be narrowed by alert codes taken from the query's filters
 * and by resource filters, and then apply the Query through ExecuteQuery. Removing and restoring
 * devices change the State column, while DeleteDevices cleans each device before deleting its row.
 * Service periods are kept in local configuration under a fixed owner and key, and weekday plans
 * with no periods are pruned on both read and write. Group methods pass groups and a separator to
 * DeviceGroupAnalyser to build node trees.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Selnevel.BRIDEMEX.MC.Commons.DbUtils;
using Selnevel.BRIDEMEX.MC.DTO.MA;
using Selnevel.BRIDEMEX.MC.LocalConfig;
using Selnevel.BRIDEMEX.MC.Node.DBModel;
using Selnevel.BRIDEMEX.MC.Node.Model;
using Selnevel.BRIDEMEX.MC.Node.Utils;

namespace Selnevel.BRIDEMEX.MC.Node
{
    public partial class NodeProvider : ProviderDisposable
    {
        /// <summary>
        /// Finds managed devices that are in both the alert-matched set (when an alert filter is
        /// present) and the set of device ids whose resource rows match the filters. Either set
        /// coming back empty returns an empty array at once.
        /// </summary>
        public IEnumerable<DeviceBaseWithAgentName> GetDevicesWithAgentName(DeviceResource deviceResource, Query i_query, ICollection<Filter> filters)
        {
            // A null query passes null here.
            IDictionary<string, int[]> alertCodeFilter = ExtractAlertCodeFilter(i_query?.Filters);

            // Null means no alert filter was asked for; an empty set means one was asked for but
            // no device matched.
            HashSet<Guid> deviceIdsMatchedAlert = null;
            if (alertCodeFilter != null && alertCodeFilter.Any())
            {
                // The sets for each key are merged into one: key A giving {d1,d2} and key B giving
                // {d2,d3} yields {d1,d2,d3}.
                deviceIdsMatchedAlert = alertCodeFilter.Aggregate(new HashSet<Guid>(), (hash, kv) =>
                {
                    foreach (var deviceId in GetDevicesWithAlerts(kv.Key, kv.Value))
                    {
                        hash.Add(deviceId);
                    }
                    return hash;
                });

                if (!deviceIdsMatchedAlert.Any()) return Array.Empty<DeviceBaseWithAgentName>();
            }

            // Each filter name is renamed through ColumnsMap when it has an entry and passes
            // through unchanged otherwise. New Filter objects are built, so the caller's filters
            // are not altered.
            IList<Filter> resourceFilters = filters
                    .Select(f =>
                            {
                                string n = deviceResource.ColumnsMap.ContainsKey(f.Name) ? deviceResource.ColumnsMap[f.Name] : f.Name;
                                return new Filter() { Name = n, Operation = f.Operation, Values = f.Values };
                            }).ToList();

            // The resource table is picked by the runtime type name of deviceResource.
            var devIdsInDeviceResource = new HashSet<Guid>(db.GetResources(deviceResource.GetType().Name, resourceFilters).Select(r => r.DeviceId).ToList());

            if (!devIdsInDeviceResource.Any()) return Array.Empty<DeviceBaseWithAgentName>();

            // With no alert filter only the resource ids restrict the result; otherwise a device
            // must be in both sets.
            var devIds = (deviceIdsMatchedAlert == null) ? devIdsInDeviceResource : devIdsInDeviceResource.Intersect(deviceIdsMatchedAlert);

            // ToList loads the joined rows first, so the query's filters, sort and paging run in
            // memory over AsQueryable rather than in the database.
            var devices = db.LeftJoinDeviceBaseEntityAndAgent(db.GetDevices().Where(d => d.State == (int)Model.DeviceBase.DeviceState.Managed && devIds.Contains(d.DeviceId)).Distinct()).ToList()
                .AsQueryable().ExecuteQuery(i_query).AsEnumerable()
                .Select(e => e.ToDeviceBaseWithAgentName());
            return devices;

        }

        public DeviceBase GetDevice(Guid i_id)
        {
            return db.GetDevice(i_id)?.ToDeviceBase();
        }

        public IEnumerable<string> GetProductNames(ICollection<Filter> deviceFilters = null)
        {
            // Only managed printers whose manufacturer is "Selnevel" contribute names;
            // deviceFilters is applied first and may be null.
            var devices = db.GetDevices().Where(Filter.CreateAndExpression<DeviceBaseEntity>(deviceFilters)).Where(d => d.State == (int)DeviceBase.DeviceState.Managed && d.DeviceType == "Printer" && d.Manufacturer == "Selnevel");
            if (devices == null) return null;
            // Distinct and OrderBy are added to the query, so names come back unique and sorted
            // ascending, and nothing runs until the caller enumerates.
            var names = devices.Select(d => d.ProductName)?.Distinct()?.OrderBy(p => p);
            return names;
        }

        /// <summary>
        /// An empty deviceType leaves every type, and Guid.Empty for groupId skips the group
        /// restriction.
        /// </summary>
        public IQueryable<DeviceBaseEntity> GetDeviceEntities(string deviceType, Guid groupId)
        {
            var result = db.GetDevices().Where(d => d.State == (int)DeviceBase.DeviceState.Managed);

            if (!string.IsNullOrEmpty(deviceType))
            {
                result = result.Where(d => d.DeviceType == deviceType);
            }

            if (groupId == Guid.Empty) return result;

            // Group membership ids are loaded into memory before they are matched against devices.
            var deviceIds = new HashSet<Guid>(db.GetDevicesInDeviceGroup(groupId)?.Select(d => d.DeviceId));

            // A group with no members gives an empty result, not all devices. Under SQLite the id
            // match runs in memory after AsEnumerable; otherwise Contains stays in the query for
            // the provider to translate.
            return deviceIds != null && deviceIds.Any()
                    ? (IsSQLite)
                                 ? result.AsEnumerable().Where(c => deviceIds.Contains(c.DeviceId)).AsQueryable()
                                 : result.Where(c => deviceIds.Contains(c.DeviceId)).AsQueryable()
                    : Enumerable.Empty<DeviceBaseEntity>().AsQueryable();
        }

        /// <summary>
        /// Marks the device Removed instead of deleting it. For an unknown id, UpdateDeviceState
        /// returns null and that null is passed to EntityToDeviceBase.
        /// </summary>
        public DeviceBase RemoveDevice(Guid i_id)
        {
            return ModelConverter.EntityToDeviceBase(UpdateDeviceState(i_id, DeviceBase.DeviceState.Removed));
        }

        /// <summary>
        /// Batch state change by id; no entities are loaded.
        /// </summary>
        public void RemoveDevices(IEnumerable<Guid> i_ids)
        {
            BatchUpdateState(i_ids, DeviceBase.DeviceState.Removed);
        }

        public void RestoreDevices(IEnumerable<Guid> i_ids)
        {
            BatchUpdateState(i_ids, DeviceBase.DeviceState.Managed);
        }

        /// <summary>
        /// Each dictionary entry pairs a device id with a hint string, and both are written
        /// together with the Removed state.
        /// </summary>
        public void RemoveDevicesWithHint(IDictionary<Guid, string> statusAndHitDic)
        {
            BatchUpdateStateAndHint(statusAndHitDic, DeviceBase.DeviceState.Removed);
        }

        public void RestoreDevicesWithHint(IDictionary<Guid, string> statusAndHitDic)
        {
            BatchUpdateStateAndHint(statusAndHitDic, DeviceBase.DeviceState.Managed);
        }

        /// <summary>
        /// Loads, sets State and saves a single device; returns null when the id is not found.
        /// </summary>
        private DeviceBaseEntity UpdateDeviceState(Guid i_id, DeviceBase.DeviceState i_state)
        {
            DeviceBaseEntity entity = db.GetDevice(i_id);
            if (entity == null) return null;

            entity.State = (int)i_state;
            db.UpdateDevice(entity);

            return entity;
        }

        private void BatchUpdateState(IEnumerable<Guid> i_ids, DeviceBase.DeviceState i_state)
        {
            db.UpdateStatus(i_ids, (int)i_state);
        }

        private void BatchUpdateStateAndHint(IDictionary<Guid, string> statusAndHitDic, DeviceBase.DeviceState i_state)
        {
            db.UpdateStatusAndHint(statusAndHitDic, (int)i_state);
        }

        /// <summary>
        /// Returns only the ids for which DeleteDevice reported true, so ids {a,b} where b fails
        /// give [a]. A null input gives an empty array.
        /// </summary>
        public IEnumerable<Guid> DeleteDevices(IEnumerable<Guid> i_ids)
        {
            return i_ids?.Aggregate(new List<Guid>(), (a, d) =>
            {
                if (DeleteDevice(d))
                {
                    a.Add(d);
                }
                return a;
            }) ?? (IEnumerable<Guid>)Array.Empty<Guid>();
        }

        /// <summary>
        /// CleanDevice runs before the row is deleted, and it runs even when the deletion then
        /// returns false.
        /// </summary>
        private bool DeleteDevice(Guid i_id)
        {
            CleanDevice(i_id);
            return db.DeleteDevice(i_id);
        }

        /// <summary>
        /// Agent and region ids are recomputed from the device, and the passed object itself is
        /// changed, before it is converted and saved.
        /// </summary>
        public DeviceBase UpdateDevice(DeviceBase i_device)
        {
            i_device.AgentId = GetAgentIdForDevice(i_device);
            i_device.RegionId = GetRegionIdForDevice(i_device);

            return ModelConverter.EntityToDeviceBase(db.UpdateDevice(ModelConverter.DeviceBaseToEntity(i_device, db)));
        }

        /// <summary>
        /// Grouping by Timezone yields each distinct value once, across devices in every state.
        /// </summary>
        public IEnumerable<string> GetDeviceTimezones()
        {
            return db.GetDevices().GroupBy(d => d.Timezone).Select(g => g.Key).AsEnumerable();
        }

        /// <summary>
        /// Copies only the listed fields onto io_to and returns the same instance; any other fields
        /// of io_to are left as they were.
        /// </summary>
        public static DeviceBase DeviceDtoToDeviceBase(DeviceDTO i_from, DeviceBase io_to)
        {
              io_to.DeviceId       = i_from.DeviceId      ;
              io_to.DeviceName      = i_from.DeviceName     ;
              io_to.DeviceType      = i_from.DeviceType     ;
              io_to.GeoLocation     = i_from.GeoLocation    ;
              io_to.Hint            = i_from.Hint           ;
              io_to.Hostname        = i_from.Hostname       ;
              io_to.IPv4Address    = i_from.IPv4Address   ;
              io_to.SubnetMask   = i_from.SubnetMask  ;
              io_to.GatewayAddress  = i_from.GatewayAddress ;
              io_to.IPv6Address     = i_from.IPv6Address    ;
              io_to.Location        = i_from.Location       ;
              io_to.Manufacturer    = i_from.Manufacturer   ;
              io_to.Note            = i_from.Note           ;
              io_to.Organization    = i_from.Organization   ;
              io_to.ProductName     = i_from.ProductName    ;
              io_to.PhysicalAddress = i_from.PhysicalAddress;
              io_to.SerialNumber    = i_from.SerialNumber   ;
              io_to.Timezone        = i_from.Timezone       ;
            return io_to;
        }

        /// <summary>
        /// A new LocalConfigProvider is opened for each call and disposed afterward.
        /// </summary>
        public static ServicePeriodDTO GetServicePeriod()
        {
            using (LocalConfigProvider localConfig = new LocalConfigProvider())
            {
                return RemoveNullPlans(localConfig.GetConfigJ<ServicePeriodDTO>(ServicePeriodOwner, ServicePeriodKey));
            }
        }

        /// <summary>
        /// A null argument is ignored and nothing is written.
        /// </summary>
        public void SetServicePerios(ServicePeriodDTO sp)
        {
            if (sp != null)
            {
                using (LocalConfigProvider localConfig = new LocalConfigProvider())
                {
                    localConfig.SetConfigJ<ServicePeriodDTO>(ServicePeriodOwner, ServicePeriodKey, RemoveNullPlans(sp));
                }
            }
        }

        /// <summary>
        /// Changes sp in place: entries for weekday 7 are always kept, and other days are dropped
        /// when their Periods is null. Plans for days 1 (null), 2 (set) and 7 (null) leave days 2
        /// and 7.
        /// </summary>
        private static ServicePeriodDTO RemoveNullPlans(ServicePeriodDTO sp)
        {
            if (sp != null)
            {
                sp.WeeklyPlan = sp.WeeklyPlan.Where(p => p.Weekday == 7 || p.Periods != null).ToList();
            }
            return sp;
        }

        public void UpdateStatusInDeviceBase(DeviceStatus status)
        {
            db.UpdateStatusInDeviceBase(status);
        }

        /// <summary>
        /// Groups are ordered by the text of Type, descending, so the order follows enum names
        /// rather than numeric values. With a query that has no sort, this ordering is applied
        /// after ExecuteQuery; otherwise it comes first and the query's own sort can replace it.
        /// </summary>
        public IEnumerable<DeviceGroupBase> GetDeviceGroups(Query query = null)
        {
            if (query != null && query.Sort == null)
            {
                return db.GetDeviceGroups().ExecuteQuery(query)
                    .OrderByDescending(g => g.Type.ToString()) // order by type
                    .AsEnumerable().Select(g => ModelConverter.EntityToDeviceGroupBase(g));
            }
            else
            {
                return db.GetDeviceGroups().OrderByDescending(g => g.Type.ToString()).ExecuteQuery(query)
                    .AsEnumerable().Select(g => ModelConverter.EntityToDeviceGroupBase(g));
            }
        }

        /// <summary>
        /// An empty separator returns no trees. Without a sort the trees are built ascending.
        /// </summary>
        public IEnumerable<DeviceGroupNodeTree> GetDeviceGroupNodeTrees(string speator, Query query = null)
        {
            if (string.IsNullOrEmpty(speator)) return Enumerable.Empty<DeviceGroupNodeTree>();
            
            var rs = GetDeviceGroups(query);
            bool ascending = query?.Sort == null ? true : query.Sort.Ascending;

            return DeviceGroupAnalyser.GetDeviceGroupNodeTrees(rs, speator, ascending).AsEnumerable();
        }

        public DeviceGroupBase GetDeviceGroup(System.Guid i_id)
        {
            return ModelConverter.EntityToDeviceGroupBase(db.GetDeviceGroup(i_id));
        }

        public DeviceGroupBase AddDeviceGroup(DeviceGroupBase i_group)
        {
            DeviceGroupEntity e = ModelConverter.DeviceGroupBaseToEntity(i_group, db);
            return ModelConverter.EntityToDeviceGroupBase(db.AddDeviceGroup(e));
        }

        public DeviceGroupBase UpdateDeviceGroup(DeviceGroupBase i_group)
        {
            DeviceGroupEntity e = ModelConverter.DeviceGroupBaseToEntity(i_group, db);
            return ModelConverter.EntityToDeviceGroupBase(db.UpdateDeviceGroup(e));
        }

        /// <summary>
        /// Delegates using only the group's id.
        /// </summary>
        public IEnumerable<DeviceBase> GetGroupMembers(DeviceGroupBase i_group, Query i_query = null)
        {
            return GetGroupMembers(i_group.GroupId, i_query);
        }

        public IEnumerable<DeviceBase> GetGroupMembers(Guid i_groupId, Query i_query = null)
        {
            return GetGroupMembersWithAgentName(i_groupId, i_query).Select(d => d.ToDeviceBase());
        }

        /// <summary>
        /// get group member device (with agentname).
        /// </summary>
        public IEnumerable<DeviceBaseWithAgentName> GetGroupMembersWithAgentName(Guid i_groupId, Query i_query = null)
        {
            // Uses the same alert-code narrowing as GetDevicesWithAgentName; a null set tells the
            // db call to apply no alert restriction.
            HashSet<Guid> deviceIdsMatchedAlert = null;
            if (i_query != null && i_query.Filters != null && i_query.Filters.Any())
            {
                IDictionary<string, int[]> alertCodeFilter = ExtractAlertCodeFilter(i_query.Filters);

                if (alertCodeFilter.Any())
                {
                    deviceIdsMatchedAlert = alertCodeFilter.Aggregate(new HashSet<Guid>(), (hash, kv) =>
                    {
                        foreach (var deviceId in GetDevicesWithAlerts(kv.Key, kv.Value))
                        {
                            hash.Add(deviceId);
                        }
                        return hash;
                    });
                    
                    if (!deviceIdsMatchedAlert.Any()) return Array.Empty<DeviceBaseWithAgentName>();
                }
            }

            // A null result from the db gives an empty list.
            return db.GetDevicesWithAgentNameInDeviceGroup(i_groupId, deviceIdsMatchedAlert)
                     ?.ExecuteQuery(i_query).AsEnumerable().Select(e => e.ToDeviceBaseWithAgentName()) ?? new List<DeviceBaseWithAgentName>();
        }

        /// <summary>
        /// The group is converted to an entity first so the db call can store the given id set as
        /// its members.
        /// </summary>
        public void SetGroupMembers(StaticDeviceGroup i_group, ISet<Guid> i_deviceIds)
        {
            DeviceGroupEntity e = ModelConverter.DeviceGroupBaseToEntity(i_group, db);
            db.SetDevicesInDeviceGroup(e, i_deviceIds);
        }

        /// <summary>
        /// CleanGroup runs before the group row is deleted.
        /// </summary>
        public DeviceGroupBase DeleteDeviceGroup(Guid i_id)
        {
            CleanGroup(i_id);
            return ModelConverter.EntityToDeviceGroupBase(db.DeleteDeviceGroup(i_id));
        }

        /// <summary>
        /// True when the device is in at least one listed group; this makes one db call per group,
        /// stops at the first match, and returns false when no group ids are given.
        /// </summary>
        public bool IsDeviceInGroups(Guid deviceId, params Guid[] groupIds)
        {
            return groupIds.Any(g => db.IsDeviceInDeviceGroup(deviceId, g));
        }
    }
}
