/*
 * Installs licenses on one printer as a subtask and reports one result entry per installed item.
 * Execute reads the owning task's settings, builds storage URLs, installs each license (option
 * packages through native package install, all other categories through a per-application license
 * update), and retries over HTTP when an HTTPS attempt raises a SoapException. If any successful
 * license is not an ApplicationProduct, the device is rebooted, and a failed reboot turns those
 * successes into failures. Any remaining success triggers a rescan of the device, and the subtask
 * fails if any entry failed.
 */
using Selnevel.PelneNex.Protocol.Dis.Definitions.DslMl;
using Selnevel.BRIDEMEX.MC.Agent.Task;
using Selnevel.BRIDEMEX.MC.DTO.MA;
using Selnevel.BRIDEMEX.MC.Plugin.Base.Agent;
using Selnevel.BRIDEMEX.MC.Plugin.Printer.Agent.Scanner;
using Selnevel.BRIDEMEX.MC.Plugin.PrinterDam.Agent.Commons;
using Selnevel.BRIDEMEX.MC.Plugin.PrinterDam.Agent.Commons.Dis;
using Selnevel.BRIDEMEX.MC.Plugin.PrinterDam.DTO.MA;
using Selnevel.BRIDEMEX.MC.Plugin.PrinterPlugin.DTO.MA;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace Selnevel.BRIDEMEX.MC.Plugin.PrinterDam.Agent.LicenseDistribute
{
    public class DamLicenseDistributeSubtask : DamSubtaskBase
    {
        /// <summary>
        /// Set at the start of Execute from TaskBase and read by the rest of that method.
        /// </summary>
        private DamLicenseDistributeTask m_task;

        protected override CommSettingsDTO GetCommSettings()
        {
            return (TaskBase as DamLicenseDistributeTask).CommSettings;
        }

        protected override SubtaskResult Execute(Subtask i_subtask)
        {
            m_task = TaskBase as DamLicenseDistributeTask;

            // In batch mode this polls once per second until TryFetch succeeds; the loop has no
            // upper bound.
            if (m_task.IsBatch)
            {
                while (!m_task.TryFetch())
                {
                    Thread.Sleep(1000);
                }
            }

            var subtaskResult = new SubtaskResultDTO();
            // Throws SubTaskException when the contents are blank or list no licenses, so nothing
            // is installed in those cases.
            var taskContent = GetTaskContent(i_subtask.Contents);
            var storageUrlHttp = GetStorageUrl(m_task.StorageUrlHttp, MCAgent.Program.UrlHttp);
            var storageUrlHttps = GetStorageUrl(m_task.StorageUrlHttps, MCAgent.Program.UrlHttps);
            // Short-circuit evaluation means the certificate is distributed only when the task
            // asks for HTTPS, and HTTPS is used only if that distribution returns true.
            var isHttps = m_task.IsHttps && DistributeRenrilioCertificate(i_subtask);
            // Each license yields a list (zero or more entries for a package, one for other
            // categories), flattened and materialized so the later ForEach edits the same objects
            // that are reported.
            var updateLicenseResults = taskContent.Licenses.Select(license => UpdateLicense(DisDevice, storageUrlHttp, storageUrlHttps, isHttps, license))
                .SelectMany(r => r).ToList();


            //Firmware application should restart device
            var optionProductLicIds = taskContent.Licenses.Where(lic => lic.Category != LicenseCategory.ApplicationProduct).Select(res => res.FileId);
            // optionProductLicIds covers every category except ApplicationProduct. Example:
            // ApplicationProduct license A and OptionPackage license B both succeed; B's file id
            // is in the set, so the device reboots.
            if (updateLicenseResults.Where(res => res.IsSuccess).Any(lic => optionProductLicIds.Contains(lic.LicenseFileId)))
            {
                string errorMsg = string.Empty;
                // Missing credentials skip the reboot entirely and record SubtaskNoAuthInfo
                // instead.
                if (!GetCredentials(out var snmpParameters, out var snmpAltParameters, out var cpcaCredentials))
                {
                    s_logger.Info("Can not get credentials");
                    errorMsg = DamSubtaskResultError.SubtaskNoAuthInfo;
                }
                else if (!Reboot(snmpParameters, snmpAltParameters, cpcaCredentials))
                {
                    s_logger.Info("Fail to restart");
                    errorMsg = DamSubtaskResultError.DistributeRestartFailed;
                }
                // Only successful entries whose license needed the reboot are overturned;
                // ApplicationProduct successes stay successful.
                if (!string.IsNullOrEmpty(errorMsg))
                {
                    updateLicenseResults.ForEach(res =>
                    {
                        if (res.IsSuccess && optionProductLicIds.Contains(res.LicenseFileId))
                        {
                            res.IsSuccess = false;
                            res.Message = errorMsg;
                        }
                    });
                }
            }
            subtaskResult.AddDetail(updateLicenseResults);

            // A rescan runs if at least one entry succeeded, even when others failed.
            if (updateLicenseResults.Any(ret => ret.IsSuccess))
            {
                PrinterScannerTask.ScanOne(DeviceDto.DeviceId);
            }

            // Reboot failures count here because they were written into the results. If every
            // license produced no entries, the list is empty and the status is Success.
            return MakeSubTaskResult(i_subtask, updateLicenseResults.Any(ret => !ret.IsSuccess) ? SubtaskResult.StatusCode.Failed : SubtaskResult.StatusCode.Success, subtaskResult);
        }

        /// <summary>
        /// Releasing is delegated to the owning task.
        /// </summary>
        protected override void Release()
        {
            (TaskBase as DamLicenseDistributeTask).Release();
        }

        private DistributeLicensesDto GetTaskContent(string content)
        {
            if (string.IsNullOrWhiteSpace(content))
            {
                s_logger.Warn("Failed to get license");
                throw new Base.Agent.McTaskbase.SubTaskException(DamSubtaskResultError.GetLicenseErrorStr);
            }

            DistributeLicensesDto taskContent = JsonConvert.DeserializeObject<DistributeLicensesDto>(content);

            if (!taskContent.Licenses.Any())
            {
                throw new Base.Agent.McTaskbase.SubTaskException(DamSubtaskResultError.NoRelatedLicenseErrorStr);
            }
            return taskContent;
        }

        /// <summary>
        /// OptionPackage licenses go through package installation; ApplicationProduct,
        /// OptionProduct and any other category go through the per-application update.
        /// </summary>
        private List<UpdateLicenseResultDto> UpdateLicense(Device device, string storageUrlHttp, string storageUrlHttps, bool isHttps, LicenseDto lic)
        {
            if (lic.Category == LicenseCategory.OptionPackage)
            {
                return UpdatePackageLicense(device, storageUrlHttp, storageUrlHttps, isHttps, lic);
            }
            else
            {
                return UpdateOtherLicense(device, storageUrlHttp, storageUrlHttps, isHttps, lic);
            }
        }

        /// <summary>
        /// An HTTPS SoapException falls back to HTTP; a SoapException from that fallback or from
        /// the plain HTTP path reaches the outer catch. That catch records a single failure entry
        /// named by the license's functions joined with commas, with the fault message as ErrorCode
        /// and the fault code name as Message.
        /// </summary>
        private List<UpdateLicenseResultDto> UpdatePackageLicense(Device device, string storageUrlHttp, string storageUrlHttps, bool isHttps, LicenseDto lic)
        {
            List<UpdateLicenseResultDto> ret = new List<UpdateLicenseResultDto>();
            try
            {
                if (isHttps)
                {
                    try
                    {
                        // The download URL is the storage base concatenated directly with the
                        // license's logical path.
                        var installResults = device.InstallNativeOptionPackage(storageUrlHttps + lic.LogicalPath);

                        ret.AddRange(GenerateLicensePackageResultDtos(installResults, lic));
                    }
                    catch (System.Web.Services.Protocols.SoapException)
                    {
                        var installResults = device.InstallNativeOptionPackage(storageUrlHttp + lic.LogicalPath);

                        ret.AddRange(GenerateLicensePackageResultDtos(installResults, lic));
                    }
                }
                else
                {
                    var installResults = device.InstallNativeOptionPackage(storageUrlHttp + lic.LogicalPath);

                    ret.AddRange(GenerateLicensePackageResultDtos(installResults, lic));
                }
            }
            catch (System.Web.Services.Protocols.SoapException se)
            {
                s_logger.Error(se.Message);
                s_logger.Error(se.Detail?.InnerText);
                ret.Add(new UpdateLicenseResultDto() { IsSuccess = false, ApplicationId = string.Empty, ApplicationName = string.Join(",", lic.Functions.ToArray()), ErrorCode = se.Message, Message = se.Code.Name, LicenseFileId = lic.FileId });
            }
            return ret;
        }

        private List<UpdateLicenseResultDto> UpdateOtherLicense(Device device, string storageUrlHttp, string storageUrlHttps, bool isHttps, LicenseDto lic)
        {
            UpdateLicenseResultDto ret = null;
            try
            {
                // Checks that the target application is on the device. Absent applications fail
                // immediately unless the license is an OptionProduct, which is still sent and
                // reported with a null application name.
                var installedApp = DisDevice.GetInstalledApp(lic.ApplicationId.ToString());
                if (installedApp == null)
                {
                    if (!lic.Category.Equals(LicenseCategory.OptionProduct))
                    {
                        return new List<UpdateLicenseResultDto>() { GenerateResultDto(Tuple.Create(false, string.Empty, DamSubtaskResultError.DistributeLicenseNoApplicationErrorStr, string.Empty), lic) };
                    }
                }
                if (isHttps)
                {
                    try
                    {
                        device.UpdateLicense(lic.ApplicationId.ToString(), storageUrlHttps + lic.LogicalPath);

                        // The application name is taken from the installed application and is null
                        // when none was found.
                        ret = GenerateResultDto(Tuple.Create(true, installedApp?.appDevInfo.name, DamSubtaskResultError.Success, string.Empty), lic);
                    }
                    catch (System.Web.Services.Protocols.SoapException)
                    {
                        device.UpdateLicense(lic.ApplicationId.ToString(), storageUrlHttp + lic.LogicalPath);

                        ret = GenerateResultDto(Tuple.Create(true, installedApp?.appDevInfo.name, DamSubtaskResultError.Success, string.Empty), lic);
                    }
                }
                else
                {
                    device.UpdateLicense(lic.ApplicationId.ToString(), storageUrlHttp + lic.LogicalPath);

                    ret = GenerateResultDto(Tuple.Create(true, installedApp?.appDevInfo.name, DamSubtaskResultError.Success, string.Empty), lic);
                }
            }
            catch (System.Web.Services.Protocols.SoapException se)
            {
                s_logger.Error(se.Message);
                s_logger.Error(se.Detail?.InnerText);
                // On a SOAP fault the application id string takes the place of the application
                // name.
                ret = GenerateResultDto(Tuple.Create(false, lic.ApplicationId.ToString(), se.Code.Name, se.Message), lic);
            }

            return new List<UpdateLicenseResultDto>() { ret };
        }

        /// <summary>
        /// Tuple mapping: Item1 is success, Item2 the application name, Item3 the message and Item4
        /// the error code.
        /// </summary>
        private UpdateLicenseResultDto GenerateResultDto(Tuple<bool, string, string, string> retReason, LicenseDto license)
        {
            return new UpdateLicenseResultDto()
            {
                ApplicationName = retReason.Item2,
                ApplicationId = license.ApplicationId.ToString(),
                LicenseFileId = license.FileId,
                IsSuccess = retReason.Item1,
                Message = retReason.Item3,
                ErrorCode = retReason.Item4,
            };
        }

        /// <summary>
        /// A null or empty install result array gives an empty list, so that package adds no
        /// entries to the results.
        /// </summary>
        private IEnumerable<UpdateLicenseResultDto> GenerateLicensePackageResultDtos(Selnevel.PelneNex.Protocol.Dis.Definitions.Esm.InstallResult[] installResults, LicenseDto license)
        {
            if (installResults == null || installResults.Length == 0)
            {
                return new List<UpdateLicenseResultDto> { };
            }

            // The Select is lazy; AddRange in the caller enumerates it.
            return installResults.Select(result => GenerateLicensePackageResultDto(result, license));
        }

        private UpdateLicenseResultDto GenerateLicensePackageResultDto(Selnevel.PelneNex.Protocol.Dis.Definitions.Esm.InstallResult installResults, LicenseDto license)
        {
            // Only a result code of 1 counts as failure. Example: a result of 0 succeeds with the
            // Success message, while 1 fails and uses the device's detail text.
            var isPackageInstallSucceed = !(installResults.result == 1);
            return new UpdateLicenseResultDto()
            {
                ApplicationName = installResults.name,
                ApplicationId = string.Empty,
                LicenseFileId = license.FileId,
                IsSuccess = isPackageInstallSucceed,
                Message = isPackageInstallSucceed ? DamSubtaskResultError.Success : installResults.detail,
                ErrorCode = installResults.installFormat.ToString()
            };
        }
    }
}
