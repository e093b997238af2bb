/*
 * Runs a meter capture task in the background and mails the result. It first records a task
 * instance, then checks three things in order: a mail client exists, managed target devices
 * remain, and the task contents parse into mail settings and file-format settings. It then runs
 * two table exports. The first, as CSV, lists which target devices have counter data. The second,
 * in the chosen format, is written to a temporary folder and mailed as the attachment. After
 * mailing, each target device gets a subtask marked completed or failed by whether the CSV lists
 * it. The instance ends failed if any device is missing. Every early exit records its status
 * through EndTaskInstance.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Selnevel.BRIDEMEX.MC.Commons.ConfigProvider;
using Selnevel.BRIDEMEX.MC.Commons.DbUtils;
using Selnevel.BRIDEMEX.MC.Commons.G10NUtils;
using Selnevel.BRIDEMEX.MC.DTO.MA;
using Selnevel.BRIDEMEX.MC.Manager.Mail;
using Selnevel.BRIDEMEX.MC.Manager.Mail.Model;
using Selnevel.BRIDEMEX.MC.Manager.Notice.Destination;
using Selnevel.BRIDEMEX.MC.Manager.TableUtils;
using Selnevel.BRIDEMEX.MC.Node;
using Selnevel.BRIDEMEX.MC.Node.Model;
using Selnevel.BRIDEMEX.MC.Tasks;
using Selnevel.BRIDEMEX.MC.TaskControl;
using Selnevel.BRIDEMEX.MC.TaskControl.Model;
using NLog;
using Newtonsoft.Json;
using Selnevel.BRIDEMEX.MC.ManagerCore.Region;

namespace Selnevel.BRIDEMEX.MC.Plugin.PrinterPlugin.Manager.MeterCapture
{
    /// <summary>
    /// Task runner bound to the "MeterCapture" owner class; GoAsync dispatches and Go does all the
    /// work on one shared TaskControlProvider.
    /// </summary>
    public class MeterCaptureTaskRunner : TaskRunner
    {
        #region constants and readonly fields

        private static Logger s_logger = NLog.LogManager.GetCurrentClassLogger();
        /// <summary>
        /// Path segments under the current directory; each run's attachment goes into
        /// app_data/mail/&lt;new guid&gt;.
        /// </summary>
        private static readonly string[] TmpFolder = { "app_data", "mail" };

        #endregion constants and readonly fields

        #region constructors and destructors

        /// <summary>
        /// owner class of the meter capture task
        /// </summary>
        public const string OWNERCLASS = "MeterCapture";

        /// <summary>
        /// owner class of the table which lists the devices having counter information
        /// </summary>
        private const string COUNTERDEVICEID = "CounterDeviceID";

        #endregion constructors and destructors

        #region public methods

        /// <summary>
        /// start task of meter capture
        /// </summary>
        /// <param name="i_task">The scheduled task.</param>
        public override void GoAsync(ScheduledTask i_task)
        {
            // Only scheduled tasks whose owner class is exactly "MeterCapture" are accepted; any
            // other owner throws before a thread is started or an instance is recorded.
            if (i_task.OwnerClass != OWNERCLASS)
            {
                throw new InvalidOperationException();
            }

            // GoAsync returns at once without waiting; the outcome is visible only through the
            // task instance and subtasks that Go records.
            Task.Factory.StartNew(() => Go(i_task));
        }

        /// <summary>
        /// start task of meter capture
        /// </summary>
        /// <param name="i_task">The scheduled task.</param>
        private static void Go(ScheduledTask i_task)
        {
            s_logger.Info("start metercapture task: {0}", i_task.TaskId);

            // One provider serves every step below and is disposed when Go leaves, including on
            // each early return.
            using (var taskProvider = new TaskControlProvider())
            {
                // Region ids are fetched once and used twice: for the instance's region string and
                // later for filtering target devices.
                var regionIds = taskProvider.GetTaskRegionIds(i_task.TaskId);
                var taskInstance = i_task.CreateTaskInstance(RegionUtils.GetRegionsStr(regionIds, i_task.AnyRegion));

                // The instance is stored before any validation, so every failure path below has an
                // instance to end.
                taskProvider.AddTaskInstance(taskInstance);

                using (var mailSender = new MailSender())
                {
                    #region validate mail server
                    // A null client means no mail server is configured; the task fails before any
                    // devices are queried.
                    if (mailSender.Client == null)
                    {
                        EndTaskInstance(
                            taskProvider,
                            i_task,
                            taskInstance,
                            SubtaskInstanceDTO.TaskStatus.COMPLETED_FAILED,
                            "printer:tasks.metercapture.result.error.nomailserver",
                            "can not start task since mail server is not setted");

                        s_logger.Error("No mail server.");
                        return;
                    }
                    #endregion

                    #region validate target devices
                    var targetDevices = GetTargetDevices(taskProvider, i_task, regionIds);
                    // No managed device in scope (null or empty list) ends the instance as
                    // CANCELED rather than failed, with an empty log message.
                    if (targetDevices == null || !targetDevices.Any())
                    {
                        EndTaskInstance(
                            taskProvider,
                            i_task,
                            taskInstance,
                            SubtaskInstanceDTO.TaskStatus.CANCELED,
                            Tasks.ScheduleTaskRunner.ScheduleTaskErrMsg.NoTargetDevice,
                            string.Empty);
                        return;
                    }
                    #endregion

                    #region validate task content
                    // Declared outside the try block because later steps read all three values.
                    MeterCaptureSettings meterCaptureSettings = null;
                    MailDestination mailSettings = null;
                    DownloadOption format = null;

                    try
                    {
                        // The contents are parsed twice: MailDestination and FileFormat are JSON
                        // strings nested inside the settings JSON. If the outer parse yields null,
                        // both stay null and the check below fails the task.
                        meterCaptureSettings = JsonConvert.DeserializeObject<MeterCaptureSettings>(taskInstance.Contents);
                        if (meterCaptureSettings != null)
                        {
                            mailSettings = JsonConvert.DeserializeObject<MailDestination>(meterCaptureSettings.MailDestination);
                            format = JsonConvert.DeserializeObject<DownloadOption>(meterCaptureSettings.FileFormat);
                        }
                    }
                    catch (JsonException)
                    {
                        EndTaskInstance(
                            taskProvider,
                            i_task,
                            taskInstance,
                            SubtaskInstanceDTO.TaskStatus.COMPLETED_FAILED,
                            Tasks.ScheduleTaskRunner.ScheduleTaskErrMsg.TaskContentValidation,
                            "can not start task since task content is invalid");

                        return;
                    }

                    // Both a destination and a file format are required; missing either fails the
                    // task with the content-validation error.
                    if (mailSettings == null || format == null)
                    {
                        EndTaskInstance(
                            taskProvider,
                            i_task,
                            taskInstance,
                            SubtaskInstanceDTO.TaskStatus.COMPLETED_FAILED,
                            Tasks.ScheduleTaskRunner.ScheduleTaskErrMsg.TaskContentValidation,
                            "can not start task since task content is invalid");

                        return;
                    }
                    #endregion

                    #region get query of table
                    // A null counter list is treated as empty; for example [3, 5] is serialized as
                    // "[3,5]" and passed to both table settings as a string parameter.
                    var counters = meterCaptureSettings.Counters ?? new int[0];
                    var counterJsonArray = JsonConvert.SerializeObject(counters);
                    // Defines the attachment table. The next call builds the device-list table
                    // under COUNTERDEVICEID from the same parameters and language.
                    var ownerClass2 = TableSettingsFactory.CreateTableSettings(
                        OWNERCLASS,
                        mailSettings.LanguageName,
                        string.Empty,
                        new[] { "Printer", counterJsonArray, meterCaptureSettings.ExcludeIpAddr.ToString(), meterCaptureSettings.ExcludeMacAddr.ToString() });

                    var counterDeviceID = TableSettingsFactory.CreateTableSettings(
                        COUNTERDEVICEID,
                        mailSettings.LanguageName,
                        string.Empty,
                        new[] { "Printer", counterJsonArray, meterCaptureSettings.ExcludeIpAddr.ToString(), meterCaptureSettings.ExcludeMacAddr.ToString() });

                    // Both table settings are needed, one for the attachment and one for the
                    // device list, so either being null fails the task.
                    if (ownerClass2 == null || counterDeviceID == null)
                    {
                        EndTaskInstance(
                            taskProvider,
                            i_task,
                            taskInstance,
                            SubtaskInstanceDTO.TaskStatus.COMPLETED_FAILED,
                            Tasks.ScheduleTaskRunner.ScheduleTaskErrMsg.Others,
                            "can not start task since TableSetting of metercauture can not be created");

                        return;
                    }

                    // These are export delegates; each takes a query and an output format and
                    // returns a result whose Stream is read below.
                    var ExportFromPI = ownerClass2.DataSourceSettings?.ExportFrom;
                    var ExportFromMCD = counterDeviceID.DataSourceSettings?.ExportFrom;
                    #endregion

                    #region get deviceId list : include only devices which has counter info
                    // Every target device id, as a string, becomes one value of a single DeviceId
                    // Equal filter. Both exports use this filter.
                    var deviceIdList = new List<string>();
                    foreach (var device in targetDevices)
                    {
                        deviceIdList.Add(device.DeviceId.ToString());
                    }

                    var filterPI = new List<Filter>
                    {
                        new Filter
                        {
                            Name = "DeviceId",
                            Operation = Filter.Op.Equal,
                            Values = deviceIdList.ToArray()
                        }
                    };
                    #endregion

                    #region get the ID list of device which generates Meter information

                    // The device-list export is always taken as CSV. It is read fully into memory
                    // so it can be split into lines.
                    string dataOfMCD;
                    using (var sr = new StreamReader(ExportFromMCD(
                        new Query(filterPI), ExportAs.CSV).Stream))
                    {
                        dataOfMCD = sr.ReadToEnd();
                    }
                    // Splits on CRLF and drops the first line (the header); each remaining line is
                    // taken as one device id. For example, "DeviceId\r\nA\r\nB" yields A and B.
                    IEnumerable<string> deviceIdlistOfPI = dataOfMCD.Split(new[] { "\r\n" }, StringSplitOptions.None).Skip(1);

                    #endregion

                    #region create export file
                    string folderPath;
                    // The attachment export uses the user's chosen format. The result is disposed
                    // after its bytes are written to disk. A file error while writing fails the
                    // task.
                    using (var result = ExportFromPI(
                        new Query(filterPI), TableExportResult.ConvertFileFormatToExportAs(format.Data)))
                    {
                        try
                        {
                            folderPath = CreateAttachment(format, result);
                        }
                        catch (Exception)
                        {
                            EndTaskInstance(
                                   taskProvider,
                                   i_task,
                                   taskInstance,
                                   SubtaskInstanceDTO.TaskStatus.COMPLETED_FAILED,
                                   Tasks.ScheduleTaskRunner.ScheduleTaskErrMsg.Others,
                                   "task failed since file IO error when create temporary file for mail attachment");

                            return;
                        }
                    }

                    // The mail names the temporary folder, not a file; SendMailWithAttachment
                    // expands it into file paths.
                    var mail = CreateMailNotifiaction(mailSettings, meterCaptureSettings.Subject, folderPath);

                    // Returns false for a null mail, a failed file search or a failed send. After
                    // a failed file search it has already ended the instance itself.
                    var result1 = SendMailWithAttachment(mailSender, mail, taskProvider, i_task, taskInstance);

                    // A result already set on the instance means it was ended during sending, so
                    // it is not ended a second time.
                    if (taskInstance.Result != null)
                    {
                        return;
                    }

                    // A send failure ends the task as failed with the sendmail resource key.
                    if (!result1)
                    {
                        EndTaskInstance(
                            taskProvider,
                            i_task,
                            taskInstance,
                            SubtaskInstanceDTO.TaskStatus.COMPLETED_FAILED,
                            "printer:tasks.metercapture.result.error.sendmail",
                            "error occur when send mail");

                        return;
                    }
                    #endregion

                    // create sub task
                    // Target for those deviceId exist in received mail, the status of the sub task is succeed, others are failed;
                    var fileOutputNumber = deviceIdlistOfPI.Intersect(targetDevices.Select(a => a.DeviceId.ToString()).ToList()).ToList().Count();
                    // Passing COMPLETED lets each device's subtask status depend on whether the
                    // CSV lists its id.
                    CreateSubTask(targetDevices, deviceIdlistOfPI, taskProvider, taskInstance, SubtaskInstanceDTO.TaskStatus.COMPLETED);

                    // determine the status of this task
                    if (fileOutputNumber != targetDevices.Count())
                    {
                        // In the example above, 2 ≠ 3, so the whole task ends COMPLETED_FAILED
                        // with the device.lost key even though the mail was sent.
                        EndTaskInstance(taskProvider, i_task, taskInstance, SubtaskInstanceDTO.TaskStatus.COMPLETED_FAILED, "printer:tasks.metercapture.result.error.device.lost",
                            "E-mail is sent. But counter information of some device is not included because counter information is not exist.");
                    }
                    else
                    {
                        EndTaskInstance(taskProvider, i_task, taskInstance, SubtaskInstanceDTO.TaskStatus.COMPLETED, null, null);
                    }
                }
            }

            // Reached only on the full path; early returns rely on the end log that
            // EndTaskInstance writes.
            s_logger.Info("end metercapture task: {0}", i_task.TaskId);
        }

        /// <summary>
        /// get the device list which are targets to get meter information
        /// </summary>
        /// <param name="taskProvider">The task provider.</param>
        /// <param name="scheduledTask">The task.</param>
        /// <param name="targetRegionIds">The target region ids.</param>
        /// <returns>
        /// the device list
        /// </returns>
        private static IList<DeviceBase> GetTargetDevices(TaskControlProvider taskProvider, ScheduledTask scheduledTask, IEnumerable<Guid> targetRegionIds)
        {
            // Only devices in the Managed state are kept; all other states are dropped before
            // region filtering.
            var targetDevices = taskProvider
                            .GetTaskTargetDevices(scheduledTask.TaskId)
                            .Where(d => d.State == DeviceBase.DeviceState.Managed);

            // Without AnyRegion, no region ids means no devices at all; otherwise a device is kept
            // only if its RegionId is among the task's regions.
            if (!scheduledTask.AnyRegion)
            {
                if (targetRegionIds == null || !targetRegionIds.Any())
                {
                    targetDevices = Enumerable.Empty<DeviceBase>();
                }
                else
                {
                    targetDevices = targetDevices?.Where(d => targetRegionIds.Contains(d.RegionId));
                }
            }

            // The list is built here, so later counts and enumerations in Go reuse one snapshot
            // instead of querying the provider again.
            return targetDevices?.ToList();
        }

        /// <summary>
        /// Ends the task instance with the given status.
        /// </summary>
        /// <param name="taskProvider">The task provider.</param>
        /// <param name="task">The scheduled task.</param>
        /// <param name="taskInstance">The task instance.</param>
        /// <param name="status">The status.</param>
        /// <param name="result">The result.</param>
        /// <param name="errorLog">The message to log.</param>
        private static void EndTaskInstance(
            TaskControlProvider taskProvider,
            ScheduledTask task,
            TaskInstance taskInstance,
            SubtaskInstanceDTO.TaskStatus status,
            string result,
            string errorLog)
        {
            // Records the final status and result with the provider. The result is either a
            // resource key such as "printer:..." or a shared error constant. The log lines below
            // carry only the task id.
            taskProvider.TaskEnded(taskInstance.InstanceId, status, result);
            s_logger.Error(errorLog + " : scheduledTask={0}", task.TaskId);
            s_logger.Info("end metercapture task: {0}", task.TaskId);
        }

        /// <summary>
        /// create the file which is dowloaded from printer and which is included in the mail as attachment file
        /// </summary>
        /// <param name="fileFormat">the format of the file( normal:csv, enhanced:excel)</param>
        /// <param name="exportResult">The result of the TableExport</param>
        /// <returns>
        /// the path of the export file
        /// </returns>
        private static string CreateAttachment(DownloadOption fileFormat, TableExportResult exportResult)
        {
            // A fresh guid folder keeps concurrent runs apart; CreateDirectory also creates the
            // missing app_data and mail parents.
            var tmpPath = Path.Combine(
                    Directory.GetCurrentDirectory(), TmpFolder[0], TmpFolder[1], Guid.NewGuid().ToString());

            if (!Directory.Exists(tmpPath))
            {
                Directory.CreateDirectory(tmpPath);
            }

            // The file is always named ServiceModeCounter, with a suffix derived from the chosen
            // format; the method returns the folder path, not the file path.
            File.WriteAllBytes(Path.Combine(tmpPath, "ServiceModeCounter" + TableExportResult.ConvertFileFormatToFileSuffix(fileFormat.Data)), exportResult.Stream.ToArray());
            return tmpPath;
        }

        /// <summary>
        /// Send mail with attachment
        /// </summary>
        /// <param name="mailSender">The mail sender.</param>
        /// <param name="mail">The mail contenet.</param>
        /// <param name="taskProvider">The task provider.</param>
        /// <param name="task">The scheduled task.</param>
        /// <param name="taskInstance">The task instance.</param>
        /// <returns>result of the sending mail</returns>
        private static bool SendMailWithAttachment(MailSender mailSender, MailNotification mail, TaskControlProvider taskProvider, ScheduledTask task, TaskInstance taskInstance)
        {
            // Stays false unless the mail client's Send reports success.
            var result = false;
            if (mail == null)
            {
                return result;
            }

            ICollection<string> files;
            try
            {
                // A folder that cannot be listed ends the instance as failed here, which Go
                // detects through the instance's result.
                files = FindAllFiles(mail.AttachmentFolders);
            }
            catch (Exception)
            {
                EndTaskInstance(
                       taskProvider,
                       task,
                       taskInstance,
                       SubtaskInstanceDTO.TaskStatus.COMPLETED_FAILED,
                       Tasks.ScheduleTaskRunner.ScheduleTaskErrMsg.Others,
                       "error occur when search files in temporary folder");

                return result;
            }

            // Mail is sent with every file found in the attachment folders, in the priority from
            // the destination settings.
            result = mailSender.Send(
                                    mail.To,
                                    mail.Cc,
                                    mail.Subject,
                                    mail.Body,
                                    files,
                                    mail.Priority);

            // The temporary folders are removed whether or not sending succeeded; a deletion
            // failure is only logged and does not change the returned result.
            try
            {
                DeleteFolders(mail.AttachmentFolders);
            }
            catch (Exception)
            {
                s_logger.Warn("failed to delete temporary folder for mail attachment : scheduledTask={0}", task.TaskId);
            }

            return result;
        }

        /// <summary>
        /// Create subTask information in DB.
        /// </summary>
        /// <param name="targetDevices">The target device list for the meter capture task</param>
        /// <param name="deviceIdListWithCounter">The deviceId list which are included in counter table.</param>
        /// <param name="taskProvider">The task provider.</param>
        /// <param name="taskInstance">The task instance.</param>
        /// <param name="status">The task status</param>
        private static void CreateSubTask(
            IEnumerable<DeviceBase> targetDevices,
            IEnumerable<string> deviceIdListWithCounter,
            TaskControlProvider taskProvider,
            TaskInstance taskInstance,
            SubtaskInstanceDTO.TaskStatus status)
        {
            // One subtask per target device, each stamped with the current UTC time as its end
            // date.
            foreach (var dev in targetDevices)
            {
                var subTask = new SubtaskInstance
                {
                    InstanceId = taskInstance.InstanceId,
                    AgentId = dev.AgentId,
                    DeviceId = dev.DeviceId,
                    EndedDate = DateTime.UtcNow,
                };

                var counterflag = false;

                // A null id list leaves counterflag false, so under COMPLETED every device is
                // marked failed.
                if (deviceIdListWithCounter != null)
                {
                    if (deviceIdListWithCounter.Contains(dev.DeviceId.ToString()))
                    {
                        counterflag = true;
                    }
                }

                // Any status other than COMPLETED is applied to every device as-is, with no result
                // detail.
                if (status != SubtaskInstanceDTO.TaskStatus.COMPLETED)
                {
                    subTask.Status = status;
                }
                else
                {
                    // For example, if a device's id appears in the CSV, its subtask is COMPLETED
                    // with a null result. Otherwise it is COMPLETED_FAILED with a serialized
                    // detail key.
                    subTask.Status = counterflag ? SubtaskInstanceDTO.TaskStatus.COMPLETED : SubtaskInstanceDTO.TaskStatus.COMPLETED_FAILED;
                    subTask.Result = counterflag ? null : JsonConvert.SerializeObject(new SubtaskResultDTO()
                    {
                        Detail = "printer:tasks.metercapture.subtask.result.error",
                    });
                }

                taskProvider.AddSubtaskInstance(subTask);
            }
        }

        /// <summary>
        /// create mail to send with attachment on mail subject
        /// </summary>
        /// <param name="mailSettings">the language and destination settings of mail</param>
        /// <param name="subject">the subject of the mail</param>
        /// <param name="folderPath">the file path of export file</param>
        /// <returns>
        /// mail contents
        /// </returns>
        private static MailNotification CreateMailNotifiaction(MailDestination mailSettings, string subject, string folderPath)
        {
            // Uses the configured productName, or a fixed default when the setting is absent; the
            // value fills the body template's {0}.
            var provider = new JsonConfigProvider();
            var productionName = provider.GetConfig("productName") ?? "Enterprise Management Console";

            return new MailNotification
            {
                To = mailSettings.Tos,
                Cc = mailSettings.Ccs,
                Subject = subject,
                Body = string.Format(L10N.X("printer", "tasks.metercapture.mail.body", mailSettings.LanguageName), productionName),
                Priority = mailSettings.Priority,
                Tag = "RENRILIO",
                Category = "RENRILIO",
                AttachmentFolders = new List<string>()
                {
                    folderPath
                },
            };
        }

        /// <summary>
        /// generate file list contained in the folders
        /// </summary>
        /// <param name="folderList">the name list of folders in which include files which are included in the mail</param>
        /// <returns>the list of files' full path</returns>
        private static ICollection<string> FindAllFiles(ICollection<string> folderList)
        {
            var fileList = new List<string>();
            foreach (var folder in folderList)
            {
                // Lists only the top-level files of each folder. A missing folder throws, and
                // SendMailWithAttachment turns that into a task failure.
                var files = Directory.GetFiles(folder);
                foreach (var file in files)
                {
                    fileList.Add(file);
                }
            }

            return fileList;
        }

        /// <summary>
        /// delete the folders which are declared with folder path
        /// </summary>
        /// <param name="folderList">the list of folders need to delete</param>
        private static void DeleteFolders(ICollection<string> folderList)
        {
            foreach (var folder in folderList)
            {
                // Folders already gone are skipped; the others are deleted with all their
                // contents.
                if (Directory.Exists(folder))
                {
                    Directory.Delete(folder, true);
                }
            }
        }

        /// <summary>
        /// override base method of GetRecoveryTaskTargets
        /// </summary>
        /// <param name="instanceId">The destination of instance Id</param>
        /// <returns>target nodes(Printer or Region or Agent)</returns>
        public override IDictionary<TaskTargetNode.TargetType, ICollection<Guid>> GetRecoveryTaskTargets(Guid instanceId)
        {
            // Looks up the instance, then returns the targets of its scheduled task; null when no
            // instance matches the id.
            using (var taskProvider = new TaskControlProvider())
            {
                var taskInstance = taskProvider.GetTaskInstance(instanceId);
                if (taskInstance != null)
                {
                    return taskProvider.GetTaskTargets(taskInstance.TaskId);
                }
            }

            return null;
        }
        #endregion public methods
    }
}
