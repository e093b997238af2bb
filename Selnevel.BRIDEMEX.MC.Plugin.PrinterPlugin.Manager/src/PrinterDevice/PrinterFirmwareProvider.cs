/*
 * Builds firmware reports for Selnevel printers by pairing device records with stored firmware
 * resources. The constructor hands a FirmwareDbAccessor to the base class and keeps a typed
 * reference in db. GetPrintersFirmwares reads a group's printer devices through NodeProvider and
 * joins them with all firmware resources by DeviceId. GetPrinterFirmwares does the same for a
 * single device. Both pass each device and its resources to SelectFirmwares, which builds the
 * report.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Selnevel.BRIDEMEX.MC.Commons.DbUtils;
using Selnevel.BRIDEMEX.MC.Node;
using Selnevel.BRIDEMEX.MC.Node.DBModel;
using Selnevel.BRIDEMEX.MC.Node.Model;
using Selnevel.BRIDEMEX.MC.Plugin.PrinterPlugin.Manager.PrinterDevice.Model;
using Selnevel.BRIDEMEX.MC.Plugin.PrinterPlugin.Manager.Scanner.Model;

namespace Selnevel.BRIDEMEX.MC.Plugin.PrinterPlugin.Manager.PrinterDevice
{
    public class PrinterFirmwareProvider : ProviderDisposable
    {
        private readonly FirmwareDbAccessor db;

        public PrinterFirmwareProvider() : base(new FirmwareDbAccessor())
        {
            db = DbAccessor as FirmwareDbAccessor;
        }

        public IEnumerable<PrinterFirmwareReport> GetPrintersFirmwares(Query query, Guid groupId,
            ICollection<Filter> deviceFilters = null)
        {
            IEnumerable<DeviceBaseEntity> printers;

            using (var nodeProvider = new NodeProvider())
            {
                // ToList runs the query inside the using block, so the devices are loaded before
                // nodeProvider is disposed; the filters and paging then apply to the in-memory
                // list.
                printers = nodeProvider.GetDeviceEntities("Printer", groupId)
                    .Where(Filter.CreateAndExpression<DeviceBaseEntity>(deviceFilters))
                        .Where(d => d.Manufacturer == "Selnevel").ToList().AsQueryable().ExecuteQuery(query);
            }

            var firmwares = db.GetResources(typeof (Firmware).Name);

            // GroupJoin keeps printers that have no matching resources, and SelectFirmwares then
            // gives them all-null firmware slots.
            return printers.GroupJoin(firmwares, d => d.DeviceId, r => r.DeviceId, SelectFirmwares);
        }

        public PrinterFirmwareReport GetPrinterFirmwares(Guid deviceId)
        {
            var filters = new[] {new Filter {Name = "DeviceId", Operation = Filter.Op.Equal, Values = new[] {deviceId.ToString()}}};

            var device = GetDevice(deviceId);
            // The DeviceId filter limits the resources to this device before they are mapped.
            var resources = db.GetResources(typeof(Firmware).Name, filters);

            return SelectFirmwares(device, resources);
        }

        DeviceBaseEntity GetDevice(Guid i_id)
        {
            return db.GetDevice(i_id);
        }

        private PrinterFirmwareReport SelectFirmwares(DeviceBaseEntity deviceBaseEntity,
            IEnumerable<DeviceResourceEntity> resources)
        {
            var r = new PrinterFirmwareReport();
            var firmwares = new string[PrinterFirmwareReport.FIRMWARE_TYPE_COUNTS];
            for (int i = 0; i < firmwares.Length; i++)
            {
                // Slot i takes Str2 from the first resource whose Num0 equals i + 1, so a resource
                // with Num0 = 1 fills firmwares[0]. Types with no resource stay null, and for
                // duplicates the first match wins.
                firmwares[i] = resources.FirstOrDefault(res => res.Num0 == i + 1)?.Str2;
            }
            var deviceBase = deviceBaseEntity.ToDeviceBase();
            r.DeviceId = deviceBase.DeviceId;
            r.DeviceName = deviceBase.DeviceName;
            r.SerialNumber = deviceBase.SerialNumber;
            r.ProductName = deviceBase.ProductName;
            r.Manufacturer = deviceBase.Manufacturer;
            r.IPv4Address = deviceBase.IPv4Address;
            r.Hostname = deviceBase.Hostname;
            r.MacAddress = deviceBase.PhysicalAddress;
            r.Firmwares = firmwares;
            return r;
        }
    }
}
