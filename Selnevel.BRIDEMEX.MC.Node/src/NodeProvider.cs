/*
 * Reads devices and device resources through a database accessor and turns the entities into model
 * objects, with paging, sorting and filters from a Query applied by ExecuteQuery. Large id lists
 * are split into chunks, and each chunk is read by a short-lived NodeProvider whose results are
 * merged into a set. Other code can register static cleanup callbacks, which the private Clean
 * methods run for a given id. Several queries mix database filtering with in-memory joins, so
 * where AsEnumerable is called decides which filters, paging and joins run in the database.
 */
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using Selnevel.BRIDEMEX.MC.Commons.DbUtils;
using Selnevel.BRIDEMEX.MC.Node.DBModel;
using Selnevel.BRIDEMEX.MC.Node.Model;

namespace Selnevel.BRIDEMEX.MC.Node
{
    public partial class NodeProvider : ProviderDisposable
    {
        /// <summary>
        /// Chunk length passed to SliceIntoChunk, which bounds how many ids go into one Contains
        /// set and so into one database query.
        /// </summary>
        private const int ChunkSize = 3000;
        private readonly DbAccessor db;
        private const string ServicePeriodOwner = "Device";
        private const string ServicePeriodKey = "ServicePeriod";
        private const string NoTimezone = "--";
        private const string DeviceAccessorClassPostfix = "DeviceAccessor";
        public const string AlertCodeFilterPrefix = "AlertCode_";

        /// <summary>
        /// Callbacks added here are run by CleanDevice for a device id; nothing in this class
        /// removes them.
        /// </summary>
        public static void RegisterDeviceCleaner(Action<Guid> cleaner)
        {
            DeviceCleaners.Add(cleaner);
        }

        public static void RegisterGroupCleaner(Action<Guid> cleaner)
        {
            GroupCleaners.Add(cleaner);
        }

        public static void RegisterAgentCleaner(Action<Guid> cleaner)
        {
            AgentCleaners.Add(cleaner);
        }

        /// <summary>
        /// Cleaners run in enumeration order, and nothing catches their exceptions, so one that
        /// throws stops the rest.
        /// </summary>
        private static void CleanDevice(Guid id)
        {
            foreach(var cleaner in DeviceCleaners)
            {
                cleaner(id);
            }
        }

        private static void CleanGroup(Guid id)
        {
            foreach (var cleaner in GroupCleaners)
            {
                cleaner(id);
            }
        }
        private static void CleanAgent(Guid id)
        {
            foreach (var cleaner in AgentCleaners)
            {
                cleaner(id);
            }
        }
        /// <summary>
        /// The accessor is handed to the base for disposal and cast back here so its typed query
        /// methods are reachable.
        /// </summary>
        public NodeProvider() : base(new DbAccessor())
        {
            db = DbAccessor as DbAccessor;
        }

        /// <summary>
        /// The transaction covers only this provider's accessor; the chunked reads below open their
        /// own NodeProvider and accessor.
        /// </summary>
        public DbContextTransaction BeginTransaction()
        {
            return db.BeginTransaction();
        }


        public IEnumerable<DeviceBase> GetDevices(Query i_query = null)
        {
            return GetDevices(DeviceBase.DeviceState.Managed, i_query);
        }

        /// <summary>
        /// Each chunk is read by a new provider that is disposed before the next chunk starts.
        /// Results go into a HashSet, so equal DeviceBase values appear once, and the input order
        /// is not kept.
        /// </summary>
        public IEnumerable<DeviceBase> GetDevices(IEnumerable<Guid> deviceIds, bool managedOnly = true)
        {
            var retHash = new HashSet<DeviceBase>();
            foreach (var chunk in deviceIds.SliceIntoChunk(ChunkSize))
            {
                var hash = new HashSet<Guid>(chunk);
                using (var provider = new NodeProvider())
                {
                    // The managedOnly choice is made here, once per chunk, by picking one of two
                    // query shapes.
                    var devs = managedOnly ? provider.db.GetDevices().Where(d => d.State == (int) DeviceBase.DeviceState.Managed && hash.Contains(d.DeviceId)) : provider.db.GetDevices().Where(d => hash.Contains(d.DeviceId));
                    foreach (var device in devs.AsEnumerable())
                        retHash.Add(device.ToDeviceBase());
                }
            }

            return retHash;
        }

