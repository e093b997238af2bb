/*
 * Variant of the counter table whose only column is the device id. Rows and counter parsing come
 * from the base class, and the three trailing strings are forwarded unchanged.
 */
using System;
using Selnevel.BRIDEMEX.MC.Plugin.PrinterPlugin.Dto.Ma;
using Selnevel.BRIDEMEX.MC.Manager.TableUtils;

namespace Selnevel.BRIDEMEX.MC.Plugin.PrinterPlugin.Manager.MeterCapture
{
    public class CounterDeviceIDTableSettings : CounterBaseTableSettings
    {
        public CounterDeviceIDTableSettings(string Language, string deviceType, string _0, string _1, string _2) :
            base(Language, deviceType, _0, _1, _2)
        {
        }

        protected override void BuildSettings()
        {
            Table(
                Column<Guid>(x => x.DeviceId, "deviceId")
            );
        }
    }
}
