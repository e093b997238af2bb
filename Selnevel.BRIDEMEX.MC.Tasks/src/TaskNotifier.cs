/*
 * Builds the notification mail for a finished task instance. The recipients and language come from
 * the NotifyAddresses JSON, and the instance status picks a subject text only when its bit is set
 * in NotifyConditions. Subject and body are filled from localized templates. For device-target
 * tasks, the subtask log can be exported into a new temporary folder that is handed over as an
 * attachment folder.
 */
using Selnevel.BRIDEMEX.MC.DTO.MA;
using Selnevel.BRIDEMEX.MC.Manager.Mail.Model;
using Selnevel.BRIDEMEX.MC.Manager.Notice.Destination;
using Selnevel.BRIDEMEX.MC.TaskControl;
using Selnevel.BRIDEMEX.MC.TaskControl.Model;
using Newtonsoft.Json;
using Selnevel.BRIDEMEX.MC.Commons.G10NUtils;
using Selnevel.BRIDEMEX.MC.Node;
using Selnevel.BRIDEMEX.MC.Manager.TableUtils;
using Selnevel.BRIDEMEX.MC.Commons.DbUtils;
using System.IO;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Selnevel.BRIDEMEX.MC.Tasks
{
    public class TaskNotifier : ITaskNotifier
    {
        /// <summary>
        /// Returns null when the status is not one of the four final states handled below, or when
        /// that state's bit is clear.
        /// </summary>
        public MailNotification CreateMailNotifiaction(
            TaskInstance taskInstance)
        {
            var info = JsonConvert.DeserializeObject<MailDestination>(
                taskInstance.NotifyAddresses);
            var language = info.LanguageName;

            var conditionText = string.Empty;
            // Bits map to states as 0x1 failed, 0x2 canceled, 0x4 timeout and 0x8 completed; with
            // NotifyConditions 0x9, COMPLETED and COMPLETED_FAILED send mail and CANCELED does
            // not.
            switch (taskInstance.Status)
            {
                case SubtaskInstanceDTO.TaskStatus.COMPLETED:
                    if ((taskInstance.NotifyConditions & 0x00000008) != 0)
                        conditionText = L10N.X("base", "taskresult.notify.subject.success", language);
                    break;
                case SubtaskInstanceDTO.TaskStatus.COMPLETED_FAILED:
                    if ((taskInstance.NotifyConditions & 0x00000001) != 0)
                        conditionText = L10N.X("base", "taskresult.notify.subject.error", language);
                    break;
                case SubtaskInstanceDTO.TaskStatus.CANCELED:
                    if ((taskInstance.NotifyConditions & 0x00000002) != 0)
                        conditionText = L10N.X("base", "taskresult.notify.subject.cancel", language);
                    break;
                case SubtaskInstanceDTO.TaskStatus.TIMEOUT:
                    if ((taskInstance.NotifyConditions & 0x00000004) != 0)
                        conditionText = L10N.X("base", "taskresult.notify.subject.timeout", language);
                    break;
                default:
                    return null; ;
            }

            if (string.IsNullOrEmpty(conditionText))
            {
                return null;
            }
            // The subject template gets the task name and the condition text as its first two
            // arguments.
            var subject = string.Format(
                L10N.X("base", "taskresult.notify.subject", language),
                taskInstance.Name,
                conditionText);
            // Links to the instance's log page under the site URL.
            var taskInstanceUrl = SiteHelper.GetSiteUrl() + $"tasklog/logs/{taskInstance.InstanceId}";
            // Body arguments in order are: name, localized task type for the owner class (null if
            // none), target, status, created time, ended time (null while unset) and link; the
            // times use the "u" sortable format.
            var body = string.Format(L10N.X("base", "taskresult.notify.message.task", language),
                taskInstance.Name,
                TaskControlProvider.GetL10NTaskNames(language).FirstOrDefault(x => x.Key == taskInstance.OwnerClass).Value,
                L10N.X("base", "tasklog.target." + taskInstance.Target, language),
                L10N.X("base", "tasklog.status." + taskInstance.Status, language),
                taskInstance.CreatedDate.ToString("u"),
                taskInstance.EndedDate?.ToString("u"),
                taskInstanceUrl);

            List<string> folders = new List<string>();
            // The subtask log is exported sorted by DeviceName in NotifyAttachFormat, and the
            // suffix for that format names the file.
            if (taskInstance.Target == ScheduledTask.TaskTarget.Device && taskInstance.NotifyAttachSubtaskLog)
            {
                var taskTable = TableSettingsFactory.CreateTableSettings(
                    "SubTaskLogDeviceReport", language, "", new[] { $"{taskInstance.InstanceId}" });

                TableExportResult result = taskTable.DataSourceSettings.ExportFrom(
                    new Query(null, new Sort("DeviceName", true)),
                    TableExportResult.ConvertFileFormatToExportAs(taskInstance.NotifyAttachFormat));

                // A new GUID-named folder under app_data/tasklog keeps each notification's file
                // apart, and the mail gets the folder rather than the file path.
                var tempFileFolder = Path.Combine(
                    Directory.GetCurrentDirectory(), "app_data", "tasklog", Guid.NewGuid().ToString());

                // If writing fails the folder is not added, so the mail is still built, without
                // the attachment.
                try
                {
                    if (!Directory.Exists(tempFileFolder))
                    {
                        Directory.CreateDirectory(tempFileFolder);
                    }

                    File.WriteAllBytes(Path.Combine(tempFileFolder, "SubtaskLog" +
                        TableExportResult.ConvertFileFormatToFileSuffix(taskInstance.NotifyAttachFormat)),
                            result.Stream.ToArray());
                    folders.Add(tempFileFolder);
                }
                catch
                {
                    // if the file is locked, ignore it.
                    // don't want make system crash due to created file failed.
                }
            }
            // Priority falls back to Normal when the destination gives none.
            return new MailNotification
            {
                To = info?.Tos,
                Cc = info?.Ccs,
                Subject = subject,
                Body = body,
                Priority = info?.Priority ?? System.Net.Mail.MailPriority.Normal,
                Tag = "RENRILIO",
                Category = "RENRILIO",
                AttachmentFolders = folders
            };
        }
    }
}
