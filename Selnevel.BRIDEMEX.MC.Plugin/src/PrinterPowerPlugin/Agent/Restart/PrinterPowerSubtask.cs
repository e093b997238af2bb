/*
 * Runs one power-off or restart subtask against a single device. Go looks up the device from the
 * subtask target and checks its IP address. When usable read-write SNMP settings exist, it also
 * checks that the device answers as a printer. It then reads the requested action from the JSON
 * contents and passes it to the shared device helpers. Go stores the task, subtask and target
 * identifiers in fields first, because MakeResult, MakeSuccessResult and MakeFailedResult read
 * them from there. Any exception raised inside Go's try block ends as a failed SubtaskResult
 * instead of propagating.
 */
using System;
using System.Reflection;
using System.Threading;
using System.Net;
using System.Net.Sockets;
using System.Collections.Generic;
using System.Linq;

using NLog;
using Newtonsoft.Json;

using Selnevel.PelneNex.Protocol.Snmp.Smop;
using Selnevel.BRIDEMEX.MC.Agent.Task;
using Selnevel.BRIDEMEX.MC.DTO.MA;
using Selnevel.BRIDEMEX.MC.Plugin.PrinterPlugin.DTO.MA;
using Selnevel.BRIDEMEX.MC.Plugin.PrinterPlugin.Dto.Ma;
using Selnevel.BRIDEMEX.MC.Plugin.Printer.Agent.Commons;
using Selnevel.BRIDEMEX.MC.Commons;
using Selnevel.BRIDEMEX.MC.DTO.MA.DeviceCredential;

using CommonsDevice = Selnevel.BRIDEMEX.MC.Plugin.Printer.Agent.Commons.Device;
using SnmpDevice = Selnevel.BRIDEMEX.MC.Plugin.Printer.Agent.Commons.Snmp.Device;
using CpcaDevice = Selnevel.BRIDEMEX.MC.Plugin.Printer.Agent.Commons.Cpca.Device;

namespace Selnevel.BRIDEMEX.MC.Plugin.PrinterPowerPlugin.Agent.Restart
{
    public class PrinterPowerSubtask : SubtaskBase
    {
        private static Logger logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Stays null until Go resolves the device. MakeResult reports its DeviceId when set and
        /// falls back to the raw m_target string otherwise.
        /// </summary>
        private DeviceDTO m_device = null;

        private string m_taskId;

        private string m_subTaskId;

        private string m_target;

        #region SubtaskBase

