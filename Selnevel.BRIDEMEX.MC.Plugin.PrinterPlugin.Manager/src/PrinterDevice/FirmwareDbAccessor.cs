/*
 * Reads printer devices and their resource rows through the PrinterDbContext held by the
 * DbDisposable base. The query methods return deferred IQueryable results, so callers can add more
 * conditions and the query runs only when enumerated against the same context.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using Selnevel.BRIDEMEX.MC.Commons.DbUtils;
using Selnevel.BRIDEMEX.MC.Node.DBModel;
using Selnevel.BRIDEMEX.MC.Plugin.PrinterPlugin.Manager.PrinterDevice.DBModel;

namespace Selnevel.BRIDEMEX.MC.Plugin.PrinterPlugin.Manager.PrinterDevice
{
    internal class FirmwareDbAccessor
        : DbDisposable<PrinterDbContext>
    {
        internal IQueryable<DeviceBaseEntity> GetDevices()
        {
            return db.SYS_Devices;
        }

        internal DeviceBaseEntity GetDevice(Guid i_id)
        {
            // Find looks up by primary key and returns null when no device has this id.
            return db.SYS_Devices.Find(i_id);
        }

        internal IQueryable<DeviceResourceEntity> GetResources(
            string i_type,
            ICollection<Filter> filters = null)
        {

            // The caller's filters are merged into one AND predicate and applied after the
            // resource-type condition, so only resources of i_type that also match every filter
            // are returned.
            Expression<Func<DeviceResourceEntity, bool>> filtersExp = Filter.CreateAndExpression<DeviceResourceEntity>(filters);
            IQueryable<DeviceResourceEntity> rs = db.SYS_DeviceResources
                                                   .Where(r => r.ResType == i_type)
                                                   .Where(filtersExp);
            return rs;
        }
    }
}
