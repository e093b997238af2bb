using System;
using System.Collections.Generic;
using System.IdentityModel.Tokens;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using Selnevel.PelneNex.Protocol.Snmp.Smop;
using Selnevel.BRIDEMEX.MC.Agent.Task;
using Selnevel.BRIDEMEX.MC.DTO.MA;
using Selnevel.BRIDEMEX.MC.DTO.MA.DeviceCredential;
using Selnevel.BRIDEMEX.MC.Plugin.Base.Agent.McTaskbase;
using Selnevel.BRIDEMEX.MC.Plugin.Printer.Agent.Commons.Wls;
using Selnevel.BRIDEMEX.MC.Plugin.PrinterAbm.Agent.Commons.Abm;
using Selnevel.BRIDEMEX.MC.Plugin.PrinterAbm.DTO.MA;
using Selnevel.BRIDEMEX.MC.Plugin.PrinterDcm.Agent.Commons;
using Selnevel.BRIDEMEX.MC.Plugin.PrinterDcm.DTO.MA;
using Selnevel.BRIDEMEX.MC.Plugin.PrinterPlugin.DTO.MA;
using Selnevel.BRIDEMEX.Protocol.Config.Abm;
using Selnevel.BRIDEMEX.Protocol.Config.Abm.Data;
using Selnevel.BRIDEMEX.Protocol.Config.Common.Data;
using Newtonsoft.Json;
using NLog;
using Device = Selnevel.BRIDEMEX.MC.Plugin.Printer.Agent.Commons.Wls.Device;

namespace Selnevel.BRIDEMEX.MC.Plugin.PrinterAbm.Agent.AddressBookBackup
{
    /// <summary>
    /// Backs up the address books of one device. A NADA_XPT device gives each book named in the task
    /// through its address-book service (Protocol.Config.Abm), with the device's last user name and password or else a
    /// WLS credential; the books go into one zip, an entry per book (source ABM). NCA and NEXUS devices
    /// give their address_book_settings as a DCM export under the task's password (source DCM). The
    /// manager's AbmAddressBookBackupSubtaskHooker stores the result among the device's backups.
    /// </summary>
    public class AbmAddressBookBackupSubTask : SubtaskBase
    {
        private const string ADDRESS_BOOK_SETTINGS = "address_book_settings";

        private static Logger s_logger = LogManager.GetCurrentClassLogger();

        public override SubtaskResult Go(Subtask i_subtask)
        {
            var result = new SubtaskResultDTO();
            var status = SubtaskResult.StatusCode.Failed;
            try
            {
                var info = JsonConvert.DeserializeObject<AddressBookBackupDto>(i_subtask.Contents);
                if (info?.AddressBookNames == null)
                    throw new SubTaskException(SubtaskErrorStr.NoContentErrorStr);
                var device = RouterAPIFacade.GetDevice(Guid.Parse(i_subtask.Target));
                if (device == null)
                    throw new SubTaskException(SubtaskErrorStr.GetDeviceErrorStr);
                var commSettings = ((AbmAddressBookBackupTask)TaskBase).CommSettings;
                var snmpParams = Printer.Agent.Commons.Snmp.Device.GetSnmpParameters(device.DeviceId,
                    DeviceAuthInfoDto.AccessPrivilege.ReadOnly, commSettings.Timeout, commSettings.Retries);
                if (snmpParams == null)
                    throw new SubTaskException(SubtaskErrorStr.NeedSnmpReadPrivilegeErrorStr);
                var address = device.GetAddress();
                var wlsClient = new WlsClientWrapper(address, AbmService.Port(info.DevicePlatform));

                AddressBookBackupResultDto backup;
                if (info.DevicePlatform == DevicePlatform.NADA_XPT)
                    backup = BackupByAbm(device, commSettings, info, address, snmpParams, wlsClient);
                else if (info.DevicePlatform == DevicePlatform.NCA || info.DevicePlatform == DevicePlatform.NEXUS)
                    backup = BackupByDcm(device.DeviceId, info, address, snmpParams, wlsClient);
                else
                    throw new SubTaskException(SubtaskErrorStr.PlatformNotSupportErrorStr);

                result.AddDetail(backup);
                status = SubtaskResult.StatusCode.Success;
            }
            catch (SubTaskException ex)
            {
                result.AddCommonError(SubtaskErrorStatus.Unexpected, ex.Message);
            }
            catch (Exception ex)
            {
                s_logger.Error(ex, "address book backup of {0} failed", i_subtask.Target);
                result.AddCommonError(SubtaskErrorStatus.Unexpected, AbmSubtaskResultError.AbmBackupFailErrorStr);
            }
            return new SubtaskResult
            {
                TaskId = i_subtask.TaskId,
                SubtaskId = i_subtask.SubtaskId,
                Target = i_subtask.Target,
                Status = status,
                Result = result
            };
        }

