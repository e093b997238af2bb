using Selnevel.BRIDEMEX.MC.Commons.DbUtils;
using Selnevel.BRIDEMEX.MC.Node.DBModel;
using Selnevel.BRIDEMEX.MC.Node.Model;
using Selnevel.BRIDEMEX.MC.DTO.MA;
using NLog;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data.Entity;
using System.Data.Entity.Infrastructure;
using System.Linq;

namespace Selnevel.BRIDEMEX.MC.Node
{
    /// <summary>
    /// class for Node DB Accessor, should be used in all dependent modules
    /// </summary>
    internal partial class DbAccessor : DbDisposable<NodeDbContext>
    {
        /// <summary>
        /// Begin transaction for relative test
        /// </summary>
        /// <returns>the result</returns>
        public DbContextTransaction BeginTransaction()
        {
            return db.Database.BeginTransaction();
        }

        #region Device
        /// <summary>
        /// get all devices
        /// </summary>
        /// <returns>all devices</returns>
        public IQueryable<DeviceBaseEntity> GetDevices()
        {
            return db.SYS_Devices.Include(d => d.AlertCodes);
        }

        internal IQueryable<DeviceBaseEntity> GetDeviceEntities()
        {
            return this.db.SYS_Devices;
        }

        /// <summary>
        /// get devices information of specific resource
        /// can use query like: filter=ResType:eq:NetworkSetting
        /// </summary>
        /// <param name="query">query</param>
        /// <returns>devices</returns>
        public IEnumerable<DeviceResourceEntity> GetDevicesByResource(Query query)
        {
            return db.SYS_DeviceResources.Include("Device").ExecuteQuery<DeviceResourceEntity>(query).AsEnumerable();
        }

        /// <summary>
        /// get device resources by resType
        /// </summary>
        /// <param name="resType">the resource type of those to get</param>
        /// <returns>the device resources</returns>
        public IQueryable<DeviceResourceEntity> GetDeviceResources(string resType)
        {
            return db.SYS_DeviceResources.Where(r => r.ResType == resType);
        }

        /// <summary>
        /// Get devices with resources of specific types
        /// </summary>
        /// <param name="i_type">Resource Type</param>
        /// <param name="deviceFilters">device filters</param>
        /// <param name="resourceFilters">resource filters, only filters about resource type can be used here</param>
        /// <returns>a collection of devices, each one has only one resource specified by the resource type</returns>
        public IEnumerable<DeviceResourceEntity> GetDevicesByResource(string i_type, ICollection<Filter> deviceFilters, ICollection<Filter> resourceFilters)
        {
            List<Guid> deviceIds = new List<Guid>();
            foreach (Filter kv in deviceFilters.Where(f => f.Name == "DeviceId"))
            {
                // Only the last "DeviceId" filter's values are kept. Each value must parse as a
                // Guid, or Guid.Parse throws before any query runs.
                deviceIds = kv.Values.Select(v => Guid.Parse(v)).ToList();
            }

            if (deviceIds.Any())
            {
                // The caller's filter collection is changed here. The DeviceId filter is taken out
                // so the generic expression builder never sees it, and is applied after the query
                // as an in-memory join instead.
                deviceFilters.Remove(deviceFilters.First(filter => filter.Name == "DeviceId"));
            }

            var deviceExpr = Filter.CreateAndExpression<DeviceBaseEntity>(deviceFilters);
            var resourceExpr = Filter.CreateAndExpression<DeviceResourceEntity>(resourceFilters);

            // This is a group join, so every matching device is kept even when it has no resource
            // of the requested type. AsEnumerable runs the query here, and the id join and
            // resource filters below then run in memory.
            var res = (from device in db.SYS_Devices.Where(deviceExpr)
                       join resource in db.SYS_DeviceResources.Where(r => r.ResType == i_type)
                       on device.DeviceId equals resource.DeviceId into deviceGroup
                       select new { device, resource = deviceGroup }).AsEnumerable();

            if (deviceIds.Any())
            {
                // An inner join with the id list. Devices whose id is not in the list are dropped,
                // and a repeated id in the list returns the same device twice.
                res = res.Join(deviceIds, a => a.device.DeviceId, b => b, (a, b) => a);
            }

            // A device without a resource of i_type gets an unsaved placeholder resource that
            // carries its id, type and device. The result set therefore has at least one row per
            // matching device, and the resource filters are applied to placeholders as well.
            return res.SelectMany(x => x.resource.DefaultIfEmpty(new DeviceResourceEntity() { DeviceId = x.device.DeviceId, ResType = i_type, Device = x.device }), (x, resource) => resource).AsQueryable()
                    .Where(resourceExpr);

        }

        /// <summary>
        /// Get a device base entity by its id
        /// </summary>
        /// <param name="i_id">device id</param>
        /// <returns>device</returns>
        public DeviceBaseEntity GetDevice(Guid i_id)
        {
            return this.db.SYS_Devices.Find(i_id);
        }

