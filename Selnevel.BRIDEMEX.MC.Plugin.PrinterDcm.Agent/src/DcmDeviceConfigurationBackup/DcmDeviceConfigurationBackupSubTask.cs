/*
 * Backs up one device's DCM configuration. Execute downloads the DCM file through the base class
 * with no preset command list, then checks that supported commands came back and that the file
 * exists. On success it returns a copy of the subtask content carrying the file bytes, a UTC
 * timestamp and the commands actually used. The downloaded file is deleted in a finally block
 * whatever the outcome.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Selnevel.BRIDEMEX.MC.Agent.Task;
using Selnevel.BRIDEMEX.MC.DTO.MA;
using Selnevel.BRIDEMEX.MC.Plugin.Printer.Agent.Commons.Wls;
using Selnevel.BRIDEMEX.MC.Plugin.PrinterDcm.Agent.Commons;
using Selnevel.BRIDEMEX.MC.Plugin.PrinterDcm.DTO.MA;
using Selnevel.BRIDEMEX.MC.Plugin.PrinterDcm.DTO.MA.DcmDeviceConfigurationBackup;
using Selnevel.BRIDEMEX.MC.Plugin.PrinterPlugin.DTO.MA;
using Newtonsoft.Json;
using System.Linq;

namespace Selnevel.BRIDEMEX.MC.Plugin.PrinterDcm.Agent.DcmDeviceConfigurationBackup
{
    public class DcmDeviceConfigurationBackupSubTask : DcmSubTaskBase<DcmBackupResultDto>
    {
        protected override CommSettingsDTO GetCommSettings()
        {
            return (TaskBase as DcmDeviceConfigurationBackupTask).CommSettings;
        }

        protected override DevicePlatform GetDevicePlatform()
        {
            return Content.Platform;
        }

        protected override string GetPassword()
        {
            return Content.BackupSetting._Password;
        }

        protected override long GetCommandCategory()
        {
            // Backups apply no category mask; the command list comes from GetTargetCommands
            // instead.
            return 0;
        }

        protected override List<string> GetTargetCommands()
        {
            return Content.BackupSetting.DcmCommands;
        }

        /// <summary>
        /// Timer handler that posts a COMPLETED status under the backup hook name, with no payload.
        /// </summary>
        protected override void SendResults(object sender, System.Timers.ElapsedEventArgs e)
        {
            RouterAPIFacade.PostSubtaskResult("DcmDeviceConfigurationBackup",
                Guid.Parse(DcmSubtask.TaskId),
                Guid.Parse(DcmSubtask.Target),
                null,
                SubtaskInstanceDTO.TaskStatus.COMPLETED,
                null,
                IsDirect);
        }

        protected override SubtaskResult Execute()
        {
            // Starts with an empty path so that the finally block has nothing to delete if the
            // download throws.
            Tuple<string, List<string>> dcmfileInfo = new Tuple<string, List<string>>(string.Empty, new List<string>());
            try
            {
                dcmfileInfo = DownloadDcmFile(null);
                return Execute(dcmfileInfo);
            }
            finally
            {
                if (!string.IsNullOrEmpty(dcmfileInfo.Item1))
                {
                    if (File.Exists(dcmfileInfo.Item1))
                    {
                        File.Delete(dcmfileInfo.Item1);
                    }
                }
            }
        }

        private SubtaskResult Execute(Tuple<string, List<string>> dcmfileInfo)
        {
            SubtaskResultDTO resultdto = new SubtaskResultDTO();
            // The command list is checked before the file, so a device with no supported commands
            // reports that error even if a file was downloaded.
            if (!dcmfileInfo.Item2.Any())
            {
                resultdto.AddCommonError(SubtaskErrorStatus.Unexpected, DcmSubtaskResultError.BackUpNoSupportCommandErrorStr);
                return CreateResult(SubtaskResult.StatusCode.Failed, resultdto);
            }

            if (string.IsNullOrEmpty(dcmfileInfo.Item1) || !File.Exists(dcmfileInfo.Item1))
            {
                s_logger.Warn("Could not download DCM file from device.");
                resultdto.AddCommonError(SubtaskErrorStatus.Unexpected, DcmSubtaskResultError.DcmBackUpFailErrorStr);
                return CreateResult(SubtaskResult.StatusCode.Failed, resultdto);
            }

            // Re-reads the subtask contents rather than reusing Content, then replaces the command
            // list with the one the download returned.
            var backupResult = JsonConvert.DeserializeObject<DcmBackupResultDto>(DcmSubtask.Contents);
            backupResult.Content = File.ReadAllBytes(dcmfileInfo.Item1);
            backupResult.UpdateDate = DateTime.UtcNow;
            backupResult.BackupSetting.DcmCommands = dcmfileInfo.Item2;
            resultdto.AddDetail(backupResult);
            return CreateResult(SubtaskResult.StatusCode.Success, resultdto);
        }

        private SubtaskResult CreateResult(SubtaskResult.StatusCode status, object resultObj)
        {
            return new SubtaskResult
            {
                TaskId = DcmSubtask.TaskId,
                SubtaskId = DcmSubtask.SubtaskId,
                Target = DcmSubtask.Target,
                Status = status,
                Result = resultObj
            };
        }
    }
}
