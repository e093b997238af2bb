/*
 * Offers map and device-placement operations on top of DbAccessor. It adds the map image files
 * kept by StorageManager and checks on regions. Map results are built by ModelConverter and then
 * given a StorageFile looked up by the map's logical path. Region ids are checked through
 * NodeProvider before a map is saved. When a map's region changes, links between devices and maps
 * of different regions are removed.
 */
using Selnevel.BRIDEMEX.MC.Commons.DbUtils;
using Selnevel.BRIDEMEX.MC.ManagerCore.Model;
using Selnevel.BRIDEMEX.MC.Node;
using Selnevel.BRIDEMEX.MC.Node.Storage;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;

namespace Selnevel.BRIDEMEX.MC.ManagerCore.Provider
{
    public class ManagerProvider : Selnevel.BRIDEMEX.MC.Commons.DbUtils.ProviderDisposable
    {
        /// <summary>
        /// This is the same object passed to the base constructor, cast back to its concrete type
        /// to reach the map methods.
        /// </summary>
        private readonly Provider.DbAccessor db;

        public ManagerProvider() : base(new Provider.DbAccessor())
        {
            this.db = (base.DbAccessor as Provider.DbAccessor);
        }

        public Map GetMap(Guid mapId)
        {
            Map map = ModelConverter.EntityToModel(this.db.GetMap(mapId));
            bool flag = map != null;
            if (flag)
            {
                StorageManager storageManager = new StorageManager();
                // The storage lookup happens only when the map row exists, so an unknown id
                // returns null.
                map.StorageFile = storageManager.Get(map.LogicalPath, true);
            }
            return map;
        }

        public IEnumerable<Map> GetMaps(Guid regionId)
        {
            StorageManager storageManager = new StorageManager();
            // The accessor has already loaded the rows, but this Select is lazy. Conversion and
            // storage lookups run each time the caller enumerates the result.
            return (from e in this.db.GetMaps(regionId)
                    select e).Select<Selnevel.BRIDEMEX.MC.ManagerCore.DBModel.MapEntity, Map>(delegate(Selnevel.BRIDEMEX.MC.ManagerCore.DBModel.MapEntity e)
            {
                Map map = ModelConverter.EntityToModel(e);
                map.StorageFile = storageManager.Get(map.LogicalPath, true);
                return map;
            });
        }

        public IEnumerable<Map> GetMaps(IEnumerable<Guid> regionIds)
        {
            StorageManager storageManager = new StorageManager();
            // A null list, or one that contains Guid.Empty, returns every map. For example, {R1,
            // Guid.Empty} returns all maps, while {R1} filters by region in the database. The
            // final ToList does the storage lookups once, before returning.
            return (from e in ((regionIds != null && !regionIds.Contains(Guid.Empty)) ? from m in this.db.GetMaps()
                                                                                        where regionIds.Contains(m.RegionId)
                                                                                        select m : this.db.GetMaps()).AsEnumerable<Selnevel.BRIDEMEX.MC.ManagerCore.DBModel.MapEntity>()
                    select e).Select<Selnevel.BRIDEMEX.MC.ManagerCore.DBModel.MapEntity, Map>(delegate(Selnevel.BRIDEMEX.MC.ManagerCore.DBModel.MapEntity e)
            {
                Map map = ModelConverter.EntityToModel(e);
                map.StorageFile = storageManager.Get(map.LogicalPath, true);
                return map;
            }).ToList<Map>();
        }

        public Map AddMap(Guid mapId, string name, Guid regionId)
        {
            // Guid.Empty, meaning no region, passes this check. Any other id must name an existing
            // region, or null is returned and nothing is stored.
            bool flag = !this.IsValieRegionId(regionId);
            Map result;
            if (flag)
            {
                result = null;
            }
            else
            {
                Map map = new Map
                {
                    MapId = mapId,
                    Name = name,
                    RegionId = regionId,
                    LastModified = DateTime.UtcNow
                };
                StorageManager storageManager = new StorageManager();
                map.StorageFile = storageManager.Get(map.LogicalPath, true);
                // Width and Height come from decoding the image stored at the map's logical path,
                // so the file is read before the row is saved.
                using (Stream stream = storageManager.Load(map.StorageFile))
                {
                    using (Image bitmap = Image.FromStream(stream))
                    {
                        map.Width = bitmap.Width;
                        map.Height = bitmap.Height;
                    }
                }
                // The saved entity is converted back without a storage file, so the one found
                // above is copied onto the result.
                Map map2 = ModelConverter.EntityToModel(this.db.Addmap(ModelConverter.ModelToEntity(map, this.db)));
                bool flag2 = map2 != null;
                if (flag2)
                {
                    map2.StorageFile = map.StorageFile;
                }
                result = map2;
            }
            return result;
        }