        public override SubtaskResult Go(Subtask i_subtask)
        {
            logger.Info("{0} Start", MethodBase.GetCurrentMethod().Name);
            logger.Debug("{0}  i_subtask.Name = {1} / i_subtask.SubtaskId = {2} / i_subtask.Target = {3} / i_subtask.TaskId = {4} / i_subtask.Contents = {5}", MethodBase.GetCurrentMethod().Name, i_subtask.Name, i_subtask.SubtaskId, i_subtask.Target, i_subtask.TaskId, i_subtask.Contents);

            SubtaskResultDTO subtaskResultDTO = new SubtaskResultDTO();
            try
            {
                bool result = false;
                // These identifiers must be stored before the first early return, since every
                // result builder copies them into the SubtaskResult.
                m_taskId = i_subtask.TaskId;
                m_subTaskId = i_subtask.SubtaskId;
                m_target = i_subtask.Target;
                // Guid.Parse throws FormatException on a non-GUID target. The general catch
                // handles it and reports an unknown error.
                m_device = RouterAPIFacade.GetDevice(Guid.Parse(i_subtask.Target));
                if (m_device == null)
                {
                    subtaskResultDTO.AddCommonError(SubtaskErrorStatus.UnKnown, SubtaskErrorStr.GetDeviceErrorStr);
                    return this.MakeResult(SubtaskResult.StatusCode.Failed, subtaskResultDTO);
                }

                IPAddress ipAddress = m_device.GetAddress();
                logger.Debug("ip = {0}", ipAddress != null ? ipAddress.ToString() : string.Empty);
                if (!NetUtils.IsValidHostIP(ipAddress))
                {
                    subtaskResultDTO.AddCommonError(SubtaskErrorStatus.UnKnown, SubtaskErrorStr.InvalidIpErrorStr);
                    return this.MakeResult(SubtaskResult.StatusCode.Failed, subtaskResultDTO);
                }

                CommSettingsDTO defaultCommSetting = ((PrinterPowerTask)TaskBase).CommSettings;
                // A null result means no valid read-write SNMP parameters were found. The printer
                // check is then skipped, and the null is still passed on to PowerOff or Reset.
                SnmpParameters checkSnmpParameters = SnmpDevice.GetValidSnmpParameters(m_device.DeviceId, DeviceAuthInfoDto.AccessPrivilege.ReadWrite, defaultCommSetting.Timeout, defaultCommSetting.Retries);
                if (checkSnmpParameters != null)
                {
                    if (!SnmpDevice.IsPrinter(ipAddress, checkSnmpParameters))
                    {
                        subtaskResultDTO.AddCommonError(SubtaskErrorStatus.UnKnown, SubtaskErrorStr.NoPrinterErrorStr);
                        return this.MakeResult(SubtaskResult.StatusCode.Failed, subtaskResultDTO);
                    }
                }

                // Missing contents, or contents that deserialize to null, cause an exception here
                // or on the next line. The general catch turns it into an unknown error.
                RestartContentsDto restartContentsDto = JsonConvert.DeserializeObject<RestartContentsDto>(i_subtask.Contents);
                // Any action other than PowerOff or Restart leaves result false, so it is reported
                // as an unknown error below.
                if (restartContentsDto.Action == RestartContentsDto.RestartAction.PowerOff)
                {
                    result = CommonsDevice.PowerOff(ipAddress, checkSnmpParameters);
                }
                else if (restartContentsDto.Action == RestartContentsDto.RestartAction.Restart)
                {
                    // Restart gathers a second SNMP parameter set and the CPCA credentials. Reset
                    // receives both SNMP sets, the credential list materialized with ToList, and
                    // the device id.
                    SnmpParameters snmpV3PrvParams = SnmpDevice.GetSnmpParameters(m_device.DeviceId, DeviceAuthInfoDto.AccessPrivilege.ReadWrite, defaultCommSetting.Timeout, defaultCommSetting.Retries);
                    IEnumerable<CpcaCredentialDto> cpcaCredential = CpcaDevice.GetValidCpcaCredentials(m_device.DeviceId, defaultCommSetting.Timeout, defaultCommSetting.Retries);
                    result = CommonsDevice.Reset(ipAddress, snmpV3PrvParams, checkSnmpParameters, cpcaCredential.ToList(), m_device.DeviceId);
                }

                logger.Info("{0} End  Result = {1}", MethodBase.GetCurrentMethod().Name, result.ToString());

                if (!result)
                {
                    subtaskResultDTO.AddCommonError(SubtaskErrorStatus.UnKnown, SubtaskErrorStr.UnknownErrorStr);
                    return this.MakeResult(SubtaskResult.StatusCode.Failed, subtaskResultDTO);
                }

                return this.MakeSuccessResult(restartContentsDto.Action);
            }
            catch (DeviceCommunicationException ex)
            {
                return this.MakeFailedResult(ex);
            }
            catch (TimeoutException)
            {
                subtaskResultDTO.AddCommonError(SubtaskErrorStatus.UnKnown, SubtaskErrorStr.WakeupDeviceErrorStr);
                return this.MakeResult(SubtaskResult.StatusCode.Failed, subtaskResultDTO);
            }
            catch (Exception ex)
            {
                logger.Error(ex, "{0} End", MethodBase.GetCurrentMethod().Name);

                subtaskResultDTO.AddCommonError(SubtaskErrorStatus.UnKnown, SubtaskErrorStr.UnknownErrorStr);
                return this.MakeResult(SubtaskResult.StatusCode.Failed, subtaskResultDTO);
            }
        }

        #endregion

        /// <summary>
        /// A success result carries only the action that was performed, wrapped in a
        /// RestartResultDto with Result set to true.
        /// </summary>
        private SubtaskResult MakeSuccessResult(RestartContentsDto.RestartAction action)
        {
            SubtaskResultDTO result = new SubtaskResultDTO();

            result.AddDetail(new RestartResultDto
            {
                Result = true,
                Action = action
            });

            return this.MakeResult(SubtaskResult.StatusCode.Success, result);
        }

        private SubtaskResult MakeResult(SubtaskResult.StatusCode statusCode, SubtaskResultDTO result)
        {
            // Target prefers the resolved device id, so early failures before lookup still report
            // the original target text.
            return new SubtaskResult()
            {
                TaskId = m_taskId,
                SubtaskId = m_subTaskId,
                Target = m_device?.DeviceId.ToString() ?? m_target,
                Status = statusCode,
                Result = result,
            };
        }

        private SubtaskResult MakeFailedResult(DeviceCommunicationException ex)
        {
            SubtaskResultDTO result = new SubtaskResultDTO();

            // The reason's enum member name, lowercased, is the key used to fetch the description
            // text.
            result.AddCommonError(SubtaskErrorStatus.Critical, SubtaskErrorStr.GetDeviceCommunicationExceptionDescription(Enum.GetName(typeof(DeviceCommunicationException.REASON), ex.Reason).ToLower()));
            // The inner exception's reason is added as a second error only when it differs from
            // the outer one. When both share the same reason, exactly one error entry is produced.
            if (ex.InnerException != null && ex.Reason != ex.InnerException.Reason)
            {
                result.AddCommonError(SubtaskErrorStatus.Critical, SubtaskErrorStr.GetDeviceCommunicationExceptionDescription(Enum.GetName(typeof(DeviceCommunicationException.REASON), ex.InnerException.Reason).ToLower()));
            }

            return this.MakeResult(SubtaskResult.StatusCode.Failed, result);
        }
    }
}
