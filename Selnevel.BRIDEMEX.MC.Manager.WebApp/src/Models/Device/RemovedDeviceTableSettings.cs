/*
 * Sets up the table of removed devices. Rows come from the node provider's removed-device query
 * for each table request. Seven columns each pair a DeviceBase property with a localized header
 * and a filter, and each expression points at the matching DeviceBaseEntity field. The device-type
 * column gets a drop-down filter, and its options are loaded once, when the settings are built,
 * for the given language.
 */
using System.Linq;
using Selnevel.BRIDEMEX.MC.Commons.DbUtils;
using Selnevel.BRIDEMEX.MC.Manager.TableUtils;
using Selnevel.BRIDEMEX.MC.Node;
using Selnevel.BRIDEMEX.MC.Node.DBModel;
using Selnevel.BRIDEMEX.MC.Node.Model;
using Selnevel.BRIDEMEX.MC.Manager.WebApp.Models.Device.Base;

namespace Selnevel.BRIDEMEX.MC.Manager.WebApp.Models.Device
{
    public class RemovedDeviceTableSettings : TableSettings<DeviceBase, DeviceBaseEntity>
    {
        public RemovedDeviceTableSettings(string Language) : base(Language, "base")
        {
            // Each table query is passed to GetRemovedDevices on the provider that DataFrom
            // supplies, so the rows are whatever that call returns for the current query.
            DataFrom<NodeProvider>((query, provider) => provider.GetRemovedDevices(query), "");
            // Column order here is the display order. Columns that set dataType name a field on
            // IListDeviceInfo, so those cells are formatted by that field's type.
            Table(
                Column(dv => dv.DeviceName,
                    X("device.deviceName"), Filter: Filter(Filtering.NoAutoCompleteType()),
                    dataType: nameof(IListDeviceInfo.deviceName),
                    expression: de => de.DeviceName),
                Column(dv => dv.ProductName,
                    X("device.productName"), Filter: Filter(Filtering.NoAutoCompleteType()),
                    expression: de => de.ProductName),
                Column(dv => dv.Manufacturer,
                    X("device.manufacturer"), Filter: Filter(Filtering.NoAutoCompleteType()),
                    expression: de => de.Manufacturer),
                Column(dv => dv.DeviceType,
                    X("device.type"),
                    Filter: Filter(Filtering.DropDown(), GetDeviceTypes(Language)),
                    expression: de => de.DeviceType),
                Column(dv => dv.SerialNumber,
                    X("device.serialNumber"), Filter: Filter(Filtering.NoAutoCompleteType()),
                    expression: de => de.SerialNumber),
                Column(dv => dv.IPv4Address,
                    X("device.ipv4Address"),
                    dataType: nameof(IListDeviceInfo.ipv4Address),
                    Filter: Filter(Filtering.NoAutoCompleteIPAddress()),
                    expression: de => de.IPv4Address),
                Column(dv => dv.CreationDate,
                    X("device.creationDate"),
                    dataType: nameof(IListDeviceInfo.createDate),
                    Filter: Filter(Filtering.NoAutoCompleteTime()),
                    expression: de => de.CreationDate)
                );
        }

        /// <summary>
        /// Turns each device type into a filter option, with the entry's Value as the first
        /// argument to Param and its Key as the second.
        /// </summary>
        private FilterParam[] GetDeviceTypes(string lang)
        {
            // ToArray runs the lazy Select before the using block disposes this short-lived
            // provider, so the provider is never read after it is closed.
            using (var provider = new NodeProvider())
                return provider
                    .GetDeviceTypes(lang)
                    .Select(t => Param(t.Value, t.Key))
                    .ToArray();
        }
    }
}