        public Map UpdateMap(Map map)
        {
            bool flag = !this.IsValieRegionId(map.RegionId);
            Map result;
            if (flag)
            {
                result = null;
            }
            else
            {
                // An unknown MapId returns null before any file is read.
                Selnevel.BRIDEMEX.MC.ManagerCore.DBModel.MapEntity map2 = this.db.GetMap(map.MapId);
                bool flag2 = map2 == null;
                if (flag2)
                {
                    result = null;
                }
                else
                {
                    Guid oldRegionId = map2.RegionId;
                    StorageManager storageManager = new StorageManager();
                    // The lookup uses the caller's StorageFile.LogicalPath, so the incoming map
                    // must carry a StorageFile. The image is decoded again, so the stored size
                    // follows the current file.
                    map.StorageFile = storageManager.Get(map.StorageFile.LogicalPath, true);
                    using (Stream stream = storageManager.Load(map.StorageFile))
                    {
                        using (Image bitmap = Image.FromStream(stream))
                        {
                            map.Width = bitmap.Width;
                            map.Height = bitmap.Height;
                        }
                    }
                    map.LastModified = DateTime.UtcNow;
                    // ModelToEntity finds and modifies the row loaded above, so map2 and the saved
                    // row are the same tracked object; map2.RegionId holds the new value
                    // afterwards, so the old region is read beforehand.
                    Map map3 = ModelConverter.EntityToModel(this.db.UpdateMap(ModelConverter.ModelToEntity(map, this.db)));
                    bool flag3 = map3 != null;
                    if (flag3)
                    {
                        // This sets the StorageFile of the argument, not of the returned map3.
                        map.StorageFile = storageManager.Get(map.LogicalPath, true);
                        // Cleanup runs only on a region change. For example, moving a map from R1
                        // to R2 drops the links of R1 devices placed on it.
                        bool flag4 = oldRegionId != map3.RegionId;
                        if (flag4)
                        {
                            this.RemoveRegionMismatchLinks();
                        }
                    }
                    result = map3;
                }
            }
            return result;
        }

        private bool IsValieRegionId(Guid regionId)
        {
            bool flag = regionId == Guid.Empty;
            bool result;
            if (flag)
            {
                result = true;
            }
            else
            {
                // A new NodeProvider is opened and disposed for each check.
                using (NodeProvider nodeProvider = new NodeProvider())
                {
                    bool flag2 = nodeProvider.GetRegion(regionId) != null;
                    if (flag2)
                    {
                        result = true;
                    }
                    else
                    {
                        result = false;
                    }
                }
            }
            return result;
        }

        public void DeleteMap(Guid mapId)
        {
            // GetMap supplies the logical path. The file is deleted before the row, and an unknown
            // id does nothing.
            Map map = this.GetMap(mapId);
            bool flag = map != null;
            if (flag)
            {
                StorageManager storageManager = new StorageManager();
                storageManager.Delete(map.LogicalPath);
                this.db.DeleteMap(mapId);
            }
        }

        public MapOfDevice GetMapOfDevice(Guid deviceId)
        {
            MapOfDevice mapForDevice = this.db.GetMapForDevice(deviceId);
            bool flag = mapForDevice != null;
            if (flag)
            {
                StorageManager storageManager = new StorageManager();
                mapForDevice.StorageFile = storageManager.Get(mapForDevice.LogicalPath, true);
            }
            return mapForDevice;
        }

        /// <summary>
        /// Checks only the link row and does no storage lookup, unlike GetMapOfDevice.
        /// </summary>
        public bool DoesDeviceHaveMap(Guid deviceId)
        {
            MapOfDevice mapForDevice = this.db.GetMapForDevice(deviceId);
            return mapForDevice != null;
        }

        public MapOfDevice AssignMapToDevice(Guid deviceId, Guid mapId, int x, int y)
        {
            Selnevel.BRIDEMEX.MC.ManagerCore.DBModel.MapEntity map = this.db.GetMap(mapId);
            // The device and the map must be in the same region. For example, a device in R1 and a
            // map with Guid.Empty give null, and any existing link stays as it was.
            bool flag = this.db.GetDevice(deviceId).RegionId != map.RegionId;
            MapOfDevice result;
            if (flag)
            {
                result = null;
            }
            else
            {
                result = this.db.AssignMapToDevice(deviceId, mapId, x, y);
            }
            return result;
        }

        public void ClearMapFromDevice(Guid deviceId)
        {
            this.db.ClearMapFromDevice(deviceId);
        }

        internal void RemoveRegionMismatchLinks()
        {
            this.db.RemoveRegionMismatchLinks();
        }

        internal void ResetRegionOfMaps(Guid regionId)
        {
            this.db.ResetRegionOfMaps(regionId);
        }

        public IEnumerable<DeviceNPosition> GetDevices(Guid mapId)
        {
            // The accessor already returns a loaded list, and ToList copies it.
            return this.db.GetDevices(mapId).ToList<DeviceNPosition>();
        }

        public IDictionary<Guid, int> GetNumOfDevicesForMaps()
        {
            return this.db.GetNumOfDevicesForMaps();
        }
    }
}
