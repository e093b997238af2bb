/*
 * Reacts to SLP multicast notifications by updating a device's stored power state and starting
 * follow-up work. Received maps the sender's physical address to a device id, converts the
 * advertised power state, and stores it through RouterAPIFacade. It stops there if storing fails
 * or the device is asleep. Down or unknown states are posted as a printer status result, while a
 * change into Up asks the running PrinterStatusMonitorTask to poll the device.
 */
using Selnevel.PelneNex.Protocol.SlpSAA;
using Selnevel.BRIDEMEX.MC.Agent.Router;
using Selnevel.BRIDEMEX.MC.Agent.Task;
using Selnevel.BRIDEMEX.MC.DTO.MA;
using Selnevel.BRIDEMEX.MC.Plugin.PrinterPlugin.Agent.StatusMonitor;
using Selnevel.BRIDEMEX.MC.Plugin.PrinterPlugin.Dto.Ma;
using NLog;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using static Selnevel.BRIDEMEX.MC.Agent.Task.TaskController;

namespace Selnevel.BRIDEMEX.MC.Plugin.PrinterPlugin.Agent.PowerMonitor
{
    public class DevicePowerStateObserver : INotifyObserver
    {
        private static Logger s_logger = LogManager.GetCurrentClassLogger();

        public void Received(
            IPEndPoint i_source,
            string i_url,
            DateTime i_rcvTime,
            Dictionary<string, string> i_attr)
        {
            PhysicalAddress physicalAddress;
            try
            {
                // Notifications without a usable physical address are dropped silently. The bare
                // catch covers both a missing key and a value that will not parse.
                physicalAddress = PhysicalAddress.Parse(i_attr["x-can-PhysAddress"]);
            }
            catch
            {
                return;
            }

            s_logger.Debug("received SLP multicast message from {0}({1}).", i_source.Address, physicalAddress);

            Guid deviceId = RouterAPIFacade.GetDeviceId(physicalAddress);

            // Guid.Empty means the address does not belong to a known device, so nothing more is
            // done.
            if (deviceId != Guid.Empty)
            {
                // The old state is read before the new one is stored, so the Up check below can
                // detect a change.
                DevStatus oldDevicePowerState = RouterAPIFacade.GetDevicePowerState(deviceId);

                DevStatus newDevicePowerState = this.ConvertToDevicePowerState(i_attr["x-can-PowerState"]);

                // Stop when the power state could not be stored or the device is sleeping
                if(!RouterAPIFacade.SetDevicePowerState(deviceId, newDevicePowerState) || newDevicePowerState == DevStatus.Sleep)
                {
                    return;
                }

                // Only Down and Unknown reach this point, because Sleep returned above. The state
                // is wrapped in a PrinterStatusDto inside a DeviceStatusDTO, each is serialized to
                // JSON, and the result is posted as completed with an empty task id.
                if (newDevicePowerState != DevStatus.Up)
                {
                    DeviceStatusDTO status = new DeviceStatusDTO
                    {
                        Mixer = "Printer",
                        ReceivedDate = DateTime.UtcNow,
                        StatusJson = Newtonsoft.Json.JsonConvert.SerializeObject(new PrinterStatusDto
                        {
                            Status = newDevicePowerState
                        })
                    };

                    RouterAPIFacade.PostSubtaskResult(
                        DeviceStatusDTO.HookerName,
                        Guid.Empty,
                        deviceId,
                        null,
                        SubtaskInstanceDTO.TaskStatus.COMPLETED,
                        Newtonsoft.Json.JsonConvert.SerializeObject(status),
                        false
                        );
                }

                // Status is refreshed only on a change into Up. For example, Down followed by Up
                // enqueues one poll, while repeated Up notifications enqueue nothing.
                if (newDevicePowerState == DevStatus.Up && newDevicePowerState != oldDevicePowerState)
                {
                    s_logger.Debug("device power status has been changed to up, retreive status from {0}.", i_source.Address);

                    // Takes the first PrinterStatusMonitorTask among the listed tasks. If none is
                    // running, the null-conditional call below skips the enqueue.
                    var task = Routing.Instance.FuncCall<ICollection<TaskWithStatus>>("Task", "ListTasks")
                        .Select(t => t.Task)
                        .FirstOrDefault(t => t is PrinterStatusMonitorTask);

                    (task as PrinterStatusMonitorTask)?.EnqueueSubtask(i_source.Address, false);
                }
            }
        }

        /// <summary>
        /// Matches state words regardless of case, so "WakeUp" becomes Up, and any word not listed
        /// becomes Unknown.
        /// </summary>
        private DevStatus ConvertToDevicePowerState(string i_devicePowerState)
        {
            switch (i_devicePowerState.ToLower(CultureInfo.InvariantCulture))
            {
                case "on":
                case "running":
                case "wakeup":
                    return DevStatus.Up;

                case "sleep":
                    return DevStatus.Sleep;

                case "off":
                    return DevStatus.Down;

                default:
                    return DevStatus.Unknown;
            }
        }
    }
}
