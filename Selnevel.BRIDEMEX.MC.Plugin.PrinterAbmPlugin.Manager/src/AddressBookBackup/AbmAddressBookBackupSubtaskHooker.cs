/*
 * Post-processes a finished address-book backup subtask. Hook pulls the backup detail out of the
 * subtask instance, and BackupAddressBooks writes its content to backup storage under the "abm"
 * type. Hook then replaces the instance's Result with JSON of a SubtaskResultDTO. On success, that
 * result's Detail holds the backed-up address-book names; on a storage failure it holds one error
 * with status "Unexpected" instead. An instance without a readable detail is passed through
 * untouched.
 */
using System;
using System.IO;
using Selnevel.BRIDEMEX.MC.Plugin.PrinterAbm.DTO.MA;
using Selnevel.BRIDEMEX.MC.TaskControl;
using Selnevel.BRIDEMEX.MC.Tasks.SubtaskResultExtension;
using NLog;
using Selnevel.BRIDEMEX.MC.DTO.MA;
using Selnevel.BRIDEMEX.MC.Node.Storage;
using Selnevel.BRIDEMEX.MC.Plugin.PrinterPlugin.DTO.MA;
using Newtonsoft.Json;

namespace Selnevel.BRIDEMEX.MC.Plugin.PrinterAbmPlugin.Manager.AddressBookBackup
{
    /// <summary>
    /// ABM Backup结果过滤
    /// </summary>
    public class AbmAddressBookBackupSubtaskHooker : SubtaskHooker
    {
        private static Logger s_logger = LogManager.GetCurrentClassLogger();
        /// <summary>
        /// Backup Abm相对保存目录
        /// </summary>
        private const string BACK_ABM_TYPE = "abm";
        /// <summary>
        /// 过滤AbmBackup的结果
        /// </summary>
        /// <param name="i_in">未过滤的Instance</param>
        /// <returns>过滤后的Instance</returns>    
        public override SubtaskInstanceDTO Hook(SubtaskInstanceDTO i_in)
        {
            // When no instance is given, the null-conditional chain yields null and the log shows
            // "null" instead of throwing.
            s_logger.Debug("AbmAddressBookBackupSubtaskHooker {0}", i_in?.DeviceId.ToString() ?? "null");
            if (i_in == null)
            {
                return null;
            }

            var detail = SubtaskResultSerializer.Serialize<AddressBookBackupResultDto>(i_in);
            if (detail == null)
            {
                // There is nothing to back up, so the instance keeps its original Result.
                return i_in;
            }

            var result = new SubtaskResultDTO();
            var backupResult = BackupAddressBooks(i_in.DeviceId, detail);
            if (backupResult == null)
            {
                result.Errors.Add(new ErrorResultDTO
                {
                    Status = "Unexpected",
                    Description = SubtaskErrorStr.SaveStorageErrorStr
                });
            }
            else
            {
                result.Detail = JsonConvert.SerializeObject(backupResult);
            }

            // The original Result is overwritten whether the save succeeded or failed.
            i_in.Result = JsonConvert.SerializeObject(result);
            return i_in;
        }

        /// <summary>
        /// 更新AbmBackup结果
        /// </summary>
        /// <param name="deviceId">设备ID</param>
        /// <param name="detail">备份的内容</param>
        private AbmBackupSubtaskResultDto BackupAddressBooks(Guid deviceId, AddressBookBackupResultDto detail)
        {
            using (BackupStorageProvider storage = new BackupStorageProvider())
            {
                Stream stream = new MemoryStream(detail.Content);
                string addressBookNameJson = Newtonsoft.Json.JsonConvert.SerializeObject(detail.AddressBookNames);
                // Content from the ABM source is stored as a zip; content from every other source
                // is stored as a dcm file.
                string fileName = detail.Source == DataFrom.ABM ? "ManagedBackupFile.zip"
                                                            : "ManagedBackupFile.dcm";

                try
                {
                    // A null from Save and any exception both collapse to null, which Hook reports
                    // as the storage error.
                    return storage.Save(deviceId, BACK_ABM_TYPE, addressBookNameJson, stream, fileName) == null
                  ? null
                  : new AbmBackupSubtaskResultDto { AddressBookNames = detail.AddressBookNames };
                }
                catch
                {
                    return null;
                }
            }
        }
    }
}
