/*
 * Turns a finished device-configuration backup subtask into a stored backup file and a compact
 * result. Hook obtains the backup payload from the subtask and reduces the requested command list
 * with DeleteMultiCommands. BackupDcmData then saves the content bytes through the backup storage
 * provider, with the command list attached as JSON. The subtask's Result is replaced by a new
 * result DTO that holds either a save error or the saved command list.
 */
using Selnevel.BRIDEMEX.MC.DTO.MA;
using Selnevel.BRIDEMEX.MC.Node.Storage;
using Selnevel.BRIDEMEX.MC.Plugin.PrinterDcm.Commons.DcmXmlData;
using Selnevel.BRIDEMEX.MC.Plugin.PrinterDcm.DTO.MA.DcmDeviceConfigurationBackup;
using Selnevel.BRIDEMEX.MC.Plugin.PrinterDcm.Manager.Model;
using Selnevel.BRIDEMEX.MC.Plugin.PrinterPlugin.DTO.MA;
using Selnevel.BRIDEMEX.MC.TaskControl;
using Selnevel.BRIDEMEX.MC.Tasks.SubtaskResultExtension;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Selnevel.BRIDEMEX.MC.Plugin.PrinterDcm.Manager.DeviceConfigurationBackup
{
    /// <summary>
    /// hooker for dcm product(printer/mfp/label) device configuration backup task
    /// </summary>
    public class DcmDeviceConfigurationBackupSubtaskHooker : SubtaskHooker
    {
        private static NLog.Logger s_logger = NLog.LogManager.GetCurrentClassLogger();
        private const string BACK_DCM_TYPE = "dcm";

        /// <inheritdoc />
        public override SubtaskInstanceDTO Hook(SubtaskInstanceDTO i_in)
        {
            // The null-conditional chain lets a null subtask be logged as "null" before the null
            // return below.
            s_logger.Debug("DcmDeviceConfigurationBackupSubtaskHooker process device {0}",i_in?.DeviceId.ToString()?? "null");
            if (i_in == null)
                return null;

            var detail = SubtaskResultSerializer.Serialize<DcmBackupResultDto>(i_in);
            if (detail == null || detail.Content == null)
            {
                // Subtasks in any other status with no payload are handed back unchanged without a
                // warning.
                if (i_in.Status == SubtaskInstanceDTO.TaskStatus.COMPLETED)
                {
                    s_logger.Warn("null result or content in dcm backup subtask result");
                }
                return i_in;
            }

            var newResultDto = new SubtaskResultDTO();
            // The reduced list is written back into detail, so the stored metadata and the
            // returned result both use the grouped names.
            detail.BackupSetting.DcmCommands = DeleteMultiCommands(detail.BackupSetting.DcmCommands);
            var backupDcmInfo = BackupDcmData(i_in.DeviceId, detail);
            if (backupDcmInfo == null)
            {
                newResultDto.Errors.Add(new ErrorResultDTO { Status = "Unexpected", Description = SubtaskErrorStr.SaveStorageErrorStr });
            }
            else
            {
                newResultDto.Detail = JsonConvert.SerializeObject(backupDcmInfo);
            }


            // The original Result is overwritten and the raw backup content is not carried into
            // the new result.
            i_in.Result = JsonConvert.SerializeObject(newResultDto);
            return i_in;
        }

        /// <summary>
        /// save backup data file as dcm file type and returns backup info
        /// </summary>
        /// <param name="deviceId">target device</param>
        /// <param name="detail">backup content</param>
        /// <returns>backup file info</returns>
        private DcmBackupSubtaskResultDto BackupDcmData(Guid deviceId, DcmBackupResultDto detail)
        {
            using (var storageProvider = new BackupStorageProvider())
            {
                using (var FileStream = new MemoryStream(detail.Content))
                {
                    s_logger.Info("Backup DcmCommands: {0}", detail.BackupSetting.DcmCommands.ToString());
                    try
                    {
                        // The command list is stored as JSON next to the content stream under the
                        // "dcm" type with a fixed file name.
                        var cOverlayFormInfo = storageProvider.Save(deviceId, BACK_DCM_TYPE, JsonConvert.SerializeObject(detail.BackupSetting.DcmCommands), FileStream, "ManagedBackupFile.dcm");
                        // A null return from Save is treated like a failure, and a success result
                        // carries only the commands, not the storage info.
                        return cOverlayFormInfo != null ? new DcmBackupSubtaskResultDto { Commands = detail.BackupSetting.DcmCommands } : null;
                    }
                    catch
                    {
                        // Any exception during save becomes null, which Hook reports as
                        // SaveStorageErrorStr.
                        return null;
                    }
                }
            }
        }

        /// <summary>
        /// inverse lookup the command combinations
        /// e.g ["TotalCounterLevel1", "TotalCounterLevel2"] --> ["TotalCounter"]
        /// ["ttt1", "ttt2"] --> ["ttt1", "ttt2"]
        /// </summary>
        private List<String> DeleteMultiCommands(ICollection<string> commands)
        {
            var result = new List<string>();
            var dic = new Dictionary<string, string[]>();
            try
            {
                // If the config file is missing or unreadable, dic stays empty and every command
                // passes through as is, with duplicates dropped.
                dic = JsonConvert.DeserializeObject<DcmCommandConfig>(System.IO.File.ReadAllText(System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "resource", "dcm_commands.json"))).Integrations.ToDictionary(x => x.Key, x => x.Value);
            }
            catch
            {
                //do nothing
            }

            foreach (var command in commands)
            {
                // On no match FirstOrDefault yields a default pair whose Key is null, so the
                // command falls to the else branch; with Integrations {"TotalCounter":
                // ["TotalCounterLevel1","TotalCounterLevel2"]} both level names map to
                // "TotalCounter".
                var key = dic.FirstOrDefault(x => x.Value.Contains(command)).Key;
                if (!String.IsNullOrEmpty(key))
                {
                    // Several member commands of one group collapse into a single entry, kept at
                    // the position of the first one seen.
                    if (!result.Contains(key))
                    {
                        result.Add(key);
                    }
                }
                else if (!result.Contains(command))
                {
                    result.Add(command);
                }
            }

            return result;
        }
    }
}
