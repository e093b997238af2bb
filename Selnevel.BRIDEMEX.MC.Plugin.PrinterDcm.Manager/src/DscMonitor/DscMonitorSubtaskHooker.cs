/*
 * Post-processes finished DSC monitor subtasks. Hook reads the subtask's JSON result, and for
 * completed statuses HandleResult writes each per-file result into the DSC monitor log and returns
 * digests carrying the log ids. HandleNotification then uses those digests to build the mail
 * links, so the two must run in that order. The digests are appended as a detail and the result is
 * serialized back into the subtask, while any error during logging or notification is swallowed.
 */
using Selnevel.BRIDEMEX.MC.Commons.Flagger;
using Selnevel.BRIDEMEX.MC.DTO.MA;
using Selnevel.BRIDEMEX.MC.Manager.Mail.Model;
using Selnevel.BRIDEMEX.MC.Manager.Notice.Destination;
using Selnevel.BRIDEMEX.MC.Node;
using Selnevel.BRIDEMEX.MC.Node.Model;
using Selnevel.BRIDEMEX.MC.Plugin.PrinterDcm.DTO.MA;
using Selnevel.BRIDEMEX.MC.Plugin.PrinterDcm.DTO.MA.DscMonitor;
using Selnevel.BRIDEMEX.MC.Plugin.PrinterDcm.Manager.Model;
using Selnevel.BRIDEMEX.MC.Plugin.PrinterDcm.Manager.SecurityPolicyMonitor;
using Selnevel.BRIDEMEX.MC.Plugin.PrinterPlugin.DTO.MA;
using Selnevel.BRIDEMEX.MC.TaskControl;
using Selnevel.BRIDEMEX.MC.TaskControl.Model;
using Selnevel.BRIDEMEX.MC.Tasks;
using Selnevel.BRIDEMEX.MC.Tasks.SubtaskResultExtension;
using Newtonsoft.Json;
using NLog;
using System;
using System.Collections.Generic;
using System.Linq;
using Selnevel.BRIDEMEX.MC.Commons.G10NUtils;
using Selnevel.BRIDEMEX.MC.Manager.Mail.Util;

namespace Selnevel.BRIDEMEX.MC.Plugin.PrinterDcm.Manager.DscMonitor
{
    public class DscMonitorSubtaskHooker : SubtaskHooker
    {
        private static Logger s_logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Placeholders: site URL, task instance id, agent id, device id; the site URL is joined
        /// with no separator, so it needs its own trailing slash.
        /// </summary>
        private const string TASK_LOG_URL = "{0}tasklog/logs/{1}/{2}/{3}";
        /// <summary>
        /// Placeholders: site URL, device id, log id.
        /// </summary>
        private const string DSCMONITOR_LOG_URL = "{0}security/dsc/details/{1}/{2}";

        /// <summary>
        /// Statuses that always add a new log row; NoDifference is handled separately in
        /// HandleResult, and DifferedAndRevised adds none.
        /// </summary>
        private static readonly DscMonitorLogStatus[] StatusesToLog = new[]
        {
            DscMonitorLogStatus.NotFound,
            DscMonitorLogStatus.Forbidden,
            DscMonitorLogStatus.IpAddressMismatch,
            DscMonitorLogStatus.DefaultPasswordMismatch,
        };

        /// <summary>
        /// Unlike StatusesToLog, NoDifference and DifferedAndRevised also trigger a mail, so unchanged or updated
        /// results are still reported.
        /// </summary>
        private static readonly DscMonitorLogStatus[] StatusesToNotify = new DscMonitorLogStatus[]
        {
            DscMonitorLogStatus.NotFound,
            DscMonitorLogStatus.Forbidden,
            DscMonitorLogStatus.IpAddressMismatch,
            DscMonitorLogStatus.DefaultPasswordMismatch,
            DscMonitorLogStatus.NoDifference,
            DscMonitorLogStatus.DifferedAndRevised,
        };

