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
        /// Columns and their resource keys live under the "base" resource set, unlike the printer
        /// tables, which use "printer".
        /// </summary>
        public PrinterApplicationReportDetailTableSettings(string language) : base(language, "base")
        {
            // Device id, name and IPv4 address are the only columns created with the first flag
            // set; the rest pass false. Every column is exportable.
            this.Table(
                this.Column(deviceDto => deviceDto.DeviceId, this.X("device.deviceId"), true, true,
                            queryColumnName: "deviceId", enableExport: true),
                this.Column(deviceDto => deviceDto.DeviceName, this.X("device.deviceName"), true, true,
                            queryColumnName: "deviceName",
                            query: this.Query(deviceBaseEntity => deviceBaseEntity.DeviceName, true, this.Filter(FilterSettings.FilterType.Text)),
                            enableExport: true),
                this.Column(deviceDto => deviceDto.ProductName, this.X("device.productName"), false, true,
                            queryColumnName: "productName",
                            query: this.Query(deviceBaseEntity => deviceBaseEntity.ProductName, true, this.Filter(FilterSettings.FilterType.Text)),
                            enableExport: true),
                this.Column(deviceDto => deviceDto.SerialNumber, this.X("device.serialNumber"), false, true,
                            queryColumnName: "serial",
                            query: this.Query(deviceBaseEntity => deviceBaseEntity.SerialNumber, true, this.Filter(FilterSettings.FilterType.Text)),
                            enableExport: true),
                this.Column(deviceDto => deviceDto.IPv4Address, this.X("device.ipv4Address"), true, true,
                            queryColumnName: "ipv4Address",
                            query: this.Query(deviceBaseEntity => deviceBaseEntity.IPv4Address, true, this.Filter(FilterSettings.FilterType.IpRange)),
                            enableExport: true),
                this.Column(deviceDto => deviceDto.Hostname, this.X("device.hostname"), false, true,
                            queryColumnName: "hostname",
                            query: this.Query(deviceBaseEntity => deviceBaseEntity.Hostname, true, this.Filter(FilterSettings.FilterType.Text)),
                            enableExport: true),
                this.Column(deviceDto => deviceDto.PhysicalAddress, this.X("device.macAddress"), false, true,
                            queryColumnName: "macAddress",
                            query: this.Query(deviceBaseEntity => deviceBaseEntity.PhysicalAddress, true, this.Filter(FilterSettings.FilterType.Text)),
                            enableExport: true),
                this.Column(deviceDto => deviceDto.Timezone, this.X("device.timezone"), false, true,
                            queryColumnName: "timezone",
                            query: this.Query(deviceBaseEntity => deviceBaseEntity.Timezone, true, this.Filter(FilterSettings.FilterType.Text)),
                            enableExport: true)
                );
        }
    }
}
