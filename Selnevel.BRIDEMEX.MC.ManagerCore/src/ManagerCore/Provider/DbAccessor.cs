/*
 * Reads and writes maps and device-to-map links in the manager's Entity Framework context, which
 * the base class exposes as db. Maps are keyed by MapId. Link rows are keyed by device id, so each
 * device is placed on at most one map. Changes are saved either through the base AddEntity and
 * UpdateEntity helpers or directly, by waiting on SaveChangesAsync or calling SaveChanges.
 * ManagerProvider calls these methods and adds storage files and region checks on top.
 */
using Selnevel.BRIDEMEX.MC.ManagerCore.DBModel;
using Selnevel.BRIDEMEX.MC.ManagerCore.Model;
using Selnevel.BRIDEMEX.MC.Node.DBModel;
using Selnevel.BRIDEMEX.MC.Node.Storage;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Entity;
using System.Linq;
using System.Runtime.CompilerServices;

namespace Selnevel.BRIDEMEX.MC.ManagerCore.Provider
{
    internal class DbAccessor : Selnevel.BRIDEMEX.MC.Commons.DbUtils.DbDisposable<Selnevel.BRIDEMEX.MC.ManagerCore.DBModel.ManagerDbContext>
    {
        public Selnevel.BRIDEMEX.MC.ManagerCore.DBModel.MapEntity GetMap(Guid mapId)
        {
            // Find returns an entity the context already tracks before it queries the database,
            // and it yields null when no row has this id.
            return base.db.SYS_Maps.Find(new object[]
            {
                mapId
            });
        }

        public IEnumerable<Selnevel.BRIDEMEX.MC.ManagerCore.DBModel.MapEntity> GetMaps(Guid regionId)
        {
            // ToList runs the query at once, so the returned list no longer needs the context.
            return (from m in base.db.SYS_Maps
                    where m.RegionId == regionId
                    select m).ToList<Selnevel.BRIDEMEX.MC.ManagerCore.DBModel.MapEntity>();
        }

        public IQueryable<Selnevel.BRIDEMEX.MC.ManagerCore.DBModel.MapEntity> GetMaps()
        {
            // Returns the set itself with no query run, so callers can add filters that are
            // translated into the database query. Enumerating it queries through this accessor's
            // context.
            return base.db.SYS_Maps;
        }

        public Selnevel.BRIDEMEX.MC.ManagerCore.DBModel.MapEntity UpdateMap(Selnevel.BRIDEMEX.MC.ManagerCore.DBModel.MapEntity map)
        {
            return base.UpdateEntity<Selnevel.BRIDEMEX.MC.ManagerCore.DBModel.MapEntity>(map);
        }

        public Selnevel.BRIDEMEX.MC.ManagerCore.DBModel.MapEntity Addmap(Selnevel.BRIDEMEX.MC.ManagerCore.DBModel.MapEntity map)
        {
            // The callback reads the map back by the MapId of the entity passed in.
            return base.AddEntity<Selnevel.BRIDEMEX.MC.ManagerCore.DBModel.MapEntity>(map, () => this.GetMap(map.MapId));
        }

        public void DeleteMap(Guid mapId)
        {
            Selnevel.BRIDEMEX.MC.ManagerCore.DBModel.MapEntity map = this.GetMap(mapId);
            // An unknown id is ignored, with no error and no save.
            bool flag = map != null;
            if (flag)
            {
                base.db.SYS_Maps.Remove(map);
                // Wait blocks until the delete is saved, and a failed save surfaces as an
                // AggregateException.
                base.db.SaveChangesAsync().Wait();
            }
        }

        public MapOfDevice GetMapForDevice(Guid deviceId)
        {
            // No link row means the device is not placed on any map, and the method returns null.
            DBModel.DeviceNMapEntity deviceNMapEntity = base.db.SYS_DeviceNMaps.Find(new object[]
            {
                deviceId
            });
            bool flag = deviceNMapEntity != null;
            MapOfDevice result;
            if (flag)
            {
                result = new MapOfDevice(ModelConverter.EntityToModel(this.GetMap(deviceNMapEntity.MapId)), deviceNMapEntity.X, deviceNMapEntity.Y);
            }
            else
            {
                result = null;
            }
            return result;
        }

