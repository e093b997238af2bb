using Selnevel.BRIDEMEX.MC.Commons.DbUtils;
using Selnevel.BRIDEMEX.MC.DTO.MA;
using Selnevel.BRIDEMEX.MC.Node;
using Selnevel.BRIDEMEX.MC.Node.DBModel;
using Selnevel.BRIDEMEX.MC.Node.Model;
using Selnevel.BRIDEMEX.MC.Plugin.PrinterPlugin.Dto.Ma;
using Selnevel.BRIDEMEX.MC.Plugin.PrinterPlugin.Manager.PrinterDevice.Model;
using Selnevel.BRIDEMEX.MC.Plugin.PrinterPlugin.Manager.Scanner.Model;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Selnevel.BRIDEMEX.MC.Plugin.PrinterPlugin.Manager.PrinterDevice
{
    /// <summary>
    /// Provider class process data NOT relating to jobs. 
    /// Use GetPrinter to get the Printer object from the ID
    /// </summary>
    public class PrinterProvider : ProviderDisposable
    {
        /// <summary>
        /// Only resources whose Num3 is one of these types are counted by the list queries,
        /// GetAllInstalledApplication and GetInstalledApplication with filters.
        /// </summary>
        private static int[] InstallableApplicationTypes = new int[]
        {
            (int)ApplicationDto.MeapApplicationType.Normal,
            (int)ApplicationDto.MeapApplicationType.LoginService,
            (int)ApplicationDto.MeapApplicationType.CpLogin
        };

        private readonly PrinterDbAccessor db;
        private readonly string APP_NAME_DEPT_ID = "DepartmentID Authentication";

        /// <summary>
        /// The constructor
        /// </summary>
        public PrinterProvider() : base(new PrinterDbAccessor())
        {
            // This relies on the base class exposing the accessor that was passed to it. If the
            // cast fails, db is null.
            db = DbAccessor as PrinterDbAccessor;
        }

        internal ICollection<Printer> GetPrinters()
        {
            return db.GetPrinters();
        }

        internal IEnumerable<Printer> GetPrinters(ICollection<Filter> i_filters, Sort i_sort = null, int i_skip = 0, int i_take = int.MaxValue)
        {
            return db.GetPrinters(i_filters, i_sort, i_skip, i_take);
        }

        internal IEnumerable<Guid> GetDeviceIds(ICollection<Filter> i_filters, Sort i_sort = null, int i_skip = 0, int i_take = int.MaxValue)
        {
            return db.GetDeviceIds(i_filters, i_sort, i_skip, i_take);
        }

        /// <summary>
        /// Get Printer from ID
        /// </summary>
        /// <param name="i_printerId"></param>
        /// <returns></returns>
        internal Printer GetPrinter(Guid i_printerId)
        {
            return db.GetPrinter(i_printerId); ;
        }

        /// <summary>
        /// Get Resources from Printer according to Printer ID
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="i_id"></param>
        /// <returns></returns>
        internal ICollection<T> GetPrinterResources<T>(Guid i_id) where T : DeviceResource, new()
        {
            // A new NodeProvider is created and disposed for each call. ToList runs the query
            // before disposal, so the result does not depend on the disposed provider.
            using (var nodeService = new NodeProvider())
            {
                return nodeService.GetResources<T>(i_id).ToList();
            }
        }

        /// <summary>
        /// Set device resources
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="i_id">Device id</param>
        /// <param name="resources">Resources</param>
        internal void SetPrinterResources<T>(Guid i_id, ICollection<T> resources) where T : DeviceResource, new()
        {
            using (var nodeService = new NodeProvider())
            {
                // The device id is not used. The resources are stored exactly as given, so each
                // one must already carry its own device.
                nodeService.SetResources(resources);
            }
        }

        /// <summary>
        /// Update with i_printer, along with Device Resources and Capabilities
        /// Note: This method is not recommended to be called directly, instead of the following methods, 
        /// because it lacks some steps to manage Device Resources and Capabilities.
        /// Consider calling AddOrUpdatePrinter() instead.
        /// </summary>
        /// <param name="i_printer">printer with updated information</param>
        /// <param name="o_needNotification">need to notify or not</param>
        /// <returns>current printer</returns>
        internal Printer UpdatePrinter(Printer i_printer, out bool o_needNotification)
        {
            // The out value must be assigned on every path. It stays false if a step before the
            // database update throws.
            o_needNotification = false;

            // store registered printer information
            i_printer.MergeRegisteredPropertiesWhenDiscoverPrinters();

            // Use agent id information in the database if agent id is empty
            i_printer.AssignAgent();

            // Use regin information in the database if regin is empty
            i_printer.AssignRegion();

            // Update Database
            o_needNotification = db.UpdatePrinter(i_printer);

            return i_printer;
        }

        /// <summary>
        /// Add or update 'i_printer' to database.
        /// DeviceId will be set if not specified.
        /// This method also take care of managing Device Resources and Capabilities.
        /// </summary>
        /// <param name="i_printer">Printer to be added or updated</param>
        /// <param name="o_needNotification">True if db has changes</param>
        /// <returns>the processed printer</returns>
        internal Printer AddOrUpdatePrinter(Printer i_printer, out bool o_needNotification)
        {
            return _AddOrUpdatePrinter(i_printer, out o_needNotification, false);
        }

        internal Printer AddOrUpdateDiscoveredPrinter(Printer i_printer, out bool o_needNotification)
        {
            return _AddOrUpdatePrinter(i_printer, out o_needNotification, true);
        }

        private Printer _AddOrUpdatePrinter(Printer i_printer, out bool o_needNotification, bool i_discoveredPrinter)
        {
            // A new printer always receives a fresh DeviceId, and any id it already had is
            // overwritten. Registered properties are merged only for printers that already exist.
            if (!db.Contains(i_printer))
            {
                // Assign a new device ID
                i_printer.DeviceId = Guid.NewGuid();

                // Use agent id information in the database if agent id is empty
                i_printer.AssignAgent();

                // Use regin information in the database if regin is empty
                i_printer.AssignRegion();

                // Add printer to database
                o_needNotification = db.AddPrinter(i_printer);
            }
            else
            {
                // Discovered printers and explicitly updated printers merge registered properties
                // differently. The merge runs before AssignAgent and AssignRegion, matching the
                // order in UpdatePrinter.
                if (i_discoveredPrinter)
                {
                    // store registered printer information during discovery process.
                    i_printer.MergeRegisteredPropertiesWhenDiscoverPrinters();
                }
                else
                {
                    // restore registered printer information.
                    i_printer.MergeRegisteredProperties();
                }

                // Use agent id information in the database if agent id is empty
                i_printer.AssignAgent();

                // Use regin information in the database if regin is empty
                i_printer.AssignRegion();

                // Update Database
                o_needNotification = db.UpdatePrinter(i_printer);
            }

            return i_printer;
        }

        /// <summary>
        /// Get the list of all installed application at cache
        /// </summary>
        public IEnumerable<PrinterApplication> GetAllInstalledApplication(Query i_query = null)
        {
            var query = from res in db.GetResource()
                        where res.ResType == typeof(Application).Name &&
                            res.Device.State == (int)DeviceBase.DeviceState.Managed &&
                            InstallableApplicationTypes.Contains(res.Num3)
                        select res;
            // Rows are grouped by Str0 and Str2, which are the same fields GetApplication matches
            // as id and version. The first row of each group supplies the details and the group
            // size becomes the install count. For example, three devices holding the same id and
            // version give one entry with InstalledCount 3.
            return query.GroupBy(res => new { res.Str0, res.Str2 })
                .AsEnumerable()
                .Select(res => GeneratePrinterApplication(EntityToApplication(res.FirstOrDefault()), res.Count()))
                .OrderBy(app => app.AppType).ThenBy(app => app.Name).ThenBy(app => app.Version)
                .AsQueryable()
                .ExecuteQuery(i_query);
        }

        /// <summary>
        /// Get the list of all installed application at cache
        /// </summary>
        public IEnumerable<PrinterApplication> GetInstalledApplication(Query i_query = null, ICollection<Filter> deviceFilters = null)
        {
            // A null or empty filter collection falls back to the fleet-wide query rather than
            // filtering on manufacturer alone.
            if (deviceFilters?.Any() != true)
            {
                return GetAllInstalledApplication(i_query);
            }

            // The device filters are copied into a new list before the manufacturer filter is
            // added, so the caller's collection is not changed.
            deviceFilters = new List<Filter>(deviceFilters)
            {
                { new Filter { Name = "Manufacturer", Operation = Filter.Op.Equal, Values = new[] { "Selnevel" } } }
            };
            var deviceIds = GetDeviceIds(deviceFilters, i_take: int.MaxValue);
            var query = from res in db.GetResourceWithoutDeviceEntity()
                        where res.ResType == typeof(Application).Name &&
                            res.Device.State == (int)DeviceBase.DeviceState.Managed &&
                            InstallableApplicationTypes.Contains(res.Num3)
                        select res;
            // Device ids are matched in memory, so every application resource row is loaded before
            // filtering. deviceIds is a lazy sequence, so each Contains call may re-enumerate it
            // unless the accessor already returns a materialized collection.
            return query.AsEnumerable()
                .Where(res => deviceIds.Contains(res.DeviceId))
                .GroupBy(res => new { res.Str0, res.Str2 })
                .Select(res => GeneratePrinterApplication(EntityToApplication(res.FirstOrDefault()), res.Count()))
                .OrderBy(app => app.AppType).ThenBy(app => app.Name).ThenBy(app => app.Version)
                .AsQueryable()
                .ExecuteQuery(i_query)
                .AsEnumerable();
        }

        /// <summary>
        /// Get printer application by id and version
        /// </summary>
        /// <param name="appId"></param>
        /// <param name="version"></param>
        /// <returns></returns>
        public PrinterApplication GetInstalledApplication(string appId, string version)
        {
            // The count only includes devices in the Success state. The lookup below has no state
            // condition, so an application held only by devices in other states is still returned,
            // with a count of 0.
            var count = db.GetResource().Count(res => res.ResType == typeof(Application).Name &&
                        res.Device.State == (int)DeviceBase.DeviceState.Managed &&
                        res.Str0 == appId &&
                        res.Str2 == version &&
                        (res.Num3 == 0 ||
                         (res.Num3 == 3 && res.Str1 != APP_NAME_DEPT_ID)));

            var query = db.GetResource().Where(res => res.ResType == typeof(Application).Name &&
                        res.Str0 == appId &&
                        res.Str2 == version &&
                        (res.Num3 == 0 ||
                         (res.Num3 == 3 && res.Str1 != APP_NAME_DEPT_ID)));
            // Only the first matching row is used to build the result, and null is returned when
            // no row matches.
            var app = query.AsEnumerable().FirstOrDefault();
            if (app != null)
            {
                return GeneratePrinterApplication(EntityToApplication(app), count);
            }
            return null;
        }

        private PrinterApplication GeneratePrinterApplication(ApplicationDto applicationDto, int count)
        {
            var res = new PrinterApplication
            {
                Id = applicationDto.Id,
                Name = applicationDto.Name,
                Version = applicationDto.Version,
                AppType = ConvertApplicationType(applicationDto.AppType),
                Platform = applicationDto.Platform,
                InstalledCount = count
            };
            return res;
        }

        /// <summary>
        /// Get the detail of the application with version
        /// </summary>
        /// <param name="appId"></param>
        /// <param name="version"></param>
        /// <returns></returns>
        public ApplicationDto GetApplication(Guid appId, string version)
        {
            return GetApplication(appId.ToString(), version);
        }

        /// <summary>
        /// Get the detail of the application with version
        /// </summary>
        /// <param name="appId"></param>
        /// <param name="version"></param>
        /// <returns></returns>
        public ApplicationDto GetApplication(string appId, string version)
        {
            var query = from res in db.GetResource()
                        where res.ResType == typeof(Application).Name
                        select res;
            // The id and version match runs after AsEnumerable, so all application resources are
            // read before the first match is picked. A missing match yields null through
            // EntityToApplication.
            return EntityToApplication(query.AsEnumerable().FirstOrDefault(app => app.Str0 == appId && app.Str2 == version));
        }

        private static ApplicationDto EntityToApplication(DeviceResourceEntity entity)
        {
            // This returns null for a missing entity or for any non-application resource, so
            // callers must handle a null result.
            if (entity == null || entity.ResType != typeof(Application).Name) return null;

            var app = new Application(entity);
            return app.ToDto().Application;
        }

        private ApplicationType ConvertApplicationType(ApplicationDto.MeapApplicationType appType)
        {
            // Every type other than StandardApplication maps to LoginApplication.
            if (appType == ApplicationDto.MeapApplicationType.Normal)
                return ApplicationType.Application;
            else
                return ApplicationType.LoginApplication;
        }

        public ICollection<DeviceDTO> GetDevicesAppIsInstalled(string id, string version, Query i_query = null, ICollection<Filter> deviceFilters = null)
        {
            // When deviceFilters is null, it is passed through to GetDeviceIds without any
            // manufacturer filter.
            var deviceIds = GetDeviceIds(deviceFilters, i_take: int.MaxValue);
            var query = from res in db.GetResource()
                        where res.ResType == typeof(Application).Name
                        select res;
            // The device filter, the id and version match, and the mapping to Device all run in
            // memory. The query is applied afterwards to the devices. One device is produced for
            // each matching resource row.
            return query.AsEnumerable()
                .Where(res => deviceIds.Contains(res.DeviceId))
                .Where(app => app.Str0 == id && app.Str2 == version)
                .Select(app => app.Device)
                .AsQueryable()
                .ExecuteQuery(i_query)
                .Select(app => app.ToDeviceBase().ToDto()).ToList();
        }
    }
}
