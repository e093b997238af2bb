using Selnevel.BRIDEMEX.MC.Agent.Task;
using Selnevel.BRIDEMEX.MC.DTO.MA;
using Selnevel.BRIDEMEX.MC.Plugin.Printer.Agent.Commons;
using Selnevel.BRIDEMEX.MC.Plugin.PrinterPlugin.DTO.MA;
using NLog;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using static Selnevel.BRIDEMEX.MC.Agent.Task.SubtaskResult;

namespace Selnevel.BRIDEMEX.MC.Plugin.Printer.Agent.AttributeUpdate
{
    /// <summary>
    /// subtask of printer attribute update
    /// </summary>
    public class PrinterAttributeUpdateSubtask : SubtaskBase
    {
        private DeviceDTO m_device;

        private string m_taskId;
        private string m_subTaskId;
        private Guid m_deviceId;
        private static Logger s_logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Updates device attribute via SNMP with given subtask and comm. setting.
        /// </summary>
        private PrinterAttributeUpdateResult SetDeviceAttribute( KeyValuePair<string, string> pair , PelneNex.Protocol.Snmp.Smop.SnmpParameters writeSnmpParams)
        {
            // From holds the incoming value; To and SnmpStatus stay empty when the key is not
            // handled or the value already matches.
            PrinterAttributeUpdateResult result = new PrinterAttributeUpdateResult() { AttributeName = pair.Key, From = pair.Value, To = string.Empty, SnmpStatus = string.Empty };

            // Writes only when the stored value differs from the given one, and then writes the
            // stored value to the device.
            if ("DeviceName" == pair.Key && m_device.DeviceName != pair.Value.ToString())
            {
                result.To = m_device.DeviceName;
                // The SNMP set status is recorded as its string form.
                result.SnmpStatus = Device.SetDeviceName(m_device.GetAddress(), m_device.DeviceName, writeSnmpParams).ToString();
            }
            else if ("Location" == pair.Key && m_device.Location != pair.Value.ToString())
            {
                result.To = m_device.Location;
                result.SnmpStatus = Device.SetLocation(m_device.GetAddress(), m_device.Location, writeSnmpParams).ToString();
            }
            return result;
        }

        /// <summary>
        /// Resetmakes the result.
        /// </summary>
        /// <param name="statusCode">The status code.</param>
        /// <param name="result">The result.</param>
        /// <returns>SubtaskResult.</returns>
        private SubtaskResult MakeResult(SubtaskResult.StatusCode statusCode, SubtaskResultDTO result)
        {
            // Target comes from m_deviceId, not from m_device.
            return new SubtaskResult()
            {
                TaskId = m_taskId,
                SubtaskId = m_subTaskId,
                Target = m_deviceId.ToString(),
                Status = statusCode,
                Result = result
            };
        }
    }
}
