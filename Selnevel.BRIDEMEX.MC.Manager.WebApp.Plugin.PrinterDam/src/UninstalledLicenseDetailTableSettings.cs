/*
 * Describes the columns of a per-device licence table, where each row is an
 * UninstalledLicenseDevice and each sort or filter expression is written against
 * UninstalledLicenseEntity. The constructor only declares columns; no DataFrom is set in this
 * class, so rows must come from elsewhere. Five columns pair a shown property with a query
 * expression, and the last two are action columns told apart only by their Id.
 */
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
        /// <summary>
        /// ReceivedDate and ValidatedPeriod are queried on the entity itself, while the three
        /// device fields go through Device. No Query here passes a Filter, so these columns get no
        /// typed filter. The transferButton and deleteButton columns reuse DeviceName and Location
        /// as row values, have no Query, and pass sortable: true.
        /// </summary>
        public UninstalledLicenseDetailTableSettings(string language) : base(language, "dam")
        {
            // Device fields are reached as t.Device.*, so sorting and filtering follow the
            // entity's Device relation rather than flat columns.
            this.Table(
                Column(
                UninstalledLicenseDevice => UninstalledLicenseDevice.DeviceName,
                X("uninstalledlicenses-detail.devicename"),
                Query: Query(t => t.Device.DeviceName),
                Id: "deviceName"),
                Column(
                UninstalledLicenseDevice => UninstalledLicenseDevice.Location,
                X("uninstalledlicenses-detail.location"),
                Query: Query(t => t.Device.Location),
                Id: "location"),
                Column(
                UninstalledLicenseDevice => UninstalledLicenseDevice.IPv4Address,
                X("uninstalledlicenses-detail.ipv4"),
                Query: Query(t => t.Device.IPv4Address),
                Id: "ipv4"),
                Column(
                UninstalledLicenseDevice => UninstalledLicenseDevice.ReceivedDate,
                X("uninstalledlicenses-detail.receiveddate"),
                Query: Query(t => t.ReceivedDate),
                Id: "receivedDate"),
                Column(
                UninstalledLicenseDevice => UninstalledLicenseDevice.ValidatedPeriod,
                X("uninstalledlicenses-detail.validperiod"),
                Query: Query(t => t.ValidatedPeriod),
                Id: "validPeriod"),
            Column(
                UninstalledLicenseDevice => UninstalledLicenseDevice.DeviceName,
                X("uninstalledlicenses-detail.transfer"),
                sortable: true,
                Id: "transferButton"),
            Column(
                UninstalledLicenseDevice => UninstalledLicenseDevice.Location,
                X("uninstalledlicenses-detail.delete"),
                sortable: true,
                Id: "deleteButton")
                );
        }
    }
}