        /// <summary>
        /// Uses the same chunking as GetDevices, and the region set applies to every chunk, so an
        /// empty regionIds gives an empty result.
        /// </summary>
        public IEnumerable<DeviceBase> GetDevicesInRegions(IEnumerable<Guid> deviceIds, IEnumerable<Guid> regionIds)
        {
            var retHash = new HashSet<DeviceBase>();
            var rHash = new HashSet<Guid>(regionIds);
            foreach (var chunk in deviceIds.SliceIntoChunk(ChunkSize))
            {
                var hash = new HashSet<Guid>(chunk);
                using (var provider = new NodeProvider())
                {
                    var devs =  provider.db.GetDevices().Where(d => hash.Contains(d.DeviceId) && rHash.Contains(d.RegionId));
                    foreach (var device in devs.AsEnumerable())
                        retHash.Add(device.ToDeviceBase());
                }
            }

            return retHash;
        }

        /// <summary>
        /// Returns a deferred query that runs only when enumerated, so it must be consumed while
        /// this provider is still alive.
        /// </summary>
        public IEnumerable<Guid> GetDeviceIds()
        {
            return db.GetDevices().Select(d => d.DeviceId);
        }

        public IQueryable<DeviceBaseEntity> GetDeviceEntities(Guid groupId)
        {
            return GetDeviceEntities(null, groupId);
        }

        /// <summary>
        /// Alert-code filters are resolved first into the union of matching device ids. Managed
        /// devices are then left-joined with their agents, and a DeviceId filter, if present, is
        /// applied in memory rather than by ExecuteQuery.
        /// </summary>
        public IEnumerable<DeviceBaseWithAgentName> GetDevicesWithAgentName(Query i_query = null)
        {
            var alertFilter = ExtractAlertCodeFilter(i_query?.Filters);
            HashSet<Guid> devIdsWithAlert = null;
            if (alertFilter != null && alertFilter.Any())
            {
                devIdsWithAlert = alertFilter.Aggregate(new HashSet<Guid>(), (hash, kv) =>
                {
                    foreach (var devId in GetDevicesWithAlerts(kv.Key, kv.Value))
                        hash.Add(devId);

                    return hash;
                });
                // An empty union means no device can match, so the database query is skipped.
                if (!devIdsWithAlert.Any()) return new DeviceBaseWithAgentName[0];
            }

            var upperQuery = devIdsWithAlert != null
                ? db.LeftJoinDeviceBaseEntityAndAgent(db.GetDevices()
                    .Where(d => d.State == (int)DeviceBase.DeviceState.Managed && devIdsWithAlert.Contains(d.DeviceId)))
                : db.LeftJoinDeviceBaseEntityAndAgent(db.GetDevices()
                    .Where(d => d.State == (int)DeviceBase.DeviceState.Managed));

            var id = new List<Guid>();
            if(i_query?.Filters != null)
            {
                foreach (var q in i_query.Filters)
                {
                    if (q.Name == "DeviceId")
                    {
                        // The id list is reassigned for each DeviceId filter, so the last one
                        // wins; Guid.Parse throws on a malformed value.
                        id = q.Values.Select(v => { return Guid.Parse(v); }).ToList();
                    }
                }
                if (id.Any()) {
                    // This removes the first DeviceId filter from the caller's own Query, so
                    // ExecuteQuery does not apply it again and the caller's Query no longer holds
                    // it afterwards.
                    i_query.Filters.Remove(i_query.Filters.First(filter => { return filter.Name == "DeviceId"; }));

                    // Everything after AsEnumerable runs in memory. Join yields one row per
                    // matching id, so an id listed twice gives two rows.
                    return upperQuery.AsEnumerable().Join(id, a => a.DeviceId, b => b, (a, b) => a).AsQueryable().ExecuteQuery(i_query).AsEnumerable().Select(e => e.ToDeviceBaseWithAgentName());
                }
            }

            return upperQuery.ExecuteQuery(i_query).AsEnumerable().Select(e => e.ToDeviceBaseWithAgentName());
        }

        public IEnumerable<DeviceBase> GetRemovedDevices(Query i_query = null)
        {
            return GetDevices(DeviceBase.DeviceState.Removed, i_query);
        }

        /// <summary>
        /// State is compared as an int because the entity stores the enum's numeric value.
        /// </summary>
        private IEnumerable<DeviceBase> GetDevices(DeviceBase.DeviceState state, Query i_query = null)
        {
            return db.GetDevices().Where(d => d.State == (int)state).ExecuteQuery(i_query).AsEnumerable().Select(e => e.ToDeviceBase());
        }

