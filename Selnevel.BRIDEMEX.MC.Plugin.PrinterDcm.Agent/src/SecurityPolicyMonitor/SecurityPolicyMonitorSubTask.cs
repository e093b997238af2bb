/*
 * Audits a printer's security policy against a master policy and, when asked, writes the master
 * back to the device. Execute downloads the device's exported settings file, decompresses it and
 * checks that the model supports it. It then parses the file with this instance's random password
 * and verifies the admin password before choosing a monitor-only or a monitor-and-revise path. The
 * revise path serializes the master into a new settings file and sends it, may reboot and wait for
 * the device, then re-reads the device to record the resulting policy. Both paths report a
 * SecurityPolicyAuditResultDto built from Content, and the downloaded file and extracted directory
 * are deleted in finally blocks.
 */
using Selnevel.BRIDEMEX.MC.Agent.Task;
using Selnevel.BRIDEMEX.MC.DTO.MA;
using Selnevel.BRIDEMEX.MC.Plugin.Printer.Agent.Commons;
using Selnevel.BRIDEMEX.MC.Plugin.Printer.Agent.Commons.Wls;
using Selnevel.BRIDEMEX.MC.Plugin.PrinterDcm.Agent.Commons;
using Selnevel.BRIDEMEX.MC.Plugin.PrinterDcm.Commons;
using Selnevel.BRIDEMEX.MC.Plugin.PrinterDcm.DTO.MA;
using Selnevel.BRIDEMEX.MC.Plugin.PrinterPlugin.DTO.MA;
using Newtonsoft.Json;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using Selnevel.BRIDEMEX.MC.Plugin.PrinterDcm.Commons.DcmXmlData;
using Selnevel.BRIDEMEX.MC.Plugin.PrinterDcm.DTO.MA.SecurityPolicy;
using System.Timers;

namespace Selnevel.BRIDEMEX.MC.Plugin.PrinterDcm.Agent.SecurityPolicyMonitor
{
    /// <summary>
    /// Defines the <see cref="SecurityPolicyMonitorSubTask" />
    /// </summary>
    public class SecurityPolicyMonitorSubTask : DcmSubTaskBase<SecurityPolicyAuditResultDto>
    {
        #region Fields
        /// <summary>
        /// 30 * 1000 = 30,000, passed to DeviceRebootConfirmer.Confirm as its first argument; with
        /// the 600,000 timeout below that spans 600,000 / 30,000 = 20 periods.
        /// </summary>
        private const int RebootConfirmPeriod = 30 * 1000;
        private const int RebootConfirmTimeout = 600 * 1000;
        /// <summary>
        /// Generated once per subtask instance and returned by GetPassword, so the same value is
        /// used to read the exported file and to serialize the revised one in Revise.
        /// </summary>
        private string m_password = DcmService.RandomString(12);
        #endregion Fields

        #region Method
        /// <summary>
        /// The GetCommSettings
        /// </summary>
        /// <returns>The <see cref="CommSettingsDTO"/></returns>
        protected override CommSettingsDTO GetCommSettings()
        {
            // Comm settings live on the parent task, filled in by
            // SecurityPolicyMonitorTask.BatchPrepare; the cast throws InvalidCastException if
            // TaskBase is any other task type.
            return ((SecurityPolicyMonitorTask)TaskBase).CommSettings;
        }

        protected override DevicePlatform GetDevicePlatform()
        {
            // Taken from the subtask's deserialized Content rather than probed from the device.
            return this.Content.Platform;
        }

        protected override string GetPassword()
        {
            return m_password;
        }

        protected override long GetCommandCategory()
        {
            return 0;
        }

        protected override List<string> GetTargetCommands()
        {
            // Single command requested; the same list is passed again to
            // GetDcmSecurityPolicySettingsV1 when the device is re-read after a revise.
            return new List<string>() { "security_policy_settings" };
        }

