/*
 * Writes device events to NLog as JSON strings, each holding a flattened Device snapshot next to
 * the common Message fields. Both Log overloads check the category against this class's Enables
 * set before doing any work, so a disabled category never costs a device lookup. The Guid overload
 * loads the device through a short-lived NodeProvider. Both overloads then end in _Log, which
 * builds the snapshot and serializes the DeviceMessage. SetEnables must be called before Log.
 */
using System;
using System.Collections.Generic;

using Newtonsoft.Json;
using NLog;

namespace Selnevel.BRIDEMEX.MC.EventLog
{
    class DeviceMessage : Message
    {
        public DeviceMessage(Device device, string category, string action, bool success, string error, object content) : base(category, action, success, error, content)
        {
            Device = device;
        }
        [JsonProperty(PropertyName = "device")]
        public Device Device { get; set; }
    }
    class Device
    {
        public Device() { }
        public Device(Node.Model.DeviceBase device)
        {
            if (device != null)
            {
                DeviceType = device.DeviceType;
                ProductName = device.ProductName;
                Manufacturer = device.Manufacturer;
                DeviceName = device.DeviceName;
                SerialNumber = device.SerialNumber;
                // Host takes the hostname, then the IPv4 address, then the IPv6 address; if all
                // three are null it stays null, unlike the empty string used when there is no
                // device at all.
                Host = device.Hostname ?? device.IPv4Address?.ToString() ?? device.IPv6Address?.ToString();
            }
            else
            {
                // A null device still yields a log entry, with an empty string in every device
                // field, so the JSON keeps the same shape.
                DeviceType = string.Empty;
                ProductName = string.Empty;
                Manufacturer = string.Empty;
                DeviceName = string.Empty;
                SerialNumber = string.Empty;
                Host = string.Empty;
            }
        }

        [JsonProperty(PropertyName = "deviceType")]
        public string DeviceType { get; set; }

        [JsonProperty(PropertyName = "productName")]
        public string ProductName { get; set; }

        [JsonProperty(PropertyName = "manufacturer")]
        public string Manufacturer { get; set; }

        [JsonProperty(PropertyName = "deviceName")]
        public string DeviceName { get; set; }

        [JsonProperty(PropertyName = "serialNumber")]
        public string SerialNumber { get; set; }

        [JsonProperty(PropertyName = "host")]
        public string Host { get; set; }
    }

    public static class DeviceEventLogger
    {
        static private Logger s_logger = LogManager.GetCurrentClassLogger();
        /// <summary>
        /// This set is separate from AppEventLogger's set, so device categories and application
        /// categories are switched on independently.
        /// </summary>
        static private Enables s_enables = new Enables();

        public static void SetEnables(IEnumerable<string> disables) => s_enables.SedEnables(disables);

        public static void Log(Guid deviceId, string category, string action, bool success, string error, object contents)
        {
            if (!s_enables.IsEnabled(category))
                return;

            using (var provider = new Node.NodeProvider())
            {
                _Log(provider.GetDevice(deviceId), category, action, success, error, contents);
            }
        }

        public static void Log(Node.Model.DeviceBase device, string category, string action, bool success, string error, object contents)
        {
            if (!s_enables.IsEnabled(category))
                return;

            _Log(device, category, action, success, error, contents);
        }
        /// <summary>
        /// This is the shared tail of both Log overloads and assumes the category check has already
        /// passed.
        /// </summary>
        private static void _Log(Node.Model.DeviceBase device, string category, string action, bool success, string error, object contents)
        {
            var message = new DeviceMessage(new Device(device), category, action, success, error, contents);
            s_logger.Info(JsonConvert.SerializeObject(message));
        }
    }
}