        private AddressBookBackupResultDto BackupByAbm(DeviceDTO device, CommSettingsDTO commSettings, AddressBookBackupDto info,
            IPAddress address, SnmpParameters snmpParams, WlsClientWrapper wlsClient)
        {
            var control = new AbmControlWrapper();
            if (control.CreateAbmControl(address, snmpParams, true) != AbmResult.OK)
                throw new SubTaskException(AbmSubtaskResultError.CreateAbmControllerErrorStr);
            if (info.NeedCheckDidfStatus && !control.CheckDidfStatus(device, commSettings, snmpParams))
                throw new SubTaskException(AbmSubtaskResultError.EnableAccessToAbkFailErrorStr);

            SecurityToken token = null;
            Tuple<string, string> userPassword = null;
            var last = RouterAPIFacade.GetDeviceCredential(device.DeviceId, "deptid", DeviceAuthInfoDto.AccessPrivilege.ReadWrite)?.AuthData;
            if (!string.IsNullOrEmpty(last))
            {
                var cred = JsonConvert.DeserializeObject<WlsCredentialDto>(last);
                userPassword = new Tuple<string, string>(cred.Username, cred.Password);
            }
            else
            {
                var wlsCredential = Device.GetValidWlsCredential(wlsClient, device.DeviceId, credential =>
                    AbmService.CheckCredentialPermission(wlsClient, credential, address, snmpParams, control.EndPointInfos), "wls");
                if (wlsCredential == null)
                    throw new SubTaskException(SubtaskErrorStr.WlsAuthErrorStr);
                token = AbmService.GetToken(wlsClient, address, wlsCredential, snmpParams, ServiceType.ExportAddressBookService);
            }

            var names = new List<string>();
            using (var zip = new MemoryStream())
            {
                using (var client = new AbmClientWrapper(address.ToString(), control.EndPointInfos, token, userPassword, wlsClient))
                using (var archive = new ZipArchive(zip, ZipArchiveMode.Create, true))
                {
                    foreach (var book in info.AddressBookNames)
                    {
                        var data = AbmService.AbmRetryExport(client.AbmClient, (TargetDatabaseType)(int)book);
                        using (var entry = archive.CreateEntry(book.ToString()).Open())
                        {
                            entry.Write(data.AddressBookFileData, 0, data.AddressBookFileData.Length);
                        }
                        names.Add(book.ToString());
                    }
                }
                return new AddressBookBackupResultDto { Content = zip.ToArray(), AddressBookNames = names, Source = DataFrom.ABM };
            }
        }

        private AddressBookBackupResultDto BackupByDcm(Guid deviceId, AddressBookBackupDto info, IPAddress address,
            SnmpParameters snmpParams, WlsClientWrapper wlsClient)
        {
            var control = new DcmControlWrapper();
            if (control.CreateDcmControl(address, snmpParams, true) != Selnevel.BRIDEMEX.Protocol.Config.Dcm.DcmResult.OK)
                throw new SubTaskException(DcmSubtaskResultError.CreateDcmControllerErrorStr);
            var wlsCredential = Device.GetValidWlsCredential(wlsClient, deviceId, credential =>
                DcmService.CheckCredentialPermission(wlsClient, credential, control.EndPointInfo,
                info.DevicePlatform, control.DcmControl.GetWlsEndPoint()), "wls");
            if (wlsCredential == null)
                throw new SubTaskException(SubtaskErrorStr.WlsAuthErrorStr);
            var token = DcmService.GetToken(wlsClient, address, wlsCredential, snmpParams);
            var folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            try
            {
                using (var client = new DcmClientWrapper(info.DevicePlatform, control.EndPointInfo, token,
                    Device.WlsCredentialToDto(wlsCredential), wlsClient))
                {
                    var commands = client.SupportDcmCommands.Where(c => c == ADDRESS_BOOK_SETTINGS).ToList();
                    if (commands.Count == 0)
                        throw new SubTaskException(SubtaskErrorStr.DeviceNotSupportErrorStr);
                    var file = Path.Combine(folder, "export.dcm");
                    DcmService.DownloadDcmFile(client, commands, info._Password, file, new List<string>()).Wait();
                    return new AddressBookBackupResultDto
                    {
                        Content = File.ReadAllBytes(file),
                        AddressBookNames = info.AddressBookNames.Select(n => n.ToString()).ToList(),
                        Source = DataFrom.DCM
                    };
                }
            }
            finally
            {
                DcmService.CancelToken(wlsClient, token);
                Directory.Delete(folder, true);
            }
        }
    }
}