        protected override void SendResults(object sender, ElapsedEventArgs e)
        {
            // Reports the subtask as COMPLETED with no result payload, under the same hook name
            // SecurityPolicyMonitorTask returns; Guid.Parse throws FormatException if TaskId or
            // Target is not a GUID.
            RouterAPIFacade.PostSubtaskResult("SecurityPolicyMonitor", Guid.Parse(this.DcmSubtask.TaskId), Guid.Parse(this.DcmSubtask.Target), null, SubtaskInstanceDTO.TaskStatus.COMPLETED, null, this.IsDirect);
        }

        /// <summary>
        /// The Execute
        /// </summary>
        /// <returns>The <see cref="SubtaskResult"/></returns>
        protected override SubtaskResult Execute()
        {
            // Declared outside try so the finally block can delete whatever was created before a
            // failure or early return.
            string path = string.Empty;
            string decompressDir = null;
            try
            {
                // Only Item1, the downloaded file path, is used; an empty list is passed as the
                // argument.
                var dataResult = DownloadDcmFile(new List<string>());
                path = dataResult.Item1;
                if (string.IsNullOrEmpty(path) || !System.IO.File.Exists(path))
                {
                    // A missing file yields a Failed result with ExportFileErrorStr; finally still
                    // runs but finds nothing to delete.
                    return CreateErrorResult(this.DcmSubtask, DcmSubtaskResultError.ExportFileErrorStr);
                }
                // Item1 is the extraction directory, deleted later; Item2 is the path handed to
                // validation and parsing. The device's physical address is passed to Decompress.
                var data = SecurityPolicyService.Decompress(path, this.TargetDevice.PhysicalAddress);
                decompressDir = data.Item1;
                bool isCompateble = SecurityPolicyService.ValidateSecurityPolicyFile(data.Item2, DeviceModel);
                if (!isCompateble)
                {
                    // An unsupported file for this DeviceModel ends as Failed before any parsing
                    // is attempted.
                    return CreateErrorResult(this.DcmSubtask, DcmSubtaskResultError.SecurityPolicyNotSupportErrorStr);
                }

                var securityData = SecurityPolicyService.GetDcmSecurityPolicyFromFile(data.Item2, GetPassword(), DeviceModel);

                //verify security admin password
                if (!VerifySecurityPolicyPassword(securityData))
                {
                    return CreateErrorResult(this.DcmSubtask, DcmSubtaskResultError.SecurityPolicyPasswordErrorStr);
                }
                // From here the inner Execute owns the extracted directory and deletes it itself.
                return Execute(data, securityData);
                
            }
            finally
            {
                if (System.IO.File.Exists(path))
                {
                    System.IO.File.Delete(path);
                }
                // The Exists check matters because the inner Execute has normally removed the
                // directory already, and Directory.Delete throws on a missing directory.
                if (!string.IsNullOrEmpty(decompressDir) && Directory.Exists(decompressDir))
                {
                    Directory.Delete(decompressDir, true);
                }
            }
        }

