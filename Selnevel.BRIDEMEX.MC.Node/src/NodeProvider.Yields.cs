/*
 * NodeProvider reads and writes per-device supply yield records, both the current level per
 * device, type and index and a per-day history, through the db object, converting entities to
 * model objects with ModelConverter. Report queries first resolve a set of device IDs from filters
 * or a group, then select the yield rows for those IDs and GroupJoin them back to device entities
 * to build report rows. Write paths look a record up by device ID, type and index before saving or
 * deleting it. Daily yields are written only when the per-mille value is non-negative and differs
 * from the stored one.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Selnevel.BRIDEMEX.MC.Commons.DbUtils;
using Selnevel.BRIDEMEX.MC.Node.DBModel;
using Selnevel.BRIDEMEX.MC.Node.Model;

namespace Selnevel.BRIDEMEX.MC.Node
{
    /// <summary>
    /// Node database provider using Entity framework
    /// <see cref="ProviderDisposable"/>
    /// </summary>
    public partial class NodeProvider
        : ProviderDisposable
    {
        #region DeviceConfig

        #region DeviceYieldConfig

        /// <summary>
        /// Return the list of the supply type in ink/toner/staple
        /// </summary>
        public IEnumerable<string> GetSupplyTypes(ICollection<Filter> deviceFilters = null)
        {
            // Builds a HashSet of IDs for devices with State 0 that also match the AND-combined
            // filters, so the later Contains checks are set lookups.
            var deviceIds = new HashSet<Guid>(db.GetDevices()
                .Where(
                    Filter.CreateAndExpression<DeviceBaseEntity>(deviceFilters)
                ).Where(d => d.State == 0)
                .Select(d => d.DeviceId));

            // On SQLite the yield rows are pulled into memory with AsEnumerable before the ID
            // check, so the HashSet filter runs in C#; on other providers the Where stays on the
            // IQueryable.
            if (IsSQLite)
            {
                return db.GetDeviceYield().AsEnumerable().Where(d =>
                {
                    return deviceIds.Contains(d.DeviceId);
                }).Select(a => a.Type).Distinct();
            }

            // Distinct collapses repeated type strings, so two devices that each have a "toner"
            // row produce one "toner".
            return db.GetDeviceYield().Where(d => deviceIds.Contains(d.DeviceId)).Select(a => a.Type).Distinct();
        }


        /// <summary>
        /// Get Yield for all devices
        /// </summary>
        public IEnumerable<DeviceYield> GetDeviceYields()
        {
            // Converts every yield row with no device or state filter; the conversion is deferred
            // until the result is enumerated.
            return db.GetDeviceYield().AsEnumerable().Select(e => ModelConverter.EntityToDeviceYield(e));
        }

        /// <summary>
        /// Get the yields query for device in groups for filter conditions
        /// </summary>
        public IEnumerable<DeviceSupplyReport> GetDeviceYields(Query query, Guid i_groupId, string i_type,
            ICollection<Filter> deviceFilters = null)
        {
            // This is a deferred query, so both the Any check below and the HashSet constructor
            // enumerate it.
            var deviceIds = GetDeviceEntities(i_groupId).Where(Filter.CreateAndExpression<DeviceBaseEntity>(deviceFilters)).Select(d => d.DeviceId);

            // An empty group or filter result returns an empty array without reading the yield
            // table.
            if (deviceIds == null || !deviceIds.Any())
            {
                return Array.Empty<DeviceSupplyReport>();
            }

            var yieldEntities = GetDeviceYields(new HashSet<Guid>(deviceIds));
            // The Guid.Empty string works as an all-types value; any other string keeps only rows
            // whose Type matches exactly.
            if (i_type != Guid.Empty.ToString())
            {
                yieldEntities = yieldEntities.Where(t => t.Type == i_type);
            }
            var devices = db.GetDeviceEntities();

            // GroupJoin pairs each yield row with its matching device entities and SelectSupply
            // flattens the pair. ExecuteQuery then applies the caller's query to these report
            // rows, and ToList runs everything at once.
            return yieldEntities.AsQueryable().GroupJoin(devices, d => d.DeviceId, r => r.DeviceId, SelectSupply).AsQueryable().ExecuteQuery(query).ToList();
        }

        /// <summary>
        /// Returns one row per device, carrying its earliest runout and lowest per-mille, ordered
        /// so the fullest devices come first.
        /// </summary>
        public IEnumerable<DeviceYieldRunout> GetDeviceYields(Query query, Guid groupId, ICollection<Filter> deviceFilters = null)
        {
            var devices = GetDeviceEntities(groupId).Where(Filter.CreateAndExpression<DeviceBaseEntity>(deviceFilters));
            var deviceIds = devices?.Select(d => d.DeviceId);

            IEnumerable<DeviceYieldRunout> runouts = Enumerable.Empty<DeviceYieldRunout>();

            if (deviceIds == null || !deviceIds.Any())
            {
                return runouts;
            }

            // Rows with negative PerMille are dropped, and the query is applied to the yield rows
            // before grouping.
            var yields = GetDeviceYields(new HashSet<Guid>(deviceIds)).Where(y => y.PerMille >= 0).AsQueryable();
            yields = yields.ExecuteQuery(query);

            // Runout and PerMille are minimised separately, so they can come from different
            // supplies. Rows of 300 and 120 per mille give 120, paired with the earlier of the two
            // runouts.
            var list = yields.Select(y => new _YieldRunout {
                    DeviceId = y.DeviceId,
                    Runout = y.Runout,
                    PerMille = y.PerMille
                }).GroupBy(y => y.DeviceId)
                .Select(g => new _YieldRunout {
                    DeviceId = g.Key,
                    Runout = g.Min(y => y.Runout),
                    PerMille = g.Min(y => y.PerMille)
                })
                .GroupJoin(devices, y => y.DeviceId, r => r.DeviceId, _selectYieldRunout)
                .OrderByDescending(y => y.PerMille);

            return list.ToList();
        }

        /// <summary>
        /// Uses the first matching device; with no match it returns a DeviceYieldRunout whose
        /// fields are all left at their defaults, including DeviceId.
        /// </summary>
        private DeviceYieldRunout _selectYieldRunout(_YieldRunout y, IEnumerable<DeviceBaseEntity> ds) {
            var r = ds.FirstOrDefault();
            var runout = new DeviceYieldRunout();
            if (r != null) {
                runout.DeviceId      = y.DeviceId;
                runout.DeviceName    = r.DeviceName;
                runout.Manufacturer  = r.Manufacturer;
                runout.SerialNumber  = r.SerialNumber;
                runout.ProductName   = r.ProductName;
                runout.Runout        = y.Runout;
                runout.PerMille      = (int)y.PerMille;
            }
            return runout;
        }

        /// <summary>
        /// Uses the first joined device. A yield with no matching device yields an empty
        /// DeviceSupplyReport, because the yield fields are copied only inside the null check.
        /// </summary>
        private DeviceSupplyReport SelectSupply(DeviceYieldEntity yield, IEnumerable<DeviceBaseEntity> deviceBaseEntity) {
            var entity = deviceBaseEntity.FirstOrDefault();

            var supply = new DeviceSupplyReport ();

            if (entity != null) {

                supply.DeviceId = entity.DeviceId;
                supply.DeviceName = entity.DeviceName;
                supply.SerialNumber = entity.SerialNumber;
                supply.ProductName = entity.ProductName;
                supply.Manufacturer = entity.Manufacturer;
                // The formatted address comes from GetIpV4Address, while the entity's IPv4Address
                // field is copied unchanged into IPV4Long.
                supply.IPv4Address = entity.GetIpV4Address();
                supply.IPV4Long = entity.IPv4Address;
                supply.Hostname = entity.Hostname;
                supply.MacAddress = entity.PhysicalAddress;
                supply.Type = yield.Type;
                supply.Name = yield.Name;
                supply.Level = yield.Level;
                supply.PerMille = yield.PerMille;
                supply.Max = yield.Max;
                supply.IsConsumed = yield.IsConsumed;
                supply.At = yield.At;
                supply.lastModified = yield.LastModified;
                supply.Runout = yield.Runout;
            }

            return supply;
        }


        /// <summary>
        /// Get Yield for specified device ID
        /// </summary>
        public IEnumerable<DeviceYield> GetDeviceYields(Guid i_deviceId)
        {
            // The device filter is applied before AsEnumerable, so only that device's rows are
            // converted.
            return db.GetDeviceYield().Where(d => d.DeviceId == i_deviceId).AsEnumerable().Select(e => ModelConverter.EntityToDeviceYield(e));
        }

        /// <summary>
        /// Get DevcieYield contains specialed IDs
        /// </summary>
        IEnumerable<DeviceYieldEntity> GetDeviceYields(IEnumerable<Guid> i_deviceIds)
        {
            // Loads the whole yield table and then filters it in memory; callers pass a HashSet,
            // so each Contains is a set lookup.
            return db.GetDeviceYield().AsEnumerable().Where(c => i_deviceIds.Contains(c.DeviceId));
        }

        /// <summary>
        /// Get Yield for specified device Id, type and Index
        /// </summary>
        public DeviceYield GetDeviceYield(Guid i_deviceId, string i_type, string i_index)
        {
            // Looks up the single record keyed by device ID, type and index, and passes the result
            // straight to the converter.
            return ModelConverter.EntityToDeviceYield(db.GetDeviceYield(i_deviceId, i_type, i_index));
        }

        /// <summary>
        /// Store Yield for specified Device ID, type and Index
        /// </summary>
        public DeviceYield SetDeviceYield(DeviceYield i_deviceYield)
        {
            // A null argument returns null without touching the database.
            if (i_deviceYield == null)
            {
                return null;
            }

            // The converter gets db so it can build the entity; the entity returned by
            // SetDeviceYield is converted back for the caller.
            return ModelConverter.EntityToDeviceYield(db.SetDeviceYield(ModelConverter.DeviceYieldToEntity(i_deviceYield,db)));
        }

        /// <summary>
        /// Update Yield runout prediction for specified Device ID, type and Index
        /// </summary>
        public void UpdateDeviceYieldRunout(Guid deviceId, string type, string index, DateTime runout)
        {
            // If no record matches device, type and index, nothing is written.
            DeviceYieldEntity dy = db.GetDeviceYield(deviceId, type, index);

            if (dy != null)
            {
                dy.Runout = runout;

                db.SetDeviceYield(dy);
            }
        }

        /// <summary>
        /// Delete Yield for specified Device ID, type and Index; and return the deleted one.
        /// </summary>
        public DeviceYield DeleteDeviceYield(DeviceYield i_deviceYield)
        {
            if (i_deviceYield == null)
            {
                return null;
            }

            // Only DeviceId, Type and Index of the argument pick the row; its other fields are
            // ignored.
            return ModelConverter.EntityToDeviceYield(db.DeleteDeviceYield(i_deviceYield.DeviceId, i_deviceYield.Type, i_deviceYield.Index));
        }


        #endregion

        #region DeviceDailyYield Config

        public void SetDeviceDailyYield(DeviceDailyYield yield)
        {
            // Readings below zero are never stored in the daily history.
            if (yield.PerMille >= 0)
            {
                DeviceDailyYieldEntity currentEntity = db.GetDeviceDailyYield(yield.DeviceId, yield.Type, yield.Index, yield.At);

                // Writes only when no row exists for that device, type, index and At, or when the
                // per-mille differs. A stored 500 with a new 500 is skipped, while 480 updates the
                // row.
                if (currentEntity == null || currentEntity.PerMille != yield.PerMille)
                {
                    db.AddOrUpdateDeviceDailyYield(ModelConverter.DeviceDailyYieldToEntity(yield, db));
                }
            }
        }

        /// <summary>
        /// Daily-yield readers pass progressively narrower keys (device, then type, then index)
        /// plus epoc to db and convert each entity.
        /// </summary>
        public IEnumerable<DeviceDailyYield> GetDeviceDailyYields(Guid deviceId, DateTime epoc)
        {
            return db.GetDeviceDailyYields(deviceId, epoc).AsEnumerable().Select(d => ModelConverter.EntityToDeviceDailyYield(d));
        }

        public IEnumerable<DeviceDailyYield> GetDeviceDailyYields(Guid deviceId, string type, DateTime epoc)
        {
            return db.GetDeviceDailyYields(deviceId, type, epoc).AsEnumerable().Select(d => ModelConverter.EntityToDeviceDailyYield(d));
        }

        public IEnumerable<DeviceDailyYield> GetDeviceDailyYields(Guid deviceId, string type, string index, DateTime epoc)
        {
            return db.GetDeviceDailyYields(deviceId, type, index, epoc).AsEnumerable().Select(d => ModelConverter.EntityToDeviceDailyYield(d));
        }

        public string[] GetDeviceDailyYieldTypes(Guid deviceId, DateTime epoc)
        {
            // Returns the distinct daily types sorted ordinally by OrderBy's default string
            // comparer, such as ink before toner.
            return this.db.GetDeviceDailyYields(deviceId, epoc).AsEnumerable().Select(d => d.Type).Distinct().OrderBy(t => t).ToArray();
        }

        public void PurgeDeviceDailyYields(DateTime epoc)
        {
            // Passes the epoc cutoff straight to the database purge.
            db.PurgeDeviceDailyYields(epoc);
        }

        #endregion

        #region Status

        /// <summary>
        /// Get the statu list of the device.
        /// </summary>
        public IEnumerable<DeviceStatusLine> GetDeviceStatusLines()
        {
            // Converts every status line entity with no filtering.
            return db.GetDeviceStatusLines().AsEnumerable().Select(entity => ModelConverter.EntityToDeviceStatusLine(entity));
        }
        #endregion
        #endregion
    }
}
