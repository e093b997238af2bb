/*
 * Runs a scheduled report task in the background. It records a running task instance, builds the
 * report through the implementation named by the task's owner class, writes it into a new
 * temporary folder, mails that folder's files and then deletes the folder. Failures in the mail,
 * report, file and send steps end the instance as COMPLETED_FAILED through EndTaskInstance and
 * return early; a full run ends it as COMPLETED. Each step that touches task control opens its own
 * TaskControlProvider.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Selnevel.BRIDEMEX.MC.Commons;
using Selnevel.BRIDEMEX.MC.Commons.ConfigProvider;
using Selnevel.BRIDEMEX.MC.Commons.G10NUtils;
using Selnevel.BRIDEMEX.MC.Commons.ReflectionUtils;
using Selnevel.BRIDEMEX.MC.DTO.MA;
using Selnevel.BRIDEMEX.MC.ManagerCore.Region;
using Selnevel.BRIDEMEX.MC.Manager.Mail;
using Selnevel.BRIDEMEX.MC.Manager.Mail.Model;
using Selnevel.BRIDEMEX.MC.Manager.Notice.Destination;
using Selnevel.BRIDEMEX.MC.Manager.TableUtils;
using Selnevel.BRIDEMEX.MC.TaskControl;
using Selnevel.BRIDEMEX.MC.TaskControl.Model;
using Newtonsoft.Json;
using NLog;

namespace Selnevel.BRIDEMEX.MC.Tasks.Report
{
    /// <summary>
    /// Task runner.
    /// </summary>
    public class ReportTaskRunner : TaskRunner
    {
        /// <summary>
        /// Postfix of ReportTaskClass.
        /// </summary>
        private const string PostfixReportTaskReport = "ReportTaskReport";

        /// <summary>
        /// Module logger.
        /// </summary>
        private static Logger s_logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Extensibility point dictionary, key = ReportTaskClass, value = implement.
        /// </summary>
        private static NamedInstanceFactory<ReportTaskReportBase> s_factory = new NamedInstanceFactory<ReportTaskReportBase>(PostfixReportTaskReport);

        /// <summary>
        /// Report任务执行操作，异步进行
        /// </summary>
        /// <param name="i_task">任务</param>
        public override void GoAsync(ScheduledTask i_task)
        {
            // Go runs on a task started through the default task factory, so GoAsync returns
            // without waiting for the report run.
            System.Threading.Tasks.Task.Factory.StartNew(() =>
            {
                this.Go(i_task);
            });
        }

        /// <summary>
        /// Execute specified task
        /// </summary>
        /// <param name="i_task">Task that want to execute</param>
        private void Go(ScheduledTask i_task)
        {
            // These are assigned in the try below and used by the later steps; the try has no
            // catch, so an exception there leaves Go after the finally disposes the provider.
            TaskInstance taskInstance;
            string regionsStr;
            IEnumerable<Guid> regions;
            var taskControlProvider = new TaskControlProvider();
            try
            {
                // The region ids stored for the task become the instance's region string here and,
                // when the task is not AnyRegion, the RegionIds handed to the report.
                regions = taskControlProvider.GetTaskRegionIds(i_task.TaskId);
                regionsStr = RegionUtils.GetRegionsStr(regions, i_task.AnyRegion);
                taskInstance = i_task.CreateTaskInstance(regionsStr);
                // The instance is stored as RUNNING before any report work, and EndTaskInstance
                // later records its final status under the same InstanceId.
                taskInstance.Status = SubtaskInstanceDTO.TaskStatus.RUNNING;
                taskControlProvider.AddTaskInstance(taskInstance);
            }
            finally
            {
                if (taskControlProvider != null)
                {
                    taskControlProvider.Dispose();
                }
            }

            // Load settings of report task
            var contents = JsonConvert.DeserializeObject<ReportTaskDto>(i_task.Contents);
            // MailDestination is itself a JSON string inside the task contents, so it is
            // deserialized a second time. It supplies the recipients, the priority and the
            // language used for the report name and the mail body.
            var destination = JsonConvert.DeserializeObject<MailDestination>(contents.MailDestination);

            using (var sender = new MailSender())
            {
                // Without a mail client the instance ends as failed before any report is built or
                // any file is written.
                if (sender.Client == null)
                {
                    EndTaskInstance(i_task, taskInstance, SubtaskInstanceDTO.TaskStatus.COMPLETED_FAILED, "base:tasks.report.result.error.nomailserver", "can not start task since mail server is not setted");
                    s_logger.Error("No mail server.");
                    return;
                }

                string taskName, folderPath;
                MemoryStream stream;
                MailNotification mail;

                try
                {
                    // The factory, created with the postfix ReportTaskReport, returns the
                    // implementation for contents.OwnerClass; the implementations here are named
                    // AuditLog, Counter, Device and Status followed by that postfix.
                    ReportTaskReportBase report = s_factory.Create(contents.OwnerClass);

                    taskName = report.GetName(destination.LanguageName);

                    var settingsJson = contents.Settings;
                    // RegionIds is empty for an AnyRegion task; the region-aware reports check
                    // AnyRegion first and serialize a one-element Guid.Empty array instead of the
                    // ids.
                    var commonSettings = new CommonSettings
                    {
                        Format = contents.Format,
                        Language = destination.LanguageName,
                        AnyRegion = i_task.AnyRegion,
                        RegionIds = !i_task.AnyRegion ? regions : Array.Empty<Guid>()
                    };
                    stream = report.CreateReport(settingsJson, commonSettings);
                }
                catch
                {
                    // Any exception from the factory lookup, the naming or the report creation
                    // ends up here; only the owner class goes into the error message.
                    EndTaskInstance(i_task, taskInstance, SubtaskInstanceDTO.TaskStatus.COMPLETED_FAILED, ScheduleTaskRunner.ScheduleTaskErrMsg.Others, "task failed when creating report data stream for " + contents.OwnerClass);
                    return;
                }

                // A new GUID subfolder under app_data/report in the current directory keeps each
                // run's attachment apart, which matters because every file in the folder is
                // attached and the whole folder is deleted after sending.
                folderPath = Path.Combine(Directory.GetCurrentDirectory(), "app_data", "report", Guid.NewGuid().ToString());

                try
                {
                    if (!Directory.Exists(folderPath))
                    {
                        Directory.CreateDirectory(folderPath);
                    }

                    // Example: owner class Counter gives Report_Counter plus the suffix
                    // TableExportResult maps from the format. ToArray copies the whole stream
                    // whatever its position is.
                    File.WriteAllBytes(Path.Combine(folderPath, "Report_" + contents.OwnerClass + ConvertFileFormatToFileSuffix(contents.Format)), stream.ToArray());
                }
                catch (Exception)
                {
                    EndTaskInstance(i_task, taskInstance, SubtaskInstanceDTO.TaskStatus.COMPLETED_FAILED, ScheduleTaskRunner.ScheduleTaskErrMsg.Others, "task failed since file I/O error when create temporary file for mail attachment.");
                    return;
                }

                // The mail carries the folder rather than file paths; SendMailWithAttachment lists
                // the folder's files when it sends.
                mail = CreateMailNotifiaction(taskName, destination, contents.Subject, folderPath);

                // False covers both a failed send and a failed search of the temporary folder.
                if (!SendMailWithAttachment(sender, mail, i_task, taskInstance))
                {
                    EndTaskInstance(i_task, taskInstance, SubtaskInstanceDTO.TaskStatus.COMPLETED_FAILED, "base:tasks.report.result.error.sendmail", "error occur when send mail");
                    return;
                }

                // The success call passes null for both the result id and the log text.
                EndTaskInstance(i_task, taskInstance, SubtaskInstanceDTO.TaskStatus.COMPLETED, null, null);
            }
        }

        private static string ConvertFileFormatToFileSuffix(string fileFormat)
        {
            return TableExportResult.ConvertFileFormatToFileSuffix(fileFormat);
        }

        /// <summary>
        /// Create MailNoticiation instance.
        /// </summary>
        /// <param name="name">Name of task.</param>
        /// <param name="mailSettings">Settings of mail trigger.</param>
        /// <param name="subject">Subject of mail.</param>
        /// <param name="folderPath">Path of temporary folder for storage attachment.</param>
        /// <returns>MailNotification instance.</returns>
        private static MailNotification CreateMailNotifiaction(string name, MailDestination mailSettings, string subject, string folderPath)
        {
            var provider = new JsonConfigProvider();
            // A missing productName config falls back to a fixed display name. It fills the first
            // placeholder of the localized body, and the task's report name fills the second.
            var productName = provider.GetConfig("productName") ?? "Enterprise Management Console";
            // The subject comes from the task contents, not from the localized report name; Tag
            // and Category share the same constant string.
            return new MailNotification()
            {
                To = mailSettings.Tos,
                Cc = mailSettings.Ccs,
                Subject = subject,
                Body = string.Format(L10N.X("base", "tasks.report.mail.body", mailSettings.LanguageName), productName, name),
                Priority = mailSettings.Priority,
                Tag = "RENRILIO",
                Category = "RENRILIO",
                AttachmentFolders = new List<string>() { folderPath }
            };
        }

        /// <summary>
        /// Send mail with attachment.
        /// </summary>
        /// <param name="mailSender">Mail sender.</param>
        /// <param name="mail">MailNotification instance.</param>
        /// <param name="task">Task that want to send mail.</param>
        /// <returns>If task successfully send mail, return true, otherwise return false.</returns>
        private static bool SendMailWithAttachment(MailSender mailSender, MailNotification mail, ScheduledTask task, TaskInstance taskInstance)
        {
            // Starts false, so a null mail or a failed file search returns false.
            bool result = false;

            if (mail != null)
            {
                ICollection<string> files;
                try
                {
                    // A missing or unreadable folder makes Directory.GetFiles throw; the instance
                    // is then ended as failed here and false is returned.
                    files = FindAllFiles(mail.AttachmentFolders);
                }
                catch (Exception)
                {
                    EndTaskInstance(task, taskInstance, SubtaskInstanceDTO.TaskStatus.COMPLETED_FAILED, ScheduleTaskRunner.ScheduleTaskErrMsg.Others, "error occur when search files in temporary folder");
                    return result;
                }

                // The result of Send is kept, and the folders are deleted whatever that result is.
                result = mailSender.Send(mail.To, mail.Cc, mail.Subject, mail.Body, files, mail.Priority);
                try
                {
                    DeleteFolders(mail.AttachmentFolders);
                }
                catch (Exception)
                {
                    // A folder left behind only causes a warning; the send result still decides
                    // the return value.
                    s_logger.Warn("failed to delete temporary folder for mail attachment : scheduledTask={0}", task.TaskId);
                }
                
            }

            return result;
        }

        /// <summary>
        /// Execute end function of task instance.
        /// </summary>
        /// <param name="task">ScheduledTask.</param>
        /// <param name="taskInstance">TaskInstance.</param>
        /// <param name="status">Status of task after end.</param>
        /// <param name="result">Result ID in Resource file</param>
        /// <param name="errorLog">Error log(English).</param>
        private static void EndTaskInstance(ScheduledTask task, TaskInstance taskInstance, SubtaskInstanceDTO.TaskStatus status, string result, string errorLog)
        {
            // A new provider is opened for each call and disposed after the end is recorded, so
            // this works from any step of Go.
            using (TaskControlProvider provider = new TaskControlProvider())
            {
                // The result is a resource id such as base:tasks.report.result.error.sendmail or a
                // ScheduleTaskErrMsg value, and null on success.
                provider.TaskEnded(taskInstance.InstanceId, status, result);
                s_logger.Error(errorLog + " : scheduledTask={0}", task.TaskId);
                s_logger.Info("end metercapture task: {0}", task.TaskId);
            }
        }

        /// <summary>
        /// Find all files under designated folder collection.
        /// </summary>
        /// <param name="folderList">Collection of source folder.</param>
        /// <returns>File paths.</returns>
        private static ICollection<string> FindAllFiles(ICollection<string> folderList)
        {
            List<string> files = new List<string>();
            foreach (var folder in folderList)
            {
                // Directory.GetFiles without a search option returns only files directly in the
                // folder, not in subfolders; files are gathered in folder order.
                foreach (var fileSrc in Directory.GetFiles(folder))
                {
                    files.Add(fileSrc);
                }
            }

            return files;
        }

        /// <summary>
        /// Delete designated folders.
        /// </summary>
        /// <param name="folderList">Collection of source folder.</param>
        private static void DeleteFolders(ICollection<string> folderList)
        {
            // Folders that no longer exist are skipped; the others are deleted recursively
            // together with their contents.
            foreach (var folder in folderList.Where(f => Directory.Exists(f)))
            {
                Directory.Delete(folder, true);
            }
        }
    }
}
