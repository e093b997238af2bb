using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using NLog;
using Selnevel.BRIDEMEX.MC.Agent.Task;
using Selnevel.BRIDEMEX.MC.DTO.MA;
using Selnevel.BRIDEMEX.MC.DTO.MA.DeviceCredential;
using Selnevel.BRIDEMEX.MC.Plugin.Base.Agent.McTaskbase;
using Selnevel.BRIDEMEX.MC.Plugin.PrinterPlugin.DTO.MA;
using Selnevel.PelneNex.Protocol.Dis;
using Selnevel.PelneNex.Protocol.Snmp.Smop;
using PrinterDevice = Selnevel.BRIDEMEX.MC.Plugin.Printer.Agent.Commons.Device;
using SnmpDevice = Selnevel.BRIDEMEX.MC.Plugin.Printer.Agent.Commons.Snmp.Device;
using CpcaDevice = Selnevel.BRIDEMEX.MC.Plugin.Printer.Agent.Commons.Cpca.Device;

namespace Selnevel.BRIDEMEX.MC.Plugin.PrinterDam.Agent.Commons
{
    /// <summary>
    /// Base of the device-application subtasks: reads the target device from the Manager, checks that its
    /// DIS service answers, then runs Execute with DisDevice; Release runs after every subtask.
    /// </summary>
    public abstract class DamSubtaskBase : SubtaskBase
    {
        protected static readonly Logger s_logger = LogManager.GetCurrentClassLogger();

        public enum PingToDeviceResult
        {
            Success,
            NoConnection,
            NotSupported
        }

        protected DeviceDTO DeviceDto { get; private set; }

        protected Dis.Device DisDevice { get; private set; }

        protected abstract CommSettingsDTO GetCommSettings();

        protected abstract SubtaskResult Execute(Subtask i_subtask);

        protected virtual void Release()
        {
        }

        public override SubtaskResult Go(Subtask i_subtask)
        {
            var result = new SubtaskResultDTO();
            try
            {
                DeviceDto = RouterAPIFacade.GetDevice(Guid.Parse(i_subtask.Target));
                if (DeviceDto == null)
                {
                    result.AddCommonError(SubtaskErrorStatus.Unexpected, SubtaskErrorStr.GetDeviceErrorStr);
                    return MakeSubTaskResult(i_subtask, SubtaskResult.StatusCode.Failed, result);
                }

                switch (PingToDevice(DeviceDto, GetCommSettings()))
                {
                    case PingToDeviceResult.NoConnection:
                        result.AddCommonError(SubtaskErrorStatus.DeviceCommunicationError, SubtaskErrorStr.DeviceConnectionErrorStr);
                        return MakeSubTaskResult(i_subtask, SubtaskResult.StatusCode.Failed, result);
                    case PingToDeviceResult.NotSupported:
                        result.AddCommonError(SubtaskErrorStatus.NotSupport, SubtaskErrorStr.DeviceNotSupportErrorStr);
                        return MakeSubTaskResult(i_subtask, SubtaskResult.StatusCode.Warning, result);
                }

                DisDevice = new Dis.Device(DeviceDto.GetAddress());
                return Execute(i_subtask);
            }
            catch (SubTaskException e)
            {
                result.AddCommonError(SubtaskErrorStatus.Unexpected, e.Message);
                return MakeSubTaskResult(i_subtask, SubtaskResult.StatusCode.Failed, result);
            }
            catch (WebException e) when (e.Status == WebExceptionStatus.ConnectFailure || e.Status == WebExceptionStatus.Timeout)
            {
                s_logger.Warn(e, "cannot connect to the device");
                result.AddCommonError(SubtaskErrorStatus.DeviceCommunicationError, SubtaskErrorStr.DeviceConnectionErrorStr);
                return MakeSubTaskResult(i_subtask, SubtaskResult.StatusCode.Failed, result);
            }
            catch (Exception e)
            {
                s_logger.Error(e);
                result.AddCommonError(SubtaskErrorStatus.Unexpected, e.Message);
                return MakeSubTaskResult(i_subtask, SubtaskResult.StatusCode.Failed, result);
            }
            finally
            {
                Release();
            }
        }

