/*
 * Takes the result of a security-policy audit subtask for one device and stores it through the
 * PrinterDcmProvider as policy logs and audit logs, chosen by the audit status. It then replaces
 * the subtask's Result with a JSON summary of the ids it stored, and may queue an e-mail about the
 * change. Hook runs HandleResult before HandleNotification, and this order is needed:
 * GetSecurityPolicyLogUrl reads the rewritten Result to find the audit log for the mail link. Any
 * exception from either step is swallowed, so a failure while storing skips the mail. The gdpr
 * flag and the task's option dictionary decide which addresses and identifiers appear in the mail.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;

using NLog;
using Newtonsoft.Json;
using Selnevel.BRIDEMEX.MC.DTO.MA;
using Selnevel.BRIDEMEX.MC.Node;
using Selnevel.BRIDEMEX.MC.Node.Model;
using Selnevel.BRIDEMEX.MC.TaskControl;
using Selnevel.BRIDEMEX.MC.TaskControl.Model;
using Selnevel.BRIDEMEX.MC.Tasks.SubtaskResultExtension;

using Selnevel.BRIDEMEX.MC.Commons.Flagger;
using Selnevel.BRIDEMEX.MC.Commons.G10NUtils;
using Selnevel.BRIDEMEX.MC.Manager.Notice.Destination;
using Selnevel.BRIDEMEX.MC.Manager.Mail.Model;
using Selnevel.BRIDEMEX.MC.Plugin.PrinterDcm.DTO.MA.SecurityPolicy;        // MasterSetting
using Selnevel.BRIDEMEX.MC.Plugin.PrinterDcm.Manager.Model;                // SecurityPolicyLog

namespace Selnevel.BRIDEMEX.MC.Plugin.PrinterDcm.Manager.SecurityPolicyMonitor
{
    public class SecurityPolicyMonitorSubtaskHooker : SubtaskHooker
    {
        private static Logger s_logger = LogManager.GetCurrentClassLogger();
        /// <summary>
        /// Flagger key that, when enabled, keeps IP and MAC addresses out of the mail unless the
        /// task options contain an includeIp key.
        /// </summary>
        internal const string FlagGdpr = "gdpr";

        /// <summary>
        /// Placeholders are site URL, task instance id, agent id and device id; the site URL is
        /// joined with no separator, so it has to end with a slash for the path to be well formed.
        /// </summary>
        private const string TASK_LOG_URL = "{0}tasklog/logs/{1}/{2}/{3}";
        /// <summary>
        /// Placeholders are site URL, device id and the LogId of the audited log; the LogId part is
        /// empty when that log is not found.
        /// </summary>
        private const string SECURITYPOLICY_LOG_URL = "{0}security/sp/details/{1}/{2}";

        /// <summary>
        /// Null input returns null. Any other input is returned as the same instance, with its
        /// Result possibly rewritten by the handlers below.
        /// </summary>
        public override SubtaskInstanceDTO Hook(SubtaskInstanceDTO i_in)
        {
            s_logger.Debug("SecurityPolicyMonitorSubtaskHooker process device {0}", i_in?.DeviceId);
            if (i_in == null)
            {
                return null;
            }

            // When the subtask carries no readable audit result, the instance passes through
            // unchanged; a warning is logged only when the subtask itself failed.
            var result = i_in.Serialize<SecurityPolicyAuditResultDto>();
            if (result == null)
            {
                if (i_in.Status == SubtaskInstanceDTO.TaskStatus.COMPLETED_FAILED)
                {
                    s_logger.Warn("no result in security policy monitor result.");
                }
                return i_in;
            }

            // HandleResult must run first because it writes the Result that the notification step
            // reads. If it throws, for example on a revise without To, the mail is never built.
            try
            {
                HandleResult(result, i_in);
                HandleNotification(result, i_in);
            }
            catch
            {

            }
            
            return i_in;
        }

        private void HandleNotification(SecurityPolicyAuditResultDto securityPolicyAuditResultDto, SubtaskInstanceDTO subtaskInstanceDTO)
        {
            var mailNotification = GenerateMailNotifiaction(securityPolicyAuditResultDto, subtaskInstanceDTO);
            if (mailNotification != null)
            {
                TaskControl.SendMailService.SendEmailService.Instance.Enqueue(mailNotification);
            }
        }

        /// <summary>
        /// A mail is built only when notifications are enabled, settings are present, the device
        /// and task instance are both found, and the status is one of the five differing ones.
        /// Fail, NoDifference, NoLogs and any other status give null.
        /// </summary>
        private MailNotification GenerateMailNotifiaction(SecurityPolicyAuditResultDto securityPolicyAuditResultDto, SubtaskInstanceDTO subtaskInstanceDTO)
        {
            if (!securityPolicyAuditResultDto.EnableMailNotification || securityPolicyAuditResultDto.NotificationSettings == null)
            {
                return null;
            }

            // Each provider is disposed right after its single lookup; only the loaded entities
            // are kept.
            DeviceBase device;
            using (var provider = new NodeProvider())
            {
                device = provider.GetDevice(subtaskInstanceDTO.DeviceId);
            }

            TaskInstance taskInstance;
            using (var provider = new TaskControlProvider())
            {
                taskInstance = provider.GetTaskInstance(subtaskInstanceDTO.InstanceId);
            }

            if (device == null || taskInstance == null)
            {
                return null;
            }

            switch (securityPolicyAuditResultDto.Status)
            {
                case SecurityPolicyAuditLogStatus.Differed:
                case SecurityPolicyAuditLogStatus.ChangedButIgnored:
                case SecurityPolicyAuditLogStatus.DifferedAndReviseError:
                case SecurityPolicyAuditLogStatus.DifferedAndRevised:
                case SecurityPolicyAuditLogStatus.DifferedAndRebootError:
                    return GenerateMailNotifiaction(securityPolicyAuditResultDto, device, taskInstance, subtaskInstanceDTO);

                case SecurityPolicyAuditLogStatus.Fail:
                case SecurityPolicyAuditLogStatus.NoDifference:
                default:
                    return null;
            }
        }

        private MailNotification GenerateMailNotifiaction(SecurityPolicyAuditResultDto securityPolicyAuditResultDto, DeviceBase device, TaskInstance taskInstance, SubtaskInstanceDTO subtaskInstanceDTO)
        {
            // NotificationSettings holds the MailDestination as JSON, and its language name picks
            // the localized text for the whole mail.
            var mailDestination = JsonConvert.DeserializeObject<MailDestination>(securityPolicyAuditResultDto.NotificationSettings);
            var lang = mailDestination.LanguageName;

            // notify details
            var options = JsonConvert.DeserializeObject<MasterSetting>(taskInstance.Contents).Options ?? new Dictionary<string, bool>();

            // Under the gdpr flag, the mere presence of an includeIp key lifts the restriction;
            // its value is only checked afterwards. For example, with the flag on, {} gives no IP,
            // {includeIp:false} gives no IP, and {includeIp:true} gives the IP; with the flag off,
            // {} gives the IP.
            bool isRestrictAddressOptionEnabled = Flagger.IsEnabled(FlagGdpr);
            bool isDontSendIp = isRestrictAddressOptionEnabled && !options.ContainsKey("includeIp");

            // subject
            var changedStatus = L10N.X("dcm", "securitypolicy.monitor.mailnotifiaction.subject.content", lang);
            bool isIp = !isDontSendIp && (!options.TryGetValue("includeIp", out var isIpOption) || isIpOption);
            // The host is allowed in the subject unless the options say includeHost is false, so a
            // missing key means true.
            bool isHost = !options.TryGetValue("includeHost", out var includeHost) || includeHost;
            var subject = string.Format(L10N.X("dcm", "securitypolicy.monitor.mailnotifiaction.subject", lang), device.DeviceName, GetAddress(device, isIp, isHost), changedStatus);

            // message
            var taskLogUrl = GetTaskLogUrl(taskInstance, subtaskInstanceDTO);
            // Reads the AuditLogId that HandleResult just wrote into subtaskInstanceDTO.Result.
            var securityPolicyLogUrl = GetSecurityPolicyLogUrl(subtaskInstanceDTO);
            // The body is the device block followed by the localized template with eight
            // arguments. The status text key is built from the lowercased enum name, so
            // DifferedAndRevised looks up "dcm-sp.component.status.differedandrevised". Both times
            // are formatted as "u", the universal sortable pattern.
            var message = MakeDeviceInfo(device, options, lang) +
                string.Format(
                    L10N.X("dcm", "securitypolicy.monitor.mailnotifiaction.message", lang),
                    taskInstance.Name,
                    L10N.X("dcm", "securitypolicy.monitor.taskname", lang),
                    L10N.X("base", "tasklog.target.Device", lang),
                    L10N.X("dcm", "dcm-sp.component.status." + securityPolicyAuditResultDto.Status.ToString().ToLower(), lang),
                    taskInstance.CreatedDate.ToString("u"),
                    DateTime.UtcNow.ToString("u"),
                    taskLogUrl,
                    securityPolicyLogUrl);
            return GenerateMailNotification(mailDestination, subject, message);
        }

        /// <summary>
        /// Prefers the IP when isIp is set, taking IPv4 over IPv6, and returns null if both are
        /// missing. Otherwise it returns the hostname when isHost is set and the name is non-empty,
        /// and falls back to "--".
        /// </summary>
        internal static string GetAddress(DeviceBase device, bool isIp, bool isHost)
        {
            if (isIp)
            {
                return (device.IPv4Address ?? device.IPv6Address)?.ToString();
            }

            if (isHost && !string.IsNullOrEmpty(device.Hostname))
            {
                return device.Hostname;
            }

            return "--";
        }

        /// <summary>
        /// Uses the gdpr flag alone to choose: with the flag on it returns the hostname or "--",
        /// and with it off it returns the IPv4 or IPv6 address, or null if neither is set.
        /// </summary>
        internal static string GetAddress(DeviceBase device)
        {
            if (Flagger.IsEnabled(FlagGdpr))
            {
                if (!string.IsNullOrEmpty(device.Hostname))
                {
                    return device.Hostname;
                }

                return "--";
            }
            else
            {
                return (device.IPv4Address ?? device.IPv6Address)?.ToString();
            }
        }

        /// <summary>
        /// Builds a localized block with one "label + separator + value" line per field. Serial,
        /// MAC and host are added only when their option is explicitly true. IP is added unless its
        /// option is false or the gdpr restriction applies, and MAC is also blocked by that
        /// restriction. The host default here is off, while in the subject it is on.
        /// </summary>
        internal static string MakeDeviceInfo(DeviceBase device, IDictionary<string, bool> options, string lang)
        {
            bool isDontSendAddress = Flagger.IsEnabled(FlagGdpr) && !options.ContainsKey("includeIp");

            // The same separator resource, with a trailing space, sits between every label and its
            // value.
            var resource = L10N.X("printer", "notify.separater", lang) + " ";
            var detailBuilder = new StringBuilder();

            // header
            detailBuilder.AppendLine(L10N.X("dcm", "common.printer-information", lang));

            //printer name
            detailBuilder.AppendLine(L10N.X("base", "device.deviceName", lang) + resource + device.DeviceName);

            // product name
            detailBuilder.AppendLine(L10N.X("base", "device.productName", lang) + resource + device.ProductName);

            //serial number
            if (options.TryGetValue("includeSerial", out var includeSerial) && includeSerial)
            {
                detailBuilder.AppendLine(L10N.X("base", "device.serialNumber", lang) + resource + device.SerialNumber);
            }

            //location
            detailBuilder.AppendLine(L10N.X("base", "device.location", lang) + resource + device.Location);

            // ip address
            if (!isDontSendAddress && (!options.TryGetValue("includeIp", out var includeIp) || includeIp))
            {
                detailBuilder.AppendLine(L10N.X("printer", "notification-mail.info.device.ip", lang) + resource + (device.IPv4Address ?? device.IPv6Address)?.ToString());
            }

            // mac address
            if (!isDontSendAddress && options.TryGetValue("includeMac", out var includeMac) && includeMac)
            {
                detailBuilder.AppendLine(L10N.X("base", "device.macAddress", lang) + resource + device.PhysicalAddress.ToString());
            }

            if (options.TryGetValue("includeHost", out var includeHost) && includeHost)
            {
                detailBuilder.AppendLine(L10N.X("base", "device.hostname", lang) + resource + device.Hostname);
            }

            // The trailing blank line separates this block from the message template that is
            // appended after it.
            detailBuilder.AppendLine();

            return detailBuilder.ToString();
        }

        private string GetTaskLogUrl(TaskInstance taskInstance, SubtaskInstanceDTO subtaskInstanceDTO)
        {
            string urlHeader = SiteHelper.GetSiteUrl();
            Guid taskInstanceID = taskInstance.InstanceId;
            Guid agentId = subtaskInstanceDTO.AgentId;
            Guid deviceId = subtaskInstanceDTO.DeviceId;

            return string.Format(TASK_LOG_URL, urlHeader, taskInstanceID, agentId, deviceId);
        }

        /// <summary>
        /// Unwraps the two-level JSON written by GenerateSubtaskResult. It returns an empty link
        /// when there is no outer result or no AuditLogId, so a NoDifference result, which carries
        /// only LogId, would produce an empty link.
        /// </summary>
        private string GetSecurityPolicyLogUrl(SubtaskInstanceDTO subtaskInstanceDTO)
        {
            string urlHeader = SiteHelper.GetSiteUrl();
            Guid deviceId = subtaskInstanceDTO.DeviceId;
            var subtaskResultDTO = JsonConvert.DeserializeObject<SubtaskResultDTO>(subtaskInstanceDTO.Result);
            if (subtaskResultDTO == null)
            {
                return string.Empty;
            }

            var detail = JsonConvert.DeserializeObject<SecurityPolicyAuditSubtaskResultDto>(subtaskResultDTO.Detail);
            if (detail != null && detail.AuditLogId != null)
            {
                string logId;
                using (var provider = new PrinterDcmProvider())
                {
                    // The link points at the log the audit row references, which is the log of the
                    // observed settings and not the revised To log.
                    var auditLog = provider.GetSecurityPolicyAuditLog(detail.AuditLogId.Value);
                    logId = auditLog?.LogId.ToString() ?? string.Empty;
                }

                return string.Format(SECURITYPOLICY_LOG_URL, urlHeader, deviceId, logId);
            }
            else
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// Priority falls back to Normal when there is no destination or it has no priority. Tag
        /// and Category are the same fixed value, and there are no attachments.
        /// </summary>
        private MailNotification GenerateMailNotification(MailDestination destionation, string subject, string message)
        {
            var mail = new MailNotification
            {
                To = destionation?.Tos,
                Cc = destionation?.Ccs,
                Subject = subject,
                Body = message,
                Priority = destionation?.Priority ?? System.Net.Mail.MailPriority.Normal,
                Tag = "RENRILIO",
                Category = "RENRILIO",
                AttachmentFolders = new List<string>()
            };

            return mail;
        }

        /// <summary>
        /// Each handler replaces subtaskInstanceDTO.Result with the ids it stored. A status not
        /// listed here leaves Result as the agent sent it.
        /// </summary>
        private void HandleResult(SecurityPolicyAuditResultDto securityPolicyAuditResultDto, SubtaskInstanceDTO subtaskInstanceDTO)
        {
            switch (securityPolicyAuditResultDto.Status)
            {
                case SecurityPolicyAuditLogStatus.NoDifference:
                    HandleSecurityPolicyDataNoDifference(securityPolicyAuditResultDto, subtaskInstanceDTO);
                    break;

                // The agent sends a revise error without the settings after it (To), and a revise
                // (with or without a confirmed reboot) with them.
                case SecurityPolicyAuditLogStatus.Differed:
                case SecurityPolicyAuditLogStatus.ChangedButIgnored:
                case SecurityPolicyAuditLogStatus.DifferedAndReviseError:
                    HandleSecurityPolicyDataDifferedWithoutRevise(securityPolicyAuditResultDto, subtaskInstanceDTO);
                    break;

                case SecurityPolicyAuditLogStatus.DifferedAndRebootError:
                case SecurityPolicyAuditLogStatus.DifferedAndRevised:
                    HandleSecurityPolicyDataDifferedAndRevised(securityPolicyAuditResultDto, subtaskInstanceDTO);
                    break;

                case SecurityPolicyAuditLogStatus.NoLogs:
                case SecurityPolicyAuditLogStatus.Fail:
                    HandleGetSecurityPolicyDataFailed(securityPolicyAuditResultDto.Status, subtaskInstanceDTO);
                    break;
            }
        }

        /// <summary>
        /// Stores an unchanged reading and returns only its LogId in the result. A stored log with
        /// the same ChangedCount that no audit row references is reused by moving its LoggedUntil
        /// forward, which keeps its LoggedFrom. If an audit row already references it, a new log is
        /// stored instead so the audited one keeps its period. For example, if stored counts are 3
        /// and 4, the result count is 4, and log 4 has no audit row, only log 4's LoggedUntil
        /// changes.
        /// </summary>
        private void HandleSecurityPolicyDataNoDifference(SecurityPolicyAuditResultDto securityPolicyAuditResultDto, SubtaskInstanceDTO subtaskInstanceDTO)
        {
            SecurityPolicyLog updatedLog;
            using (var dcmProvider = new PrinterDcmProvider())
            {
                // find log with same changed count
                var logs = dcmProvider.GetSecuritPolicyLogs(subtaskInstanceDTO.DeviceId);
                // When several stored logs share the count, the first one in the provider's order
                // is used.
                var matchingLog = logs.FirstOrDefault(p => p.ChangedCount == securityPolicyAuditResultDto.Log.ChangedCount);
                if (matchingLog == null)
                {
                    // no matching changed count, create new log
                    matchingLog = GenerateSecurityPolicyLog(securityPolicyAuditResultDto.Log, subtaskInstanceDTO.DeviceId);
                }
                else
                {
                    var auditLog = dcmProvider.GetAuditLogByLogId(matchingLog.LogId);
                    if (auditLog == null)
                    {
                        // exist change but not applied. update the matching one
                        matchingLog.LoggedUntil = securityPolicyAuditResultDto.Log.LoggedAt;
                    }
                    else
                    {
                        // if some changes already applied, then eunsure count differs and existing log will not be overridden.
                        matchingLog = GenerateSecurityPolicyLog(securityPolicyAuditResultDto.Log, subtaskInstanceDTO.DeviceId);
                    }
                }

                // The LogId for the result is taken from the returned log, which covers both a
                // newly created row and an updated one.
                updatedLog = dcmProvider.SetSecurityPolicyLog(matchingLog);
            }

            subtaskInstanceDTO.Result = GenerateSubtaskResult(updatedLog.LogId, null, securityPolicyAuditResultDto.Status);
        }

        /// <summary>
        /// Always stores the observed settings as a new log, plus an audit row linked to it; the
        /// result carries only the AuditLogId.
        /// </summary>
        private void HandleSecurityPolicyDataDifferedWithoutRevise(SecurityPolicyAuditResultDto securityPolicyAuditResultDto, SubtaskInstanceDTO subtaskInstanceDTO)
        {
            SecurityPolicyLog log;
            SecurityPolicyAuditLog audit;
            using (var provider = new PrinterDcmProvider())
            {
                log = provider.SetSecurityPolicyLog(GenerateSecurityPolicyLog(securityPolicyAuditResultDto.Log, subtaskInstanceDTO.DeviceId));
                // The log must be saved first because the audit row needs its LogId.
                audit = provider.AddSecurityPolicyAuditLog(GenerateSecurityPolicyAuditLog(securityPolicyAuditResultDto, log.LogId));
            }
            subtaskInstanceDTO.Result = GenerateSubtaskResult(null, audit.AuditLogId, securityPolicyAuditResultDto.Status);
        }

        /// <summary>
        /// A revise must bring the settings after it (To); without them this throws before anything
        /// is stored, and Hook swallows the exception. Three rows are written in order: the
        /// observed log, the audit row linked to it, and the revised To log.
        /// </summary>
        private void HandleSecurityPolicyDataDifferedAndRevised(SecurityPolicyAuditResultDto auditResult, SubtaskInstanceDTO subtaskInstanceDTO)
        {
            if (auditResult.To == null)
            {
                throw new ArgumentException("Invalid Rewrited SecurityPolicyLog!");
            }

            SecurityPolicyLog log;
            SecurityPolicyAuditLog audit;
            SecurityPolicyLog to;
            using (var provider = new PrinterDcmProvider())
            {
                log = provider.SetSecurityPolicyLog(GenerateSecurityPolicyLog(auditResult.Log, subtaskInstanceDTO.DeviceId));
                audit = provider.AddSecurityPolicyAuditLog(GenerateSecurityPolicyAuditLog(auditResult, log.LogId));
                to = provider.SetSecurityPolicyLog(GenerateSecurityPolicyLog(auditResult.To, subtaskInstanceDTO.DeviceId));
            }
            // For example, after a rewrite whose reboot failed the detail holds To's LogId, the new AuditLogId
            // and the status text "DifferedAndRebootError".
            subtaskInstanceDTO.Result = GenerateSubtaskResult(to.LogId, audit.AuditLogId, auditResult.Status);
        }
        
        /// <summary>
        /// Nothing is stored for Fail or NoLogs; the result holds only the status name.
        /// </summary>
        private void HandleGetSecurityPolicyDataFailed(SecurityPolicyAuditLogStatus status, SubtaskInstanceDTO subtaskInstanceDTO)
        {
            subtaskInstanceDTO.Result = GenerateSubtaskResult(null, null, status);
        }

        #region Helper

        /// <summary>
        /// A new log starts as a single point in time, with LoggedFrom and LoggedUntil both set to
        /// the reading's LoggedAt. Only the NoDifference path later widens LoggedUntil.
        /// </summary>
        private SecurityPolicyLog GenerateSecurityPolicyLog(SecurityPolicyLogDto log, Guid deviceId)
        {
            var ret = new SecurityPolicyLog
            {
                LoggedFrom = log.LoggedAt,
                LoggedUntil = log.LoggedAt,
                DeviceId = deviceId,
                ChangedCount = log.ChangedCount,
            };
            ret.CopyFrom(log);

            return ret;
        }

        /// <summary>
        /// ChangedCount prefers DesiredCount when the agent sent one, so DesiredCount 7 with a log
        /// count of 5 stores 7. LoggedAt is the server's current UTC time, not the time of the
        /// reading.
        /// </summary>
        private SecurityPolicyAuditLog GenerateSecurityPolicyAuditLog(SecurityPolicyAuditResultDto auditResultDto, Guid logId)
        {
            var auditLog = new SecurityPolicyAuditLog()
            {
                LogId = logId,
                LoggedAt = DateTime.UtcNow,
                ChangedCount = auditResultDto.DesiredCount ?? auditResultDto.Log.ChangedCount,
                Status = auditResultDto.Status
            };
            // The policy master settings supply the audit row's remaining values.
            auditLog.CopyFrom(auditResultDto.Master);

            return auditLog;
        }

        /// <summary>
        /// Ids passed as null stay unset in the detail. The detail is serialized to a string and
        /// then nested inside the outer SubtaskResultDTO JSON, which is why readers deserialize
        /// twice. Status is stored as the enum name, for example "DifferedAndRebootError".
        /// </summary>
        private string GenerateSubtaskResult(Guid? logId, Guid? auditLogId, SecurityPolicyAuditLogStatus status)
        {
            var subtaskResultDetail = new SecurityPolicyAuditSubtaskResultDto();
            var subtaskResultDTO = new SubtaskResultDTO();
            if (logId != null)
            {
                subtaskResultDetail.LogId = logId;
            }
            if (auditLogId != null)
            {
                subtaskResultDetail.AuditLogId = auditLogId;
            }
            subtaskResultDetail.Status = status.ToString();

            subtaskResultDTO.Detail = JsonConvert.SerializeObject(subtaskResultDetail);
            return JsonConvert.SerializeObject(subtaskResultDTO);
        }
        #endregion
    }
}