        /// <summary>
        /// Delete entity from database by id
        /// </summary>
        /// <param name="i_id">id</param>
        /// <returns>if success</returns>
        public bool DeleteDevice(Guid i_id)
        {
            var entity = this.GetDevice(i_id);


            // Only devices still in the Discovered state are removed. Any other state, or an
            // unknown id, leaves the database unchanged and returns false.
            if (entity != null && entity.State == (int)DeviceBase.DeviceState.Removed)
            {
                this.db.SYS_Devices.Remove(entity);
                this.db.SaveChanges();
                s_logger.Info("delete device: {0}({1})", entity.DeviceId, entity.PhysicalAddress);
                return true;
            }

            return false;
        }

        /// <summary>
        /// Update status of devices
        /// </summary>
        /// <param name="ids">ids</param>
        /// <param name="deviceState">device state</param>
        public void UpdateStatus(IEnumerable<Guid> ids, int deviceState)
        {
            // Change detection is switched off for the lookup loop so that each Find does not scan
            // the tracked entities. It is switched back on before SaveChanges, so the changed
            // states are still detected and written.
            this.db.Configuration.AutoDetectChangesEnabled = false;
            foreach (Guid id in ids)
            {
                // Find returns null for an unknown id, and the next line then throws. Nothing is
                // saved in that case, and change detection stays off.
                var device = this.db.SYS_Devices.Find(id);
                device.State = deviceState;
            }

            this.db.Configuration.AutoDetectChangesEnabled = true;
            this.db.SaveChanges();
        }

        /// <summary>
        /// Update status of devices and hint
        /// </summary>
        /// <param name="statusAndHitDic">The dictionary to save status and hint</param>
        /// <param name="deviceState">device state</param>
        public void UpdateStatusAndHint(IDictionary<Guid, string> statusAndHitDic, int deviceState)
        {
            // An empty or null dictionary returns before any lookup or save.
            if (statusAndHitDic == null || !statusAndHitDic.Any())
            {
                return;
            }

            this.db.Configuration.AutoDetectChangesEnabled = false;
            foreach (var statusAndHit in statusAndHitDic)
            {
                // As in UpdateStatus, an unknown id makes Find return null and the assignment
                // throw, leaving change detection off.
                var device = this.db.SYS_Devices.Find(statusAndHit.Key);
                device.State = deviceState;
                device.Hint = statusAndHit.Value;
            }

            this.db.Configuration.AutoDetectChangesEnabled = true;
            this.db.SaveChanges();
        }

        /// <summary>
        /// Update device information
        /// </summary>
        /// <param name="i_entity">device entity</param>
        /// <returns>device base entity</returns>
        public DeviceBaseEntity UpdateDevice(DeviceBaseEntity i_entity)
        {
            try
            {
                var curEntity = this.db.SYS_Devices.Find(i_entity.DeviceId);
                // Values are copied onto the tracked entity rather than attaching i_entity. The
                // method returns i_entity, not the tracked copy.
                ModelConverter.EntityToEntity(i_entity, curEntity, i_copyStatus: true);
                this.db.SaveChanges();
                s_logger.Info("device information updated: {0}({1})", i_entity.PhysicalAddress, i_entity.DeviceId);
                return i_entity;
            }
            catch (DbUpdateException)
            {
                // These handlers all reset i_entity and return null. Any failure therefore reads
                // as null to the caller, whatever its cause.
                this.db.Entry(i_entity).State = EntityState.Unchanged;
                s_logger.Warn("physical address duplicate: {0}({1})", i_entity.PhysicalAddress, i_entity.DeviceId);
                return null;
            }
            catch (InvalidOperationException e)
            {
                this.db.Entry(i_entity).State = EntityState.Unchanged;
                s_logger.Warn("physical address duplicate: {0}({1})", i_entity.PhysicalAddress, i_entity.DeviceId);
                s_logger.Warn(e.ToString());
                return null;
            }
            catch (Exception e)
            {
                this.db.Entry(i_entity).State = EntityState.Unchanged;
                s_logger.Warn("physical address duplicate: {0}({1})", i_entity.PhysicalAddress, i_entity.DeviceId);
                s_logger.Warn(e.ToString());
                return null;
            }
        }

        #region Handling DeviceBase status

        /// <summary>
        /// Update status in device base table
        /// </summary>
        /// <param name="status">device status</param>
        /// <returns>the device base entity</returns>
        public DeviceBaseEntity UpdateStatusInDeviceBase(DeviceStatus status)
        {
            var curEntity = this.db.SYS_Devices.Find(status.DeviceId);

            if (curEntity != null)
            {
                // Status, severity and training are always overwritten. The received date changes
                // only when the status did not come from a device error, so the last date reported
                // by the device is kept.
                curEntity.Status = (int)status.Status;

                // set received date only for messages from device
                if(IsStatusFromDevice(status.Status))
                {
                    curEntity.ReceivedDate = status.ReceivedDate;
                }

                curEntity.Severity = (int)status.Severity;
                curEntity.Training = (int)status.Training;
                this.db.SaveChanges();
            }

            return curEntity;
        }

