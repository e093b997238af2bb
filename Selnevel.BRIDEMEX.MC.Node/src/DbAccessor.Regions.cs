/*
 * Stores and queries regions, the regions linked to users and device groups, and device alert
 * codes through the Entity Framework context `db`, and classifies an id by the kind of record it
 * matches. Region adds and updates run under a static lock. Inside the lock, IP overlap is checked
 * against every other region, and any conflict throws an InvalidOperationException whose message
 * is the conflicting region's id. The Set methods replace a link set wholesale: they remove the
 * old rows and add the new ones, then commit both in one SaveChanges call. IQueryable results are
 * deferred, so the query runs only when the caller enumerates it.
 */
using Selnevel.BRIDEMEX.MC.Commons.DbUtils;
using Selnevel.BRIDEMEX.MC.Commons.IPUtils;
using Selnevel.BRIDEMEX.MC.Commons.StringUtils;
using Selnevel.BRIDEMEX.MC.LocalConfig;
using Selnevel.BRIDEMEX.MC.Node.DBModel;
using Selnevel.BRIDEMEX.MC.Node.Model;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Entity;
using System.Linq;

namespace Selnevel.BRIDEMEX.MC.Node
{
    partial class DbAccessor : DbDisposable<NodeDbContext>
    {
        private static NLog.Logger s_logger = NLog.LogManager.GetCurrentClassLogger();

        private class DateNCount
        {
            public DateTime Date;
            public long? Count;
        }

        private static object AgentsLocker = new object();
        /// <summary>
        /// Static, so this lock serializes region writes across every DbAccessor instance in the
        /// process and keeps each overlap check together with its save.
        /// </summary>
        private static object RegionsLocker = new object();

        /// <summary>
        /// Finds start in range and returns the whole minutes to the next element, e.g. range
        /// [10:00, 10:30, 11:00] with start 10:30 gives 30. If start is absent (index -1) or is the
        /// last element, the indexing goes out of bounds and throws.
        /// </summary>
        private static int GetTotal(DateTime[] range,  DateTime start) 
        {
            int index = Array.IndexOf(range, start);
            return (int)(range[index + 1] - range[index]).TotalMinutes;
        }

        #region Region

        public IQueryable<RegionEntity> GetRegions()
        {
            return db.SYS_Regions;
        }

        public RegionEntity GetRegion(Guid regionId)
        {
            return db.SYS_Regions.Find(regionId);
        }

        /// <summary>
        /// The inner query is part of the same expression, so the user's link rows are filtered in
        /// the database rather than loaded first.
        /// </summary>
        public IQueryable<RegionEntity> GetRegionsByUserId(Guid userId)
        {
            return GetRegions()
                .Where(r => db.SYS_UsersNRegions.Where(ur => ur.UserId == userId).Select(ur => ur.RegionId).Contains(r.RegionId));
        }

        public RegionEntity AddRegion(RegionEntity i_entity)
        {
            // An existing id is only logged and yields null, whereas an IP overlap below throws.
            var region = this.GetRegion(i_entity.RegionId);
            if (region != null)
            {
                var str = string.Format("try to add agent with existing agent id: {0}({1})", i_entity.Name, i_entity.RegionId);
                s_logger.Warn(str);
                return null;
            }

            lock (RegionsLocker)
            {
                region = GetOverlappedRegion(i_entity, GetRegions());

                if (region != null) throw new System.InvalidOperationException(region.RegionId.ToString());

                i_entity.LastModified = DateTime.UtcNow;
                db.Entry(i_entity).State = System.Data.Entity.EntityState.Added;
                db.SaveChanges();
            }

            // Re-reads the row through Find, which can return the already tracked entity.
            return this.GetRegion(i_entity.RegionId);
        }

        public RegionEntity UpdateRegion(RegionEntity i_entity)
        {
            lock (RegionsLocker)
            {
                var region = GetOverlappedRegion(i_entity, GetRegions());
                if (region != null) throw new System.InvalidOperationException(region.RegionId.ToString());

                i_entity.LastModified = DateTime.UtcNow;
                // Marking the whole entity Modified writes every mapped column, so the caller must
                // pass a fully populated entity.
                db.Entry(i_entity).State = System.Data.Entity.EntityState.Modified;
                db.SaveChanges();
            }

            return this.GetRegion(i_entity.RegionId);
        }

        public RegionEntity DeleteRegion(Guid regionId)
        {
            lock (RegionsLocker)
            {
                var re = db.SYS_Regions.Remove(this.GetRegion(regionId));
                db.SaveChanges();

                return re;
            }
        }

        public void SetUserRegions(Guid userId, IEnumerable<Guid> regionIds) 
        {
            var oldRegions = db.SYS_UsersNRegions.Where(r => r.UserId == userId);
            if (oldRegions.Count() != 0) {
                db.SYS_UsersNRegions.RemoveRange(oldRegions);
            }

            // Intersecting with all stored region ids drops unknown ids and duplicates, e.g. [A,
            // A, X] with only A stored yields one link to A.
            var filteredRegionIds = db.SYS_Regions.Select(r => r.RegionId).ToList().Intersect(regionIds);

            db.SYS_UsersNRegions.AddRange(filteredRegionIds.Select(regionId => new UsersNRegionsEntity(userId, regionId)));
            db.SaveChanges();
        }