        /// <summary>
        /// Whether the device's DIS service answers its device description: NoConnection when the device
        /// does not answer, NotSupported when it answers without one.
        /// </summary>
        public static PingToDeviceResult PingToDevice(DeviceDTO i_device, CommSettingsDTO i_commSettings)
        {
            try
            {
                var timeout = Math.Max(1, (i_commSettings?.Timeout ?? 3000) / 1000);
                return DisClient.GetDeviceAsync(i_device.GetAddress(), timeout, 3.034f).GetAwaiter().GetResult() != null
                    ? PingToDeviceResult.Success : PingToDeviceResult.NotSupported;
            }
            catch (HttpRequestException e) when (e.InnerException == null)
            {
                // the device answered with an error status: no DIS service
                return PingToDeviceResult.NotSupported;
            }
            catch (InvalidOperationException)
            {
                // an answer that is no device description
                return PingToDeviceResult.NotSupported;
            }
            catch (Exception e)
            {
                s_logger.Info("no DIS answer from {0}: {1}", i_device.GetAddress(), e.Message);
                return PingToDeviceResult.NoConnection;
            }
        }

        protected SubtaskResult MakeSubTaskResult(Subtask i_subtask, SubtaskResult.StatusCode i_code, object i_result)
        {
            return new SubtaskResult
            {
                TaskId = i_subtask.TaskId,
                SubtaskId = i_subtask.SubtaskId,
                Target = i_subtask.Target,
                Status = i_code,
                Result = i_result
            };
        }

        /// <summary>
        /// The storage address the device downloads from: the agent's own cache of the Manager's public files
        /// when it keeps one, else the Manager's.
        /// </summary>
        protected string GetStorageUrl(string i_managerStorageUrl, string i_agentUrl)
        {
            return MCAgent.Program.IsCachePublicFilesEnabled() && !string.IsNullOrEmpty(i_agentUrl)
                ? i_agentUrl + "cache/" : i_managerStorageUrl;
        }

        /// <summary>
        /// Whether the device can download over HTTPS: the task holds the certificate the device is to trust.
        /// </summary>
        protected bool DistributeRenrilioCertificate(Subtask i_subtask)
        {
            var task = TaskBase as DistributionTaskBase;
            if (task?.DeviceCertificate == null || task.DeviceCertificate.Length == 0)
            {
                s_logger.Info("no certificate for the device, subtask {0}: HTTP is used", i_subtask.SubtaskId);
                return false;
            }
            return true;
        }

        /// <summary>
        /// The device's SNMP read and write credentials and its CPCA credentials, from the Manager.
        /// </summary>
        protected bool GetCredentials(out SnmpParameters o_snmpParamsForRead, out SnmpParameters o_snmpParamsForWrite, out ICollection<CpcaCredentialDto> o_cpcaCredentials)
        {
            var settings = GetCommSettings();
            o_snmpParamsForRead = SnmpDevice.GetValidSnmpParameters(DeviceDto.DeviceId, DeviceAuthInfoDto.AccessPrivilege.ReadOnly, settings.Timeout, settings.Retries);
            o_snmpParamsForWrite = SnmpDevice.GetValidSnmpParameters(DeviceDto.DeviceId, DeviceAuthInfoDto.AccessPrivilege.ReadWrite, settings.Timeout, settings.Retries);
            o_cpcaCredentials = new List<CpcaCredentialDto>(CpcaDevice.GetValidCpcaCredentials(DeviceDto.DeviceId, settings.Timeout, settings.Retries));
            return o_snmpParamsForRead != null && o_snmpParamsForWrite != null;
        }

        protected bool Reboot(SnmpParameters i_snmpParamsForRead, SnmpParameters i_snmpParamsForWrite, ICollection<CpcaCredentialDto> i_cpcaCredentials)
        {
            return PrinterDevice.Reset(DeviceDto.GetAddress(), i_snmpParamsForRead, i_snmpParamsForWrite, i_cpcaCredentials, DeviceDto.DeviceId);
        }
    }
}