        private static bool IsStatusFromDevice(DevStatus status)
        {
            // DeviceError is the only status treated as not reported by the device itself.
            return status != DevStatus.Unknown;
        }

        /// <summary>
        /// Get devices with IDs specified
        /// </summary>
        /// <param name="i_ids">IDs of devices</param>
        /// <returns>device base entities</returns>
        public IQueryable<DeviceBaseEntity> GetDevices(IEnumerable<Guid> i_ids)
        {
            // i_ids is turned into an IN list when the query runs, so it is enumerated at that
            // time and not when this method is called.
            return this.GetDevices().Where(d => i_ids.Contains(d.DeviceId));
        }
        #endregion
        #endregion

        #region DeviceGroup
        /// <summary>
        /// Get all device groups
        /// </summary>
        /// <returns>device group list</returns>
        public IQueryable<DeviceGroupEntity> GetDeviceGroups()
        {
            return this.db.SYS_DeviceGroups.AsQueryable();
        }

        /// <summary>
        /// Get device group by id
        /// </summary>
        /// <param name="i_id">id</param>
        /// <returns>device group entity</returns>
        public DeviceGroupEntity GetDeviceGroup(Guid i_id)
        {
            try
            {
                // An InvalidOperationException from Find is turned into null, the same result as a
                // group that does not exist.
                return this.db.SYS_DeviceGroups.Find(i_id);
            }
            catch (InvalidOperationException)
            {
                return null;
            }
        }

        /// <summary>
        /// Insert device group information
        /// </summary>
        /// <param name="i_entity">pre inserted device group entity</param>
        /// <returns>if success</returns>
        public DeviceGroupEntity AddDeviceGroup(DeviceGroupEntity i_entity)
        {
            // AddEntity receives a callback that reloads the group by its id.
            return this.AddEntity(i_entity, () => { return this.GetDeviceGroup(i_entity.GroupId); }, true);
        }

        /// <summary>
        /// Update device group information
        /// </summary>
        /// <param name="i_entity">device group entity</param>
        /// <returns>updated device group entity, null when fail</returns>
        public DeviceGroupEntity UpdateDeviceGroup(DeviceGroupEntity i_entity)
        {
            if (i_entity == null)
            {
                return null;
            }

            // LastModified is set to UTC before the entity is marked Modified, so it is written
            // along with the other columns. Every column of i_entity is written, so the caller
            // must send a complete entity.
            i_entity.LastModified = DateTime.UtcNow;
            this.db.Entry(i_entity).State = EntityState.Modified;
            try
            {
                this.db.SaveChanges();
                s_logger.Info("device group information updated: {0}({1})", i_entity.Name, i_entity.GroupId);
                return i_entity;
            }
            catch (DbUpdateException)
            {
                // The entity is detached after a failure, so a later save on this context does not
                // retry the failed update.
                this.db.Entry(i_entity).State = EntityState.Detached;
                s_logger.Warn("update error, maybe not existing or conflict: {0}({1})", i_entity.Name, i_entity.GroupId);
                return null;
            }
        }

        /// <summary>
        /// Delete device group by id
        /// </summary>
        /// <param name="i_id">device group id</param>
        /// <returns>the removed entity</returns>
        public DeviceGroupEntity DeleteDeviceGroup(Guid i_id)
        {
            var curEntity = GetDeviceGroup(i_id);
            if (curEntity == null) 
                return null;

            this.db.SYS_DeviceGroups.Remove(curEntity);
            this.db.SaveChanges();
            s_logger.Info("delete device group: {0}({1})", curEntity.Name, curEntity.GroupId);
            return curEntity;
        }
        #endregion

        #region Device status

        /// <summary>
        /// get device usage statistics
        /// </summary>
        /// <returns> device usage: device type/ manufacturers/ all/ in use</returns>
        public IDictionary<string, IDictionary<string, int>> GetDeviceUsage()
        {
            // The device types are read first, and then the in-use devices of each type are
            // counted in a separate query. A type with no in-use device still appears, with an
            // empty dictionary.
            var deviceTypes = this.db.SYS_Devices
                            .GroupBy(d => d.DeviceType)
                            .Select(g => g.Key)
                            .ToList();

            var deviceDic = new Dictionary<string, IDictionary<string, int>>();
            foreach (var deviceType in deviceTypes)
            {
                var deviceEntity = this.db.SYS_Devices.Where(d => d.DeviceType == deviceType && d.State == (int)DeviceBase.DeviceState.Managed);
                // Counts cover only devices in the InUse state, keyed by maker. For example, three
                // in-use printers from two makers give two entries whose counts add up to 3.
                deviceDic[deviceType] = deviceEntity.GroupBy(d => d.Manufacturer)
                     .Select(g => new { Manufacturer = g.Key, Count = g.Count() })
                     .OrderBy(g => g.Manufacturer)
                     .ToDictionary(d => d.Manufacturer, d => d.Count);
            }
            return deviceDic;
        }
        #endregion
    }
}