        /// <summary>
        /// True when the file carries no admin password, when no revise is requested, or when the
        /// subtask's password converts to the file's bytes; any exception, such as null contents,
        /// yields false, which Execute reports as a password error.
        /// </summary>
        private bool VerifySecurityPolicyPassword(DcmSecurityPolicySettingsV1 data)
        {
            try
            {
                var xmlFileValue = data.SecurityPolicySettings.Policy.SecurityAdministratorPassword.XmlValue;
                //if security file password is empty, then skip verify password
                if (this.IsArrayEmpty(xmlFileValue))
                {
                    return true;
                }

                var monitorData = JsonConvert.DeserializeObject<SecurityPolicyAuditResultDto>(this.DcmSubtask.Contents);
                //if no revise is requested, then skip verify password
                if (!monitorData.NeedRevise)
                {
                    return true;
                }

                var monitorPassowrd = monitorData.Password;
                // The subtask password is converted to an array of the same length as the file
                // value, and equality is then checked on the Base64 text of both arrays.
                var convertFromByte = ConverStringToHashArray(monitorPassowrd, xmlFileValue.Length);
                return string.Compare(Convert.ToBase64String(xmlFileValue), Convert.ToBase64String(convertFromByte)) == 0;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Null, zero-length, or an array whose bytes are all zero counts as empty; the last case
        /// is found by comparing its Base64 text with that of a zero-filled array of the same
        /// length.
        /// </summary>
        private bool IsArrayEmpty(byte[] array)
        {
            if (array == null || array.Length == 0)
            {
                return true;
            }
            var comArray = new byte[array.Length];
            return string.Compare(Convert.ToBase64String(array), Convert.ToBase64String(comArray)) == 0;
        }

        /// <summary>
        /// Guards run in order: no master cancels, then a version differing from the previous log
        /// cancels, and only then does Content.NeedRevise pick the monitor or monitor-and-revise
        /// path.
        /// </summary>
        private SubtaskResult Execute(Tuple<string,string> DecompressFile,DcmSecurityPolicySettingsV1 data)
        {
            try
            {
                if (Content.Master == null)
                {
                    return CreateNoMasterResult();
                }

                if (!IsSameVersion(data))
                {
                    return CreateCancelResult(SecurityPolicyAuditLogStatus.VersionMismatch);
                }

                if (!Content.NeedRevise)
                {
                    return ExecuteMonitor(data);
                }

                return ExecuteMonitorAndRevise(data,DecompressFile);
            }
            finally
            {
                 // Deletes the extracted directory whatever the outcome, after the revise path has
                 // built its send file from it.
                 Directory.Delete(DecompressFile.Item1, true);
            }
        }
        /// <summary>
        /// compare version
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        private bool IsSameVersion(DcmSecurityPolicySettingsV1 data)
        {
            // With no previous log there is nothing to compare, so any version passes; otherwise
            // the parsed policy's Version must equal Content.Log.Version.
            SecurityPolicyBase current = data.ToSecurityPolicy();
            return Content.Log == null || current.Version == Content.Log.Version;
        }

        /// <summary>
        /// Read-only audit: status code is always Success, with NoDifference only when the policy
        /// equals the master and, if DesiredCount is set, the changed count matches it.
        /// </summary>
        private SubtaskResult ExecuteMonitor(DcmSecurityPolicySettingsV1 data)
        {
            SecurityPolicyBase currentSecurityPolicies = data.ToSecurityPolicy();
            //Get SecurityPolicyLogDto
            var log = CreateSecurityPolicyLogDto(GetSecurityPolicyChangedCount(data), currentSecurityPolicies);
            //check is same current and master
            bool isEqual = currentSecurityPolicies.IsEqual(Content.Master);

            // Example: DesiredCount 5 and a device count of 6 give Differed even when every policy
            // equals the master; a null DesiredCount skips the count check.
            bool isCountConsistent = !Content.DesiredCount.HasValue || log.ChangedCount == Content.DesiredCount;

            return CreateResultDto(log, isEqual && isCountConsistent ? SecurityPolicyAuditLogStatus.NoDifference : SecurityPolicyAuditLogStatus.Differed);
        }

        /// <summary>
        /// Same comparison as ExecuteMonitor, then writes the master to the device unless the
        /// policy already matches; the caller has already checked that Content.Master is not null.
        /// </summary>
        private SubtaskResult ExecuteMonitorAndRevise(
            DcmSecurityPolicySettingsV1 data,
            Tuple<string,string> dcmfileInfo)
        {
            SecurityPolicyBase currentSecurityPolicies = data.ToSecurityPolicy();
            //Get SecurityPolicyLogDto
            var changedCount = GetSecurityPolicyChangedCount(data);
            var log = CreateSecurityPolicyLogDto(changedCount, currentSecurityPolicies);

            //check is same current and master
            bool isEqual = currentSecurityPolicies.IsEqual(Content.Master);

            bool isCountConsistent = !Content.DesiredCount.HasValue || changedCount == Content.DesiredCount;
            //if is equal both changed then return success
            if (isEqual && isCountConsistent)
            {
                return CreateResultDto(log, SecurityPolicyAuditLogStatus.NoDifference);
            }
            //if changed count is not equal , return inconsistent ,prevent infinite reboot
            if (!isCountConsistent && isEqual)
            {
                return CreateResultDto(log, SecurityPolicyAuditLogStatus.Differed);
            }

            // Reached only when the policy differs from the master; the count read earlier is
            // written back after FromSecurityPolicy so the new file carries the device's current
            // count.
            data.FromSecurityPolicy(Content.Master);
            if (DeviceModel == DevicePlatform.NCA)
            {
                ((DcmSettingsV1NCA)data).dcmSettings.SecurityPolicyChangedCount.Value = changedCount;
            }
            else
            {
                // Non-NCA settings get the count only when they are a DcmSettingsV1XPT; otherwise
                // it stays as FromSecurityPolicy left it.
                DcmSettingsV1XPT dcmSettingsV1XPT = data as DcmSettingsV1XPT;
                if (dcmSettingsV1XPT != null)
                {
                    dcmSettingsV1XPT.dcmSettings.SecurityPolicyChangedCount.Value = changedCount;
                }
            }

            //revise
            var reviseResult = Revise(dcmfileInfo, data, GetPassword());
            // Any status other than Succeessed reports DifferedAndReviseError with Failed status
            // and skips both the reboot and the re-read.
            if (reviseResult.DcmJobStatus != DcmJobStatus.Succeessed)
            {
                //revise xml failed , return error revise
                return CreateResultDto(log, SecurityPolicyAuditLogStatus.DifferedAndReviseError, SubtaskResult.StatusCode.Failed);
            }

            // Expected post-revise policy built from the settings just sent; it is reported as To
            // if the device cannot be re-read.
            var toLog = CreateSecurityPolicyLogDto(changedCount, data.ToSecurityPolicy());
            //if NeedReboot  reboot and confirm
            if (reviseResult.SettingsReflectionStatus == 3)
            {
                // Created before Reboot is called; Confirm runs only after the reboot request has
                // succeeded.
                var deviceRebootConfirmer = new DeviceRebootConfirmer(IPAddr, SnmpParams, new Guid());
                try
                {
                    // A false return and any exception both map to DifferedAndRebootError with
                    // Failed status.
                    var reboot = Reboot();
                    if (!reboot)
                    {
                        return CreateRevisedResult(log, toLog, SecurityPolicyAuditLogStatus.DifferedAndRebootError, SubtaskResult.StatusCode.Failed);
                    }
                }
                catch
                {
                    return CreateRevisedResult(log, toLog, SecurityPolicyAuditLogStatus.DifferedAndRebootError, SubtaskResult.StatusCode.Failed);
                }
                    
                // An unconfirmed reboot is reported exactly like a failed reboot request.
                var isConfirmed = deviceRebootConfirmer.Confirm(RebootConfirmPeriod, RebootConfirmTimeout);
                if (!isConfirmed)
                {
                    return CreateRevisedResult(log, toLog, SecurityPolicyAuditLogStatus.DifferedAndRebootError, SubtaskResult.StatusCode.Failed);
                }
            }

            //read from device
            DcmSecurityPolicySettingsV1 dcmSecurityPolicySettingsV1 = null;

            // The re-read happens only once the DCM service is up; if it never comes up, or the
            // read returns null, the result is still DifferedAndRevised with the expected policy
            // as To.
            if (DcmWrapper.WaitUntilDCMServiceStart())
            {
                dcmSecurityPolicySettingsV1 = SecurityPolicyService.GetDcmSecurityPolicySettingsV1(
                IPAddr,
                SnmpParams,
                WlsClient,
                Credential,
                DeviceModel,
               GetTargetCommands(), TargetDevice.PhysicalAddress);
            }

            if (dcmSecurityPolicySettingsV1 == null)
            {
                return CreateRevisedResult(log, toLog, SecurityPolicyAuditLogStatus.DifferedAndRevised);
            }

            // Replaces the expected policy with what the device actually holds, including its
            // changed count.
            toLog = CreateSecurityPolicyLogDto(GetSecurityPolicyChangedCount(dcmSecurityPolicySettingsV1), dcmSecurityPolicySettingsV1.ToSecurityPolicy());

            return CreateRevisedResult(log, toLog, SecurityPolicyAuditLogStatus.DifferedAndRevised);
        }

        /// <summary>
        /// Cancel status carrying the audit status name, e.g. VersionMismatch, as the error text.
        /// </summary>
        private SubtaskResult CreateCancelResult(SecurityPolicyAuditLogStatus auditLogStatus)
        {
            var error = new SubtaskResultDTO();
            error.AddCommonError(SubtaskErrorStatus.Unexpected, auditLogStatus.ToString());
            return CreateResult(SubtaskResult.StatusCode.Cancel, error);
        }

        /// <summary>
        /// Cancel rather than Failed when there is no master policy to audit against.
        /// </summary>
        private SubtaskResult CreateNoMasterResult()
        {
            var error = new SubtaskResultDTO();
            error.AddCommonError(SubtaskErrorStatus.Unexpected, DcmSubtaskResultError.GetSecurityPolicyErrorStr);
            return new SubtaskResult
            {
                TaskId = this.DcmSubtask.TaskId,
                SubtaskId = this.DcmSubtask.SubtaskId,
                Target = this.DcmSubtask.Target,
                Status = SubtaskResult.StatusCode.Cancel,
                Result = error
            };
        }

        /// <summary>
        /// Takes the subtask explicitly, but Execute always passes this.DcmSubtask; the status is
        /// Failed.
        /// </summary>
        private SubtaskResult CreateErrorResult(Subtask subtask, string errorMessage)
        {
            var error = new SubtaskResultDTO();
            error.AddCommonError(SubtaskErrorStatus.Unexpected, errorMessage);
            return new SubtaskResult
            {
                TaskId = subtask.TaskId,
                SubtaskId = subtask.SubtaskId,
                Target = subtask.Target,
                Status = SubtaskResult.StatusCode.Failed,
                Result = error
            };
        }

        /// <summary>
        /// Echoes DesiredCount, Master and the mail flag from Content; NotificationSettings is
        /// copied only when mail notification is enabled. Status code defaults to Success.
        /// </summary>
        private SubtaskResult CreateResultDto(
            SecurityPolicyLogDto log,
            SecurityPolicyAuditLogStatus status,
            SubtaskResult.StatusCode statusCode = SubtaskResult.StatusCode.Success
            )
        {
            var result = new SecurityPolicyAuditResultDto
            {
                Log = log,
                DesiredCount = Content.DesiredCount,
                Master = Content.Master,
                Status = status,
                EnableMailNotification = Content.EnableMailNotification
            };

            if (result.EnableMailNotification)
            {
                result.NotificationSettings = Content.NotificationSettings;
            }

            var detail = new SubtaskResultDTO();
            detail.AddDetail(result);
            return CreateResult(statusCode, detail);
        }

        /// <summary>
        /// As CreateResultDto, but adds To, the policy after revising, next to the policy logged
        /// before it.
        /// </summary>
        private SubtaskResult CreateRevisedResult(
            SecurityPolicyLogDto securityPolicyLogDto,
            SecurityPolicyLogDto toDto,
            SecurityPolicyAuditLogStatus status,
            SubtaskResult.StatusCode statusCode = SubtaskResult.StatusCode.Success
            )
        {
            var result = new SecurityPolicyAuditResultDto
            {
                Log = securityPolicyLogDto,
                DesiredCount = Content.DesiredCount,
                Master = Content.Master,
                To = toDto,
                Status = status,
                EnableMailNotification = Content.EnableMailNotification
            };

            if (result.EnableMailNotification)
            {
                result.NotificationSettings = Content.NotificationSettings;
            }
            var detail = new SubtaskResultDTO();
            detail.AddDetail(result);

            return CreateResult(statusCode, detail);
        }

        /// <summary>
        /// Ids come from the current DcmSubtask so the result matches the subtask that was run.
        /// </summary>
        private SubtaskResult CreateResult(SubtaskResult.StatusCode status, object dto)
        {
            return new SubtaskResult
            {
                TaskId = this.DcmSubtask.TaskId,
                SubtaskId = this.DcmSubtask.SubtaskId,
                Target = this.DcmSubtask.Target,
                Status = status,
                Result = dto
            };
        }

        /// <summary>
        /// LoggedAt is the UTC time of this call; the policy fields are then copied from
        /// policyBase.
        /// </summary>
        private SecurityPolicyLogDto CreateSecurityPolicyLogDto(uint changedCount, SecurityPolicyBase policyBase)
        {
            var dto = new SecurityPolicyLogDto
            {
                ChangedCount = changedCount,
                LoggedAt = DateTime.UtcNow
            };
            dto.CopyFrom(policyBase);
            return dto;
        }

        /// <summary>
        /// The serializer is chosen by platform; the XML is then combined with the extracted files
        /// into a send file, pushed with the same password used for parsing, and the send file is
        /// deleted.
        /// </summary>
        private DcmJobStatusAndResult Revise(
            Tuple<string, string> dataInfo,
            DcmSecurityPolicySettingsV1 currentSettings,
            string password)
        {
            string xmlcontent;
            if(DeviceModel == DevicePlatform.NCA)
            {
                DcmSettingsV1NCASerializer dcmSettingsV1XPTSerializer = new DcmSettingsV1NCASerializer();
                dcmSettingsV1XPTSerializer.xmlInfo = ((DcmSettingsV1NCA)currentSettings).xmlInfo;
                dcmSettingsV1XPTSerializer.dcmSettings = ((DcmSettingsV1NCA)currentSettings).dcmSettings;
                dcmSettingsV1XPTSerializer.securityPolicySettings = ((DcmSettingsV1NCA)currentSettings).SecurityPolicySettings;
                xmlcontent = dcmSettingsV1XPTSerializer.SerializeNca(password, true);
            }
            else
            {
                // Gen2 is tested first; the fallback cast throws InvalidCastException for any
                // other settings type.
                DcmSettingsV1XPTGen2 dcmSettingsV1 = currentSettings as DcmSettingsV1XPTGen2;
                if (dcmSettingsV1 != null)
                {
                    DcmSettingsV1XPTGen2Serializer dcmSettingsV1XPTSerializer = new DcmSettingsV1XPTGen2Serializer();
                    dcmSettingsV1XPTSerializer.xmlInfo = (dcmSettingsV1).xmlInfo;
                    dcmSettingsV1XPTSerializer.dcmSettings = (dcmSettingsV1).dcmSettings;
                    dcmSettingsV1XPTSerializer.securityPolicySettings = dcmSettingsV1.SecurityPolicySettings;
                    xmlcontent = dcmSettingsV1XPTSerializer.Serialize(password);
                }
                else
                {
                    DcmSettingsV1XPTSerializer dcmSettingsV1XPTSerializer = new DcmSettingsV1XPTSerializer();
                    dcmSettingsV1XPTSerializer.xmlInfo = ((DcmSettingsV1XPT)currentSettings).xmlInfo;
                    dcmSettingsV1XPTSerializer.dcmSettings = ((DcmSettingsV1XPT)currentSettings).dcmSettings;
                    dcmSettingsV1XPTSerializer.securityPolicySettings = ((DcmSettingsV1XPT)currentSettings).SecurityPolicySettings;
                    xmlcontent = dcmSettingsV1XPTSerializer.Serialize(password);
                }
            }
            var sendFile = DcmService.CreateSendFile(dataInfo, xmlcontent);

            // The client is disposed by the using block whether or not the send succeeds.
            using (var dcmClient = new DcmClientWrapper(DeviceModel, this.EndPoint, this.Token, this.Credential.WlsCredentialToDto(), this.WlsClient))
            {
                var result = SecurityPolicyService.SetDcmSecurityPolicy(
                    dcmClient,
                    password,
                    sendFile);
                System.IO.File.Delete(sendFile);
                return result;
            }
        }

        /// <summary>
        /// NCA and XPT settings return their stored counter; Gen2 always returns 0, so, for
        /// example, a DesiredCount of 3 can never be consistent for a Gen2 device.
        /// </summary>
        private uint GetSecurityPolicyChangedCount(DcmSecurityPolicySettingsV1 data)
        {
            if (DeviceModel == DevicePlatform.NCA)
            {
                return ((DcmSettingsV1NCA)data).dcmSettings.SecurityPolicyChangedCount.Value;
            }
            if (data is DcmSettingsV1XPTGen2)
            {
                return (0);
            }
            return ((DcmSettingsV1XPT)data).dcmSettings.SecurityPolicyChangedCount.Value;
        }
        #endregion Method
    }
}
