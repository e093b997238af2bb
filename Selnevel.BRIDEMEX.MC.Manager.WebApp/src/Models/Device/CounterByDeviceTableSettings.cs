/*
 * Sets up the device counter table for a device type and group, building the data source before
 * the settings through the base class.
 */
using System;
using Selnevel.BRIDEMEX.MC.Manager.WebApp.Models.Device.Base;
using Selnevel.BRIDEMEX.MC.Node;

namespace Selnevel.BRIDEMEX.MC.Manager.WebApp.Models.Device
{
    public class CounterByDeviceTableSettings : CounterByDeviceTableSettingsBase
    {
        public CounterByDeviceTableSettings(string Language, string deviceType, Guid groupId)
            : base(Language)
        {
            BuildDataSource(deviceType, groupId,null);
            BuildSettings(Language, deviceType, null);
        }
    }
}