        public override SubtaskInstanceDTO Hook(SubtaskInstanceDTO i_in)
        {
            // Logs before the null check, hence the null-conditional.
            s_logger.Debug("DscMonitorSubtaskHoker process for device {0}", i_in?.DeviceId.ToString() ?? "null");

            if (i_in == null)
                return null;

            // The early returns below hand back i_in untouched, so the result string is rewritten
            // only when the end of Hook is reached.
            var subtaskResult = JsonConvert.DeserializeObject<SubtaskResultDTO>(i_in.Result);
            var resultDto = i_in.Serialize<DscMonitorSubtaskResultDto>();

            if (resultDto == null)
            {
                if (i_in.Status == SubtaskInstanceDTO.TaskStatus.COMPLETED)
                {
                    s_logger.Warn("no result in device settings value monitor result.");
                }
                return i_in;
            }

            // An empty list is expected for devices without DSC data in a batch task, so it is
            // only logged at Info.
            if (!resultDto.Results.Any())
            {
                if (i_in.Status == SubtaskInstanceDTO.TaskStatus.COMPLETED)
                {
                    s_logger.Info("no results in result, may be device without dsc data selected in batch task.");
                }

                return i_in;
            }

            // COMPLETED_PARTIAL results are logged, but HandleNotification sends mail only for
            // COMPLETED and COMPLETED_FAILED.
            if (i_in.Status == SubtaskInstanceDTO.TaskStatus.COMPLETED
                || i_in.Status == SubtaskInstanceDTO.TaskStatus.COMPLETED_FAILED
                || i_in.Status == SubtaskInstanceDTO.TaskStatus.COMPLETED_PARTIAL)
            {
                try
                {
                    var logs = HandleResult(resultDto, i_in);

                    HandleNotification(resultDto, i_in, logs);

                    // If HandleResult or HandleNotification throws, no detail is added, yet the
                    // result is still serialized below.
                    subtaskResult.AddDetail(logs);
                }
                catch
                {
                    // ignore
                }
            }

            // Runs for every status that got this far, including unfinished ones, re-serializing
            // the result unchanged when nothing was added.
            i_in.Result = JsonConvert.SerializeObject(subtaskResult);

            return i_in;
        }

        private IEnumerable<DscMonitorResultDigest> HandleResult(DscMonitorSubtaskResultDto result, SubtaskInstanceDTO i_in)
        {
            var logs = new List<DscMonitorResultDigest>();

            using (var dcmProvider = new PrinterDcmProvider())
            {
                foreach (var r in result.Results)
                {
                    // Consecutive NoDifference results update the existing log's timestamp instead of
                    // adding a new row, so a stable device keeps a single log entry.
                    var lastLog = dcmProvider.GetLastDscMonitorLog(i_in.DeviceId, r.DcmId);
                    // Starts from the previous row's id, so a repeated NoDifference digest points
                    // at the row whose timestamp was just refreshed.
                    var logId = lastLog?.LogId ?? Guid.Empty;

                    if (lastLog != null
                        && lastLog.Status == DscMonitorLogStatus.NoDifference
                        && r.Status == DscMonitorLogStatus.NoDifference)
                    {
                        dcmProvider.UpdateDscMonitorLogLastModified(lastLog.LogId, i_in?.EndedDate ?? DateTime.UtcNow);
                    }

                    // A new log row is added for a logged status, or for the first NoDifference after a
                    // different status. DifferedAndRevised is not logged here, so its digest keeps the
                    // previous LogId, or Guid.Empty if there is none.
                    if(StatusesToLog.Contains(r.Status) || r.Status == DscMonitorLogStatus.NoDifference){
                        // This test is the negation of the one above, so a NoDifference result
                        // either refreshes the old row or adds a new one, never both: last
                        // NotFound then NoDifference adds a row, last NoDifference then
                        // NoDifference only refreshes.
                        if (lastLog == null
                        || lastLog.Status != DscMonitorLogStatus.NoDifference
                        || r.Status != DscMonitorLogStatus.NoDifference)
                        {
                            logId = dcmProvider.AddDscMonitorLog(
                                i_in.DeviceId,
                                i_in?.EndedDate ?? DateTime.UtcNow,
                                r.Status,
                                r.DcmId,
                                r.Filename,
                                r.DeviceSpecId,
                                r.Diffs).LogId;
                        }
                    }

                    // NumOfDiffs is 0 whenever HasDiffs is false, which GetDscMonitorLogMessage
                    // later uses to choose the line without a link.
                    logs.Add(new DscMonitorResultDigest
                    {
                        LogId = logId,
                        Status = r.Status,
                        SoapMessage = r.SoapMessage,
                        DcmId = r.DcmId,
                        Filename = r.Filename,
                        NumOfDiffs = r.HasDiffs() ? r.Diffs.Count() : 0,
                    });
                }
            }

            return logs;
        }

        private void HandleNotification(DscMonitorSubtaskResultDto result, SubtaskInstanceDTO i_in, IEnumerable<DscMonitorResultDigest> logs)
        {
            if (i_in.Status != SubtaskInstanceDTO.TaskStatus.COMPLETED
                && i_in.Status != SubtaskInstanceDTO.TaskStatus.COMPLETED_FAILED)

                return;

            // Mail goes out if at least one result has a notable status, but it then lists every
            // digest, notable or not.
            if (!result.Results.Any(r => StatusesToNotify.Contains(r.Status)))
                return;

            MailDestination dest;
            TaskInstance task;
            IDictionary<string, bool> options;
            using (var tcp = new TaskControlProvider())
            {
                // Task contents hold the DscMonitorTaskDto JSON; missing Options become an empty
                // dictionary so later key lookups need no null checks.
                task = tcp.GetTaskInstance(i_in.InstanceId);
                var info = JsonConvert.DeserializeObject<DscMonitorTaskDto>(task.Contents);
                options = info.Options ?? new Dictionary<string, bool>();

                // NotificationSettings is parsed only when mail is enabled; a null destination
                // skips the mail entirely.
                dest = info.EnableMailNotification ? JsonConvert.DeserializeObject<MailDestination>(info.NotificationSettings) : null;
            }

            if (dest != null)
            {
                DeviceBase device;
                using (var np = new NodeProvider())
                {
                    device = np.GetDevice(i_in.DeviceId);
                }

                var message = new MailNotification
                {
                    To = dest.Tos,
                    Cc = dest.Ccs,
                    Subject = MakeSubject(device, dest.LanguageName, options),
                    Body = SecurityPolicyMonitorSubtaskHooker.MakeDeviceInfo(device, options, dest.LanguageName) + MakeMessage(task, i_in, logs, dest.LanguageName),
                    Priority = dest.Priority,
                    Tag = "RENRILIO",
                    Category = "RENRILIO",
                    AttachmentFolders = new List<string>(),
                };

                // The message is only queued here, not sent on this thread.
                TaskControl.SendMailService.SendEmailService.Instance.Enqueue(message);
            }
        }

