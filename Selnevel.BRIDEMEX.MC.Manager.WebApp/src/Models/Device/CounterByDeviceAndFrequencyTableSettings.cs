/*
 * Sets up the per-device counter table for a device type, frequency, counter number and group. The
 * start date is read through a NodeProvider that is disposed at once. The data source is then
 * built before the settings, both from that same date, and only the data source receives the group
 * id.
 */
using System;
using System.ServiceModel;
using Selnevel.BRIDEMEX.MC.LocalConfig;
using Selnevel.BRIDEMEX.MC.Manager.TableUtils;
using Selnevel.BRIDEMEX.MC.Manager.WebApp.Models.Device.Base;
using Selnevel.BRIDEMEX.MC.Node;
using Selnevel.BRIDEMEX.MC.Node.Model;

namespace Selnevel.BRIDEMEX.MC.Manager.WebApp.Models.Device
{
    public class CounterByDeviceAndFrequencyTableSettings : CounterbyDeviceAngFrequencyTableSettingsBase
    {
       

        public CounterByDeviceAndFrequencyTableSettings(string Language,string deviceType, Frequency frequency, string counternumber, Guid groupId)
            : base(Language)
        {
          
            DateTime tableStartDate;
            using (var nodeProvider = new NodeProvider())
            {
                tableStartDate = GetTableStartDate(nodeProvider);
            }
            BuildDataSource(tableStartDate, deviceType, frequency, counternumber, groupId, null);
            BuildSettings(tableStartDate,Language, frequency, counternumber, null);
        }
    }
}