        public IEnumerable<DeviceBase> GetAllDevices(Query i_query = null)
        {
            return db.GetDevices().ExecuteQuery(i_query).AsEnumerable().Select(e => e.ToDeviceBase());
        }

        /// <summary>
        /// ColumnsMap turns public filter names into resource column names, and names not in the
        /// map pass through unchanged.
        /// </summary>
        public IEnumerable<DeviceWithResource> GetDevicesByResource<T>(IEnumerable<Filter> i_deviceFilters, IEnumerable<Filter> i_resourceFilters)
            where T : DeviceResource, new ()
        {
            var temp = new T();
            var resourceFilters = i_resourceFilters.Select(f => new Filter()
                { 
                    Name = temp.ColumnsMap.ContainsKey(f.Name) ? temp.ColumnsMap[f.Name] : f.Name,
                    Operation = f.Operation,
                    Values = f.Values
                }).ToList();
           return db.GetDevicesByResource(typeof (T).Name, i_deviceFilters.ToList(), resourceFilters).Select(e => new DeviceWithResource()
                {
                    DeviceBase = e.Device.ToDeviceBase(),
                    DeviceResource = ModelConverter.EntityToDeviceResource<T>(e, false)
                });
        }

        /// <summary>
        /// The group's device ids are filtered first, and an empty result returns early. Resources
        /// are then joined in memory with the device entities, and the query is applied to the
        /// joined result.
        /// </summary>
        public IEnumerable<T> GetDevicesByResource<T>(Query query, Guid i_groupId, ICollection<Filter> deviceFilters=null) where T : DeviceResource, new()
        {
            var deviceLookup = GetDeviceEntities(i_groupId).Where(Filter.CreateAndExpression<DeviceBaseEntity>(deviceFilters)).Select(d => d.DeviceId);

            if (deviceLookup == null || !deviceLookup.Any())
                return new T[0];

            var resources = GetResources(typeof(T).Name, new HashSet<Guid>(deviceLookup));
            var devices = db.GetDeviceEntities();

            // Calling AsEnumerable on devices loads every device entity, not only those in the
            // lookup, before the GroupJoin matches them by DeviceId.
            var results = resources.AsEnumerable().GroupJoin(devices.AsEnumerable(), r => r.DeviceId, d => d.DeviceId,
                SelectResource);

            return results.AsQueryable().ExecuteQuery(query).Select(e => ModelConverter.EntityToDeviceResource<T>(e, true));
        }

        private IQueryable<DeviceResourceEntity> GetResources(string name, HashSet<Guid> deviceIds)
        {
            return db.GetDeviceResources(name).Where(c => deviceIds.Contains(c.DeviceId));
        }

        /// <summary>
        /// Mutates the resource itself, setting Device to the first entity with that id or to null
        /// when none matches.
        /// </summary>
        private DeviceResourceEntity SelectResource(DeviceResourceEntity res, IEnumerable<DeviceBaseEntity> deviceBaseEntity)
        {
            res.Device = deviceBaseEntity.FirstOrDefault();
            return res;
        }

        /// <summary>
        /// Include loads each resource's Device in the same query instead of on later access.
        /// </summary>
        public IQueryable<DeviceResourceEntity> GetResourcesWithDevice(string name, HashSet<Guid> deviceIds)
        {
            return db.GetDeviceResources(name).Include(r => r.Device).Where(c => deviceIds.Contains(c.DeviceId));
        }

        public IEnumerable<DeviceBase> GetDevices(DeviceResource deviceResource, Query i_query, ICollection<Filter> filters)
        {
            var resourceFilters = filters.Select(f => new Filter()
            {
                Name = deviceResource.ColumnsMap.ContainsKey(f.Name) ? deviceResource.ColumnsMap[f.Name] : f.Name,
                Operation = f.Operation,
                Values = f.Values
            }).ToList();
            // Each device with at least one matching resource is selected once, so paging and
            // sorting from i_query see one row per device. GroupBy keeps one per DeviceId.
            var matchingResources = db.GetResources(deviceResource.GetType().Name, resourceFilters);
            // Any correlates each device with the filtered resources, so the match runs in the
            // database; the GroupBy runs in memory after ExecuteQuery has applied paging.
            return db.GetDevices().Where(d => matchingResources.Any(r => r.DeviceId == d.DeviceId))
                .ExecuteQuery(i_query).AsEnumerable().GroupBy(d => d.DeviceId)
                .Select(d => d.FirstOrDefault())?.Select(e => e.ToDeviceBase()) ??
                new DeviceBase[0];
        }
    }
}