        private static string MakeSubject(DeviceBase device, string lang, IDictionary<string, bool> options)
        {
            // The IP is hidden for GDPR only when the gdpr flag is on and the options carry no
            // includeIp key. Flag on and no key: IP hidden, hostname used unless includeHost is
            // false; includeIp true shows the IP. Flag off: IP shown unless includeIp is false.
            var isGdpr = Flagger.IsEnabled("gdpr") && !options.ContainsKey("includeIp");
            var subject = L10N.X("dcm", "dsc.monitor.mailnotifiaction.subject.content", lang);
            return String.Format(L10N.X("dcm", "dsc.monitor.mailnotifiaction.subject", lang),
                device.DeviceName,
                GetAddress(device, !isGdpr && (!options.TryGetValue("includeIp", out var isIp) || isIp), !options.TryGetValue("includeHost", out var isHost) || isHost),
                subject);
        }

        /// <summary>
        /// IP wins over hostname when both are allowed, and IPv4 over IPv6. With isIp true and
        /// neither address set, the result is null rather than a hostname or "--".
        /// </summary>
        internal static string GetAddress(DeviceBase device, bool isIp, bool isHost)
        {
            if (isIp)
            {
                return (device.IPv4Address ?? device.IPv6Address)?.ToString();
            }
            if (isHost && !String.IsNullOrEmpty(device.Hostname))
            {
                return device.Hostname;
            }
            return "--";
        }

        private static string MakeMessage(TaskInstance task, SubtaskInstanceDTO subtask, IEnumerable<DscMonitorResultDigest> logs, string lang)
        {
            var taskLog = GetTaskLogUrl(task, subtask);
            var dscMonitorLog = GetDscMonitorLogMessage(subtask.DeviceId, logs, lang);

            // Placeholders in order: task name, localized task type, localized target label, task
            // creation time, current UTC time, task log link, per-file lines; both times use the
            // "u" pattern.
            return String.Format(
                L10N.X("dcm", "dsc.monitor.mailnotifiaction.message", lang),
                task.Name,
                L10N.X("dcm", "dsc.monitor.taskname", lang),
                L10N.X("base", "tasklog.target.Device", lang),
                task.CreatedDate.ToString("u"),
                DateTime.UtcNow.ToString("u"),
                taskLog,
                dscMonitorLog
            );
        }

        private static string GetTaskLogUrl(TaskInstance taskInstance, SubtaskInstanceDTO subtaskInstanceDTO)
        {
            return String.Format(TASK_LOG_URL, SiteHelper.GetSiteUrl(), taskInstance.InstanceId, subtaskInstanceDTO.AgentId, subtaskInstanceDTO.DeviceId);
        }

        private static string GetDscMonitorLogMessage(Guid deviceId, IEnumerable<DscMonitorResultDigest> results, string lang)
        {
            var siteUrl = SiteHelper.GetSiteUrl();

            var messageList = new List<string>();
            foreach (var item in results)
            {
                // The key is the lower-cased enum name, e.g. NotFound looks up
                // "dsc.monitor.component.status.notfound".
                var statusStr = L10N.X("dcm", $"dsc.monitor.component.status.{item.Status.ToString().ToLower()}", lang);

                // Files without diffs get a line with no link; files with diffs also get the diff
                // count and a link to their log row.
                if (item.NumOfDiffs == 0)
                {
                    messageList.Add(String.Format(
                        L10N.X("dcm", $"dsc.monitor.mailnotification.message.file.without.diff", lang),
                        item.Filename,
                        statusStr));
                }
                else
                {
                    messageList.Add(String.Format(
                        L10N.X("dcm", $"dsc.monitor.mailnotification.message.file.with.diff", lang),
                        item.Filename,
                        statusStr,
                        item.NumOfDiffs,
                        String.Format(DSCMONITOR_LOG_URL, siteUrl, deviceId, item.LogId)));
                }
            }

            // One line per digest, CRLF-separated, in result order.
            return string.Join("\r\n", messageList);
        }
    }
}