        /// <summary>
        /// An Item1 entry of another region conflicts if it equals a current Item1 entry or IsIn a
        /// current Item2 entry. An Item2 entry conflicts if it IsOverlap a current Item2 entry or a
        /// current Item1 entry IsIn it. The first conflicting region in query order is returned,
        /// otherwise null.
        /// </summary>
        private RegionEntity GetOverlappedRegion(RegionEntity regionEntity, IQueryable<RegionEntity> entities)
        {
            var currIps = ModelConverter.ConvertAgentIpV4Addresses(regionEntity.IPv4Addresses);

            // Excluding the region's own id lets an update pass without matching its stored copy.
            foreach (var regionPair in entities.Where(e => e.RegionId != regionEntity.RegionId))
            {
                var regionRIpsPair = ModelConverter.ConvertAgentIpV4Addresses(regionPair.IPv4Addresses);

                if (!regionRIpsPair.Item1.Any(a1 =>
                                   currIps.Item2.Any(r => IsIn(a1, r)) ||
                                   currIps.Item1.Any(a2 => a1 == a2)) &&
                    !regionRIpsPair.Item2.Any(r1 => currIps.Item2.Any(r2 => IsOverlap(r1, r2)) ||
                                               currIps.Item1.Any(a => IsIn(a, r1))))
                    continue;
                return regionPair;
            }
            return null;
        }
        #endregion



        #region NodeGroup

        public IQueryable<GroupsNRegionsEntity> GetRegionsByGroupId(Guid groupId)
        {
            return db.SYS_DeviceGroupsNRegions.Where(gr => gr.GroupId == groupId);
        }

        /// <summary>
        /// Unlike SetUserRegions, region ids are not checked against stored regions here, and each
        /// id is added as given.
        /// </summary>
        public void SetDeviceGroupRegions(Guid groupId, IEnumerable<Guid> regionIds)
        {
            var existingRegions = db.SYS_DeviceGroupsNRegions.Where(r => r.GroupId == groupId);

            if (existingRegions.Any())
            {
                db.SYS_DeviceGroupsNRegions.RemoveRange(existingRegions);
            }

            db.SYS_DeviceGroupsNRegions.AddRange(regionIds.Select(regionId => new GroupsNRegionsEntity(groupId, regionId)));

            db.SaveChanges();
        }

        public void RemoveDeviceGroupRegions(Guid groupId) 
        {
            var existingRegions = this.GetRegionsByGroupId(groupId);

            if (existingRegions.Any())
            {
                db.SYS_DeviceGroupsNRegions.RemoveRange(existingRegions);
            }

            // Saves even when nothing was removed.
            db.SaveChanges();
        }
        #endregion

        #region deviceAlerts
        /// <summary>
        /// Distinct runs before the join, so a device matching several of the codes appears once.
        /// </summary>
        public IQueryable<Guid> GetDevicesWithAlerts(string deviceType, ICollection<int> alerts)
        {
            // The join keeps only ids that still match a stored device of the given type.
            return db.SYS_DeviceAlerts.Where(a => alerts.Contains(a.AlertCode)).Select(a => a.DeviceId).Distinct().Join(db.SYS_Devices.Where(d => d.DeviceType == deviceType), a => a, b => b.DeviceId, (id, dev) => id);
        }

        /// <summary>
        /// A null or empty collection leaves the device with no alerts. The removal and the new
        /// rows are committed together.
        /// </summary>
        public void SetDeviceAlerts(Guid deviceId, ICollection<int> alerts)
        {
            var existingAlerts = db.SYS_DeviceAlerts.Where(a => a.DeviceId == deviceId);
            db.SYS_DeviceAlerts.RemoveRange(existingAlerts);

            if (alerts != null && alerts.Any())
            {
                foreach (var alert in alerts)
                {
                    db.SYS_DeviceAlerts.Add(new DeviceAlertEntity
                    {
                        DeviceId = deviceId,
                        AlertCode = alert
                    });
                }
            }

            db.SaveChanges();
        }

        public IQueryable<int> GetDeviceAlerts(Guid deviceId)
        {
            return db.SYS_DeviceAlerts.Where(a => a.DeviceId == deviceId).Select(a => a.AlertCode);
        }
        #endregion

        /// <summary>
        /// Guid.Empty returns without any lookup. Otherwise the checks run in the order device
        /// group, region, agent, device, and the first non-null result decides the type.
        /// </summary>
        public NodeProvider.TypeOfId GetTypeOf(Guid id)
        {
            if (id == Guid.Empty) return NodeProvider.TypeOfId.Empty;

            if (GetDeviceGroup(id) != null) return NodeProvider.TypeOfId.DeviceGroup;

            if (GetRegion(id) != null) return NodeProvider.TypeOfId.Region;

            if (GetAgent(id) != null) return NodeProvider.TypeOfId.Agent;

            if (GetDevice(id) != null) return NodeProvider.TypeOfId.Device;

            return NodeProvider.TypeOfId.Others;
        }

    }
}
