using Selnevel.BRIDEMEX.MC.Plugin.PrinterDamPlugin.Manager.Model;
using Selnevel.BRIDEMEX.MC.Plugin.PrinterDamPlugin.Manager.DBModel;
using Selnevel.BRIDEMEX.MC.Manager.TableUtils;

namespace Selnevel.BRIDEMEX.MC.Manager.WebApp.Plugin.PrinterDam.Models
{
    /// <summary>
    /// Devices holding one uninstalled application's licence; queries go through the Device
    /// navigation on UninstalledLicenseEntity.
    /// </summary>
    public class UninstalledLicenseDetailTableSettings : TableSettings<UninstalledLicenseDevice, UninstalledLicenseEntity>
    {
        public UninstalledLicenseDetailTableSettings(string language) : base(language, "dam")
        {
            // Device fields are reached as t.Device.*, so sorting and filtering follow the
            // entity's Device relation rather than flat columns.
            this.Table(
                Column(
                UninstalledLicenseDevice => UninstalledLicenseDevice.DeviceName,
                X("uninstalledlicenses-detail.devicename"),
                query: Query(t => t.Device.DeviceName),
                tableKey: "deviceName"),
                Column(
                UninstalledLicenseDevice => UninstalledLicenseDevice.Location,
                X("uninstalledlicenses-detail.location"),
                query: Query(t => t.Device.Location),
                tableKey: "location"),
                Column(
                UninstalledLicenseDevice => UninstalledLicenseDevice.IPv4Address,
                X("uninstalledlicenses-detail.ipv4"),
                query: Query(t => t.Device.IPv4Address),
                tableKey: "ipv4"),
                Column(
                UninstalledLicenseDevice => UninstalledLicenseDevice.ReceivedDate,
                X("uninstalledlicenses-detail.receiveddate"),
                query: Query(t => t.ReceivedDate),
                tableKey: "receivedDate"),
                Column(
                UninstalledLicenseDevice => UninstalledLicenseDevice.ValidatedPeriod,
                X("uninstalledlicenses-detail.validperiod"),
                query: Query(t => t.ValidatedPeriod),
                tableKey: "validPeriod"),
            Column(
                UninstalledLicenseDevice => UninstalledLicenseDevice.DeviceName,
                X("uninstalledlicenses-detail.transfer"),
                canSort: true,
                tableKey: "transferButton"),
            Column(
                UninstalledLicenseDevice => UninstalledLicenseDevice.Location,
                X("uninstalledlicenses-detail.delete"),
                canSort: true,
                tableKey: "deleteButton")
                );
        }
    }
}
