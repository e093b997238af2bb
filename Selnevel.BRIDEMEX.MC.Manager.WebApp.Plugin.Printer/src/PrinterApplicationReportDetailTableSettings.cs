/*
 * Declares the columns of the printer application report detail table. Each column pairs a
 * DeviceDTO property shown in the grid with, where queryable, the matching DeviceBaseEntity
 * property used for querying. The table has eight columns, all exportable and each with an
 * explicit Id. Only the device id column carries no Query, so it is displayed and exported but has
 * no filter of its own.
 */
namespace Selnevel.BRIDEMEX.MC.Manager.WebApp.Plugin.Printer.Models
{
    #region using

    using System.Net.NetworkInformation;
    using DTO.MA;
    using Manager.TableUtils;
    using Node.DBModel;

    #endregion

    /// <summary>
    /// Define table setting in Printer app report
    /// </summary>
    public class PrinterApplicationReportDetailTableSettings : TableSettings<DeviceDTO, DeviceBaseEntity>
    {
        /// <summary>
        /// The language goes to the base together with the fixed string "base"; every title is the
        /// result of X on a key under the "device." prefix.
        /// </summary>
        public PrinterApplicationReportDetailTableSettings(string language) : base(language, "base")
        {
            // Columns are passed to Table in this order. Every queryable column uses a String
            // filter except the IPv4 address, which uses the IPv4 filter type. The MAC address
            // column reads PhysicalAddress on both the DTO and the entity but has the Id
            // "macAddress", and serial number has the Id "serial".
            this.Table(
                this.Column(deviceDto => deviceDto.DeviceId, this.X("device.deviceId"), true, true,
                            Id: "deviceId", Exportable: true),
                this.Column(deviceDto => deviceDto.DeviceName, this.X("device.deviceName"), true, true,
                            Id: "deviceName",
                            Query: this.Query(deviceBaseEntity => deviceBaseEntity.DeviceName, true, this.Filter(FilterSettings.FilterType.String)),
                            Exportable: true),
                this.Column(deviceDto => deviceDto.ProductName, this.X("device.productName"), false, true,
                            Id: "productName",
                            Query: this.Query(deviceBaseEntity => deviceBaseEntity.ProductName, true, this.Filter(FilterSettings.FilterType.String)),
                            Exportable: true),
                this.Column(deviceDto => deviceDto.SerialNumber, this.X("device.serialNumber"), false, true,
                            Id: "serial",
                            Query: this.Query(deviceBaseEntity => deviceBaseEntity.SerialNumber, true, this.Filter(FilterSettings.FilterType.String)),
                            Exportable: true),
                this.Column(deviceDto => deviceDto.IPv4Address, this.X("device.ipv4Address"), true, true,
                            Id: "ipv4Address",
                            Query: this.Query(deviceBaseEntity => deviceBaseEntity.IPv4Address, true, this.Filter(FilterSettings.FilterType.IPv4)),
                            Exportable: true),
                this.Column(deviceDto => deviceDto.Hostname, this.X("device.hostname"), false, true,
                            Id: "hostname",
                            Query: this.Query(deviceBaseEntity => deviceBaseEntity.Hostname, true, this.Filter(FilterSettings.FilterType.String)),
                            Exportable: true),
                this.Column(deviceDto => deviceDto.PhysicalAddress, this.X("device.macAddress"), false, true,
                            Id: "macAddress",
                            Query: this.Query(deviceBaseEntity => deviceBaseEntity.PhysicalAddress, true, this.Filter(FilterSettings.FilterType.String)),
                            Exportable: true),
                this.Column(deviceDto => deviceDto.Timezone, this.X("device.timezone"), false, true,
                            Id: "timezone",
                            Query: this.Query(deviceBaseEntity => deviceBaseEntity.Timezone, true, this.Filter(FilterSettings.FilterType.String)),
                            Exportable: true)
                );
        }
    }
}
