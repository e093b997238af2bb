/*
 * Pushes the stored name and location of one device to the printer over SNMP. Go resolves the
 * target id, loads the device record and the communication settings, and gets SNMP parameters with
 * read-write privilege; without them it fails before touching the device. Each attribute returned
 * by Device.GetModifyableAttributes goes to SetDeviceAttribute, which writes only DeviceName or
 * Location and only when the stored value differs. Each outcome becomes one entry in a JSON list.
 * MakeResult reads the ids that Go keeps in fields, so Go must set them first.
 */
using Selnevel.BRIDEMEX.MC.Agent.Task;
using Selnevel.BRIDEMEX.MC.DTO.MA;
using Selnevel.BRIDEMEX.MC.Plugin.Printer.Agent.Commons;
using Selnevel.BRIDEMEX.MC.Plugin.PrinterPlugin.DTO.MA;
using Newtonsoft.Json;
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
        /// <summary>
        /// Device record loaded in Go; SetDeviceAttribute reads its DeviceName and Location as the
        /// values to write, so it must be set before that method runs.
        /// </summary>
        private DeviceDTO m_device;

        private string m_taskId;
        private string m_subTaskId;
        /// <summary>
        /// Parsed from the subtask target before the try block, so a malformed target throws out of
        /// Go instead of becoming an Exception result.
        /// </summary>
        private Guid m_deviceId;
        private static Logger s_logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Updates device attribute via SNMP with given subtask and comm. setting.
        /// </summary>
        private PrinterAttributeUpdateResult SetDeviceAttribute( KeyValuePair<string, string> pair , PelneNex.Protocol.Snmp.Smop.SnmpParameters writeSnmpParams)
        {
            // From holds the value read from the device; To and SnmpStatus stay empty unless a
            // write happens, so a matching attribute or any key other than DeviceName and Location
            // is reported with both empty.
            PrinterAttributeUpdateResult result = new PrinterAttributeUpdateResult() { AttributeName = pair.Key, From = pair.Value, To = string.Empty, SnmpStatus = string.Empty };

            // Example: a device reporting "Printer-A" while the record holds "Printer-B" gets To =
            // "Printer-B" and the status of the SNMP set; equal values skip the write.
            if ("DeviceName" == pair.Key && m_device.DeviceName != pair.Value.ToString())
            {
                result.To = m_device.DeviceName;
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
        /// Reads the device's modifiable attributes with its ReadWrite SNMP credential and writes
        /// back the stored values that differ; the results go in the Detail as JSON.
        /// </summary>
        public override SubtaskResult Go(Subtask i_subtask)
        {
            m_taskId = i_subtask.TaskId;
            m_subTaskId = i_subtask.SubtaskId;
            m_deviceId = Guid.Parse(i_subtask.Target);
            var result = new SubtaskResultDTO();
            try
            {
                m_device = RouterAPIFacade.GetDevice(m_deviceId);
                var commSettings = RouterAPIFacade.GetCommSettings();
                // Timeout and retry counts come from the shared communication settings; a null
                // result means no read-write credential works for this device.
                var writeSnmpParams = Commons.Snmp.Device.GetValidSnmpParameters(m_deviceId, DeviceAuthInfoDto.AccessPrivilege.ReadWrite, commSettings.Timeout, commSettings.Retries);
                if (writeSnmpParams == null)
                {
                    s_logger.Error("no snmp write parameter for {0}.", m_deviceId);
                    result.Errors.Add(new ErrorResultDTO { Status = DeviceCommunicationException.REASON.NoSNMPAuthInfo.ToString() });
                    return MakeResult(StatusCode.Failed, result);
                }
                var results = new List<PrinterAttributeUpdateResult>();
                foreach (var pair in Device.GetModifyableAttributes(m_device, writeSnmpParams))
                {
                    results.Add(SetDeviceAttribute(pair, writeSnmpParams));
                }
                // Detail holds one entry per attribute read, unchanged ones included.
                result.Detail = JsonConvert.SerializeObject(results);
                return MakeResult(StatusCode.Success, result);
            }
            catch (Exception e)
            {
                // A failure anywhere, including a single SNMP set, ends the loop and the results
                // gathered so far are dropped.
                s_logger.Error(e, "failed to update attributes of {0}.", m_deviceId);
                result.Errors.Add(new ErrorResultDTO { Status = StatusCode.Exception.ToString(), Description = e.Message });
                return MakeResult(StatusCode.Exception, result);
            }
        }

        /// <summary>
        /// Resetmakes the result.
        /// </summary>
        /// <param name="statusCode">The status code.</param>
        /// <param name="result">The result.</param>
        /// <returns>SubtaskResult.</returns>
        private SubtaskResult MakeResult(SubtaskResult.StatusCode statusCode, SubtaskResultDTO result)
        {
            // Target is the parsed device id formatted back to a string.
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
