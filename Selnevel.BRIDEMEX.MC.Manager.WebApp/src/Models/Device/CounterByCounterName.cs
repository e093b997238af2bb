/*
 * Defines a JSON row pairing one counter name with its series of nullable counts, and table
 * settings built either for every device of a type in a group or for a single device. Both
 * constructors read the table start date through a NodeProvider that is disposed as soon as the
 * date is known. They then build the data source and afterwards the settings, passing the same
 * start date to both. The single-device constructor also loads the device first and rejects an
 * unknown id before anything is built.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.ServiceModel;
using Selnevel.BRIDEMEX.MC.LocalConfig;
using Selnevel.BRIDEMEX.MC.Manager.TableUtils;
using Selnevel.BRIDEMEX.MC.Manager.WebApp.Models.Device.Base;
using Selnevel.BRIDEMEX.MC.Node;
using Selnevel.BRIDEMEX.MC.Node.Model;



namespace Selnevel.BRIDEMEX.MC.Manager.WebApp.Models.Device
{
    public class CounterByCounterName
    {
        public CounterByCounterName() { }

        [JsonProperty(PropertyName = "counterName")]
        public string CounterName { get; set; }

        [JsonProperty(PropertyName = "counters")]
        public IEnumerable<long?> Counters { get; set; }
    }

    public class CounterByCounterNameTableSettings : CounterByCounterNameTableSettingsBase
    {
        public CounterByCounterNameTableSettings(string Language, string deviceType, Frequency frequency, Guid groupId)
        : base(Language)
        {
            DateTime tableStartDate;
            using (var nodeProvider = new NodeProvider())
            {
                tableStartDate = GetTableStartDate(nodeProvider);
            }
            BuildDataSourceForDevices(Language, deviceType,frequency, tableStartDate, groupId, null);
            BuildSettings(Language,frequency, tableStartDate);
        }

        public CounterByCounterNameTableSettings(string Language, Guid deviceid, Frequency frequency)
        : base(Language)
        {
            DateTime tableStartDate;
            string tableName;
            DeviceBase deviceBase;
            using(var nodeProvider = new NodeProvider())
            {
                var device = nodeProvider.GetDevice(deviceid);
                // An unknown id stops construction here, before any data source or settings exist.
                if(device == null)
                {
                    throw new ArgumentException("Invalid device id");
                }

                tableStartDate = GetTableStartDate(nodeProvider);

                deviceBase = device;
            }
            // The table name gets the device name as a suffix only when one is set: DeviceName
            // "A1" gives "CounterByCounterName_A1", while a null or empty name gives plain
            // "CounterByCounterName".
            tableName = string.IsNullOrEmpty(deviceBase.DeviceName) ? $"{typeof(CounterByCounterName).Name}" : $"{typeof(CounterByCounterName).Name}_{deviceBase.DeviceName}";
            BuildDataSourceForDevice(Language,deviceid,frequency, tableStartDate, tableName);
            BuildSettings(Language,frequency, tableStartDate);
        }
    }
}