        public MapOfDevice AssignMapToDevice(Guid deviceId, Guid mapId, int x, int y)
        {
            DBModel.DeviceNMapEntity deviceNMapEntity = base.db.SYS_DeviceNMaps.Find(new object[]
            {
                deviceId
            });
            // The link is inserted or overwritten. For example, a device on map A at (10, 20)
            // assigned to map B at (5, 5) keeps its single row, now with B's id and the new
            // position.
            bool flag = deviceNMapEntity == null;
            if (flag)
            {
                deviceNMapEntity = base.AddEntity<DBModel.DeviceNMapEntity>(new DBModel.DeviceNMapEntity
                {
                    DeviceId = deviceId,
                    MapId = mapId,
                    X = x,
                    Y = y
                }, () => base.db.SYS_DeviceNMaps.Find(new object[]
                {
                    deviceId
                }));
            }
            else
            {
                deviceNMapEntity.MapId = mapId;
                deviceNMapEntity.X = x;
                deviceNMapEntity.Y = y;
                base.UpdateEntity<DBModel.DeviceNMapEntity>(deviceNMapEntity);
            }
            // After an insert this local holds the saved link as read back by device id.
            bool flag2 = deviceNMapEntity != null;
            MapOfDevice result;
            if (flag2)
            {
                // The map is read through the link's Map navigation property rather than looked up
                // by mapId.
                result = new MapOfDevice(ModelConverter.EntityToModel(deviceNMapEntity.Map), deviceNMapEntity.X, deviceNMapEntity.Y);
            }
            else
            {
                result = null;
            }
            return result;
        }

        public void ClearMapFromDevice(Guid deviceId)
        {
            DBModel.DeviceNMapEntity deviceNMapEntity = base.db.SYS_DeviceNMaps.Find(new object[]
            {
                deviceId
            });
            bool flag = deviceNMapEntity != null;
            if (flag)
            {
                base.db.SYS_DeviceNMaps.Remove(deviceNMapEntity);
                base.db.SaveChangesAsync().Wait();
            }
        }

        public IEnumerable<DeviceNPosition> GetDevices(Guid mapId)
        {
            // Include loads each linked device in the same query, and only devices whose State is
            // 0 are kept. The inner ToList ends the database query, so ToDeviceBase and new
            // Position run in memory on the loaded rows.
            return (from l in (from l in base.db.SYS_DeviceNMaps.Include("Device")
                               where l.MapId == mapId && l.Device.State == 0
                               select l).ToList<DBModel.DeviceNMapEntity>()
                    select new DeviceNPosition
                    {
                        Device = l.Device.ToDeviceBase(),
                        Position = new Position(l.X, l.Y)
                    }).ToList<DeviceNPosition>();
        }

        internal DeviceBaseEntity GetDevice(Guid deviceId)
        {
            // Returns null when no device has this id.
            return base.db.SYS_Devices.Find(new object[]{ deviceId});
        }

        internal void ResetRegionOfMaps(Guid regionId)
        {
            // Each map of the region gets Guid.Empty and is marked modified, and a single save
            // then writes all of them.
            foreach (DBModel.MapEntity current in from m in base.db.SYS_Maps
                                                  where m.RegionId == regionId
                                                  select m)
            {
                current.RegionId = Guid.Empty;
                base.db.Entry<DBModel.MapEntity>(current).State = EntityState.Modified;
            }
            base.db.SaveChangesAsync().Wait();
        }

        /// <summary>
        /// Removes the links of devices placed on a map of another region.
        /// </summary>
        internal void RemoveRegionMismatchLinks()
        {
            // The comparison runs in the database through both navigation properties, and ToList
            // loads the rows before RemoveRange. For example, a device in region R1 linked to a
            // map whose region was just reset to Guid.Empty no longer matches, so its link is
            // removed.
            base.db.SYS_DeviceNMaps.RemoveRange(base.db.SYS_DeviceNMaps.Where(l => l.Device.RegionId != l.Map.RegionId).ToList());
            base.db.SaveChanges();
        }

        internal IDictionary<Guid, int> GetNumOfDevicesForMaps()
        {
            // Counts every link row, whatever the device's State, unlike GetDevices. A map with no
            // links has no key in the dictionary rather than a count of 0.
            return (from r in base.db.SYS_DeviceNMaps
                    group r by r.MapId).ToDictionary((IGrouping<Guid, DBModel.DeviceNMapEntity> g) => g.Key, (IGrouping<Guid, DBModel.DeviceNMapEntity> g) => g.Count<DBModel.DeviceNMapEntity>());
        }
    }
}
