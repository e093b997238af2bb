/*
 * Installs a list of ordinary applications, plus the first login application in the list, on one
 * printer device as a single subtask, and records a per-application result. Execute waits for
 * TryFetch when the task is batched, then deserializes the subtask contents and resolves both
 * storage URLs. It installs the ordinary applications first and the login application last,
 * rescans the device, and fails the subtask if any application failed. If the version already on
 * the device matches, only its started state is adjusted. Changing a login application can need
 * device credentials and a reboot. A connection failure to the device aborts the whole subtask
 * instead of being recorded for one application.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using Newtonsoft.Json;
using System.Web.Services.Protocols;
using NLog;
using Selnevel.PelneNex.Protocol.Dis.Definitions.DslMl;
using Selnevel.PelneNex.Protocol.Snmp.Smop;
using Selnevel.BRIDEMEX.MC.Agent.Task;
using Selnevel.BRIDEMEX.MC.DTO.MA;
using Selnevel.BRIDEMEX.MC.DTO.MA.DeviceCredential;
using Selnevel.BRIDEMEX.MC.Plugin.Base.Agent.McTaskbase;
using Selnevel.BRIDEMEX.MC.Plugin.PrinterDam.Agent.Commons;
using Selnevel.BRIDEMEX.MC.Plugin.PrinterDam.DTO.MA;
using Selnevel.BRIDEMEX.MC.Plugin.PrinterPlugin.DTO.MA;
using Selnevel.BRIDEMEX.MC.MCAgent;
using Selnevel.BRIDEMEX.MC.Plugin.Printer.Agent.Scanner;
namespace Selnevel.BRIDEMEX.MC.Plugin.PrinterDam.Agent.ApplicationDistribute
{
    public class DamApplicationInstallSubtask :DamSubtaskBase
    {
        /// <summary>
        /// The settings come from the owning DamApplicationInstallTask, so this subtask must run
        /// under that task type; with any other owner the "as" cast yields null.
        /// </summary>
        protected override Selnevel.BRIDEMEX.MC.DTO.MA.CommSettingsDTO GetCommSettings()
        {
            return (TaskBase as DamApplicationInstallTask).CommSettings;
        }

        /// <summary>
        ///     アプリケーションインストールのサブタスク処理
        /// </summary>
        /// <returns>サブタスク結果</returns>
        protected override SubtaskResult Execute(Subtask i_subtask)
        {
            var taskbase = this.TaskBase as DamApplicationInstallTask;

            if (taskbase.IsBatch)
            {
                // In batch mode this polls once per second until TryFetch returns true, with no
                // timeout, so the subtask blocks here until then; the Release override below calls
                // Release on the same task.
                while (!taskbase.TryFetch())
                {
                    System.Threading.Thread.Sleep(1000);
                }
            }

            SubtaskResultDTO result = new SubtaskResultDTO();   //サブタスク処理結果

            // DeserializeContent throws SubTaskException on blank content, or when the list is not
            // empty but every entry is null.
            InstallApplicationsDto data = DeserializeContent(i_subtask.Contents);
            
            if (!data.Applications.Any())
            {
                // There is no associated applications.
                result.AddCommonError(SubtaskErrorStatus.Failed, SubtaskErrorStr.NoAssociationErrorStr);
                // An empty application list ends the subtask with a Warning status, although the
                // recorded common error status is Failed.
                return MakeSubTaskResult(i_subtask, SubtaskResult.StatusCode.Warning, result);
            }

            // Both URLs are resolved even when HTTPS is requested, because ExcuteInstall retries
            // over HTTP if the HTTPS install throws a SoapException.
            string storageUrlHttp = GetStorageUrl(taskbase.StorageUrlHttp, MCAgent.Program.UrlHttp);
            string storageUrlHttps = GetStorageUrl(taskbase.StorageUrlHttps, MCAgent.Program.UrlHttps);
            // The && short-circuits, so the certificate is only distributed when the task asks for
            // HTTPS, and HTTPS is used only if that distribution returns true.
            bool isHttps = taskbase.IsHttps && this.DistributeRenrilioCertificate(i_subtask);

            // The ?. operator drops null entries here; a list that mixes null and non-null entries
            // passes DeserializeContent and is filtered at this point.
            var appList = data.Applications.Where(app => app?.Type == ApplicationDto.ApplicationType.Application).ToList();
            // Only the first login application is installed; any further login entries are
            // ignored.
            var loginApp = data.Applications.FirstOrDefault(app => app?.Type == ApplicationDto.ApplicationType.LoginApplication);

            InstallApplicationResultDto installResult = new InstallApplicationResultDto();

            // ToList runs the installs right away, in list order and before the login application.
            // A WebException with ConnectFailure from any install leaves Execute and skips all
            // later installs.
            var applicationDtos = appList.Select((app) => this.InstallApplication(app, storageUrlHttp, storageUrlHttps, isHttps)).ToList();

            if (loginApp != null)
            {
                applicationDtos.Add(InstallLoginApplication(loginApp, storageUrlHttp, storageUrlHttps, isHttps));
            }

            applicationDtos.ForEach(app =>
            {
                installResult.InstalledApplications.Add(app);
            });

            result.AddDetail(installResult);
            // The device is rescanned after the installs so that its recorded state includes the
            // changes just made.
            PrinterScannerTask.ScanOne(this.DeviceDto.DeviceId);

            // One failed entry fails the whole subtask: with three applications of which one
            // failed, the status is Failed. A login application skipped for having no license also
            // has IsSucceed false and counts as a failure.
            return this.MakeSubTaskResult(i_subtask, installResult.InstalledApplications.Any(ret => !ret.IsSucceed)
                ? SubtaskResult.StatusCode.Failed
                : SubtaskResult.StatusCode.Success, result);
        }

        protected override void Release()
        {
            (this.TaskBase as DamApplicationInstallTask).Release();
        }

        /// <summary>
        ///     Deserialize contents
        /// </summary>
        /// <param name="content">contents</param>
        /// <returns>Application info</returns>
        private InstallApplicationsDto DeserializeContent(string content)
        {
            if (string.IsNullOrWhiteSpace(content))
            {
                s_logger.Warn("Failed to get application");
                // Blank content is rejected before JSON parsing.
                throw new SubTaskException(DamSubtaskResultError.GetApplicationErrorStr);
            }

            var retObj = JsonConvert.DeserializeObject<InstallApplicationsDto>(content);

            // Check empty element in applications.
            // JSON.NET sets empty to null when the application element is empty.
            if (retObj.Applications.Any())
            {
                // Only a list whose entries are all null is rejected. An empty list passes and
                // Execute reports it as a warning.
                if (!retObj.Applications.Any(app => app != null))
                {
                    throw new SubTaskException(DamSubtaskResultError.GetApplicationErrorStr);
                }
            }

            return retObj;
        }

        /// <summary>
        ///     Install single application.
        /// </summary>
        private AppWithLicenseInfo InstallApplication(ApplicationDto app, string storageUrlHttp, string storageUrlHttps, bool isHttps)
        {
            // The result starts out failed, and each path below sets IsSucceed explicitly.
            var ret = new AppWithLicenseInfo()
            {
                ApplicationId = app.ApplicationId,
                Version = app.Version,
                IsSucceed = false,
            };

            try
            {
                // Get installed application
                var installedApp = this.DisDevice.GetInstalledApp(app.ApplicationId.ToString());

                // if meap has already installed
                if (installedApp != null && installedApp.appDevInfo.version == app.Version)
                {
                    // Started counts as started.
                    bool isStarted = installedApp.appDevInfo.status == ApplicationStatusType.Started;
                    // With the same version installed, nothing is reinstalled: if the started
                    // state already matches NeedStart it is left alone, otherwise the application
                    // is started or stopped. Both outcomes count as success and are marked with
                    // InstallApplicationErrorStr.
                    if (app.NeedStart == isStarted)
                    {
                        s_logger.Info("skip installation because version is same: ApplicationId={0}, Version={1}", app.ApplicationId, app.Version);
                        ret.IsSucceed = true;
                        ret.Message = DamSubtaskResultError.InstallApplicationErrorStr;
                    }
                    else
                    {
                        s_logger.Info("version is same: ApplicationId={0}, Version={1}, but status is not desired. Need start: {2}", app.ApplicationId, app.Version, app.NeedStart);
                        if (app.NeedStart)
                        {
                            this.DisDevice.StartApp(app.ApplicationId.ToString());
                        }
                        else
                        {
                            this.DisDevice.StopApp(app.ApplicationId.ToString());
                        }

                        ret.IsSucceed = true;
                        ret.Message = DamSubtaskResultError.InstallApplicationErrorStr;
                    }

                    return ret;
                }

                // Install the application on the target device.
                var installResult = this.ExcuteInstall(app, storageUrlHttp, storageUrlHttps, isHttps);

                // Did installation succeed?
                if (installResult.Item1)
                {
                    // LicenseContent takes the second tuple item from ExcuteInstall, which is
                    // always an empty string.
                    ret.IsSucceed = true;
                    ret.Message = DamSubtaskResultError.Success;
                    ret.LicenseContent = installResult.Item2;
                }
                else
                {
                    // A false result with no exception is recorded as UnknownErrorStr.
                    ret.Message = SubtaskErrorStr.UnknownErrorStr;
                }

                return ret;
            }
            catch (SoapException ex)
            {
                s_logger.Error(ex.Message);
                s_logger.Error(ex.Detail?.InnerText);
                // For a SOAP fault, Message holds the fault code name and ErrorCode holds the
                // exception message.
                ret.Message = ex.Code.Name;
                ret.ErrorCode = ex.Message;
                return ret;
            }
            catch (SubTaskException ex)
            {
                // This covers the SubTaskException that ExcuteInstall throws when the license path
                // is missing; its text becomes the message for this application only.
                ret.Message = ex.Message;
                return ret;
            }
            catch (WebException ex) when (ex.Status == WebExceptionStatus.ConnectFailure)
            {
                s_logger.Warn("Cannot connect to the device: DeviceId={0}, ApplicationId={1}, Message={2}", this.DeviceDto.DeviceId, app.ApplicationId, ex.Message);
                // A refused connection is rethrown so the whole subtask stops. Exceptions not
                // caught here also propagate.
                throw;
            }
        }

        /// <summary>
        /// A login application is only started or switched together with a device reboot, so this
        /// method gets credentials before any path that may reboot.
        /// </summary>
        private AppWithLicenseInfo InstallLoginApplication(ApplicationDto app, string storageUrlHttp, string storageUrlHttps, bool isHttps)
        {
            var ret = new AppWithLicenseInfo()
            {
                ApplicationId = app.ApplicationId,
                Version = app.Version,
                IsSucceed = false,
            };

            try
            {
                // Get installed application
                var installedApp = this.DisDevice.GetInstalledApp(app.ApplicationId.ToString());

                // Skip if no installed login application and no login application license.
                if (string.IsNullOrEmpty(app.LogicalPathOfLicense) && installedApp == null)
                {
                    s_logger.Info("skip installation because no installed application or license: ApplicationId={0}, Version={1}", app.ApplicationId, app.Version);

                    // With no license path and nothing installed, the entry is reported as
                    // NoApplicationLicenseErrorStr with IsSucceed false, which makes Execute
                    // report Failed.
                    ret.Message = DamSubtaskResultError.NoApplicationLicenseErrorStr;
                    return ret;
                }

                bool isStarted = installedApp != null
                    && installedApp.appDevInfo.status == ApplicationStatusType.Started;

                // Credentials are required when the application is running now or must be running
                // afterwards, since either case may lead to a reboot.
                bool needCredential = isStarted || app.NeedStart;

                SnmpParameters snmpParams = null;
                SnmpParameters snmpParamsForWrite = null;
                ICollection<CpcaCredentialDto> cpcaCreds = null;

                // check and get credentials
                if (needCredential && !GetCredentials(out snmpParams, out snmpParamsForWrite, out cpcaCreds))
                {
                    s_logger.Info("Can not get credentials: ApplicationId={0}, Version={1}", app.ApplicationId, app.Version);

                    // Failing to get credentials is reported as NeedRebootErrorStr, and nothing on
                    // the device is changed.
                    ret.Message = DamSubtaskResultError.NeedRebootErrorStr;
                    return ret;
                }

                // if meap has already installed
                if (installedApp != null && installedApp.appDevInfo.version == app.Version)
                {
                    // Same version: if it must start and is not started, it is started and the
                    // device rebooted. If it is started and NeedStart is false, it is left running
                    // and still reported as a success.
                    if (app.NeedStart && !isStarted)
                    {
                        var startResult = this.StartLoginApp(app.ApplicationId.ToString(), snmpParams, snmpParamsForWrite, cpcaCreds);

                        if (!startResult.Item1)
                        {
                            // failed by some of reason
                            ret.Message = startResult.Item2;
                            ret.ErrorCode = startResult.Item3;
                            return ret;
                        }

                        ret.IsSucceed = true;
                        ret.Message = DamSubtaskResultError.InstallApplicationErrorStr;
                        return ret;
                    }

                    // if need not start there is no need to reboot
                    ret.IsSucceed = true;
                    ret.Message = DamSubtaskResultError.InstallApplicationErrorStr;

                    return ret;
                }

                if (isStarted)
                {
                    // Switch to the default login application in order to install another.
                    var defaultLoginApp = this.DisDevice.GetDefaultLoginApp();

                    // A different or new version cannot replace a running login application, so
                    // the default login application is started and the device rebooted first. If
                    // there is no default, StartLoginApp fails with
                    // UninstallAppNoDefaultLoginAppErrorStr.
                    var startResult = this.StartLoginApp(defaultLoginApp?.appDevInfo.id, snmpParams, snmpParamsForWrite, cpcaCreds);

                    if (!startResult.Item1)
                    {
                        // failed by some of reason
                        ret.Message = startResult.Item2;
                        ret.ErrorCode = startResult.Item3;
                        return ret;
                    }
                }

                var installResult =
                    this.ExecuteLoginApplicationInstall(storageUrlHttp, storageUrlHttps, isHttps, app, snmpParams, snmpParamsForWrite, cpcaCreds);

                // IsSucceed carries the install outcome. Message is Success on both outcomes.
                ret.IsSucceed = installResult.Item1;
                ret.Message = DamSubtaskResultError.Success;
                ret.LicenseContent = installResult.Item2;

                return ret;
            }
            catch (SoapException ex)
            {
                s_logger.Error(ex.Message);
                s_logger.Error(ex.Detail?.InnerText);
                ret.Message = ex.Code.Name;
                ret.ErrorCode = ex.Message;
                return ret;
            }
            catch (SubTaskException ex)
            {
                ret.Message = ex.Message;
                return ret;
            }
            catch (WebException ex) when (ex.Status == WebExceptionStatus.ConnectFailure)
            {
                s_logger.Warn("Cannot connect to the device: DeviceId={0}, ApplicationId={1}, Message={2}", this.DeviceDto.DeviceId, app.ApplicationId, ex.Message);
                throw;
            }
        }

        private Tuple<bool, string, string> StartLoginApp(string appId, SnmpParameters snmpParams, SnmpParameters snmpParamsForWrite, ICollection<CpcaCredentialDto> cpcaCreds)
        {
            // A null or empty id returns a failure without touching the device. The tuple is
            // (success, message, error code).
            if (string.IsNullOrEmpty(appId))
            {
                return Tuple.Create<bool, string, string>(false, DamSubtaskResultError.UninstallAppNoDefaultLoginAppErrorStr, string.Empty);
            }

            // On this path both strings are empty and success is the result of
            // StartLoginApplication.
            return Tuple.Create<bool, string, string>(this.StartLoginApplication(appId, snmpParams, snmpParamsForWrite, cpcaCreds), string.Empty, string.Empty);
        }

        private bool StartLoginApplication(string appId, SnmpParameters snmpParams, SnmpParameters snmpParamsForWrite, ICollection<CpcaCredentialDto> cpcaCreds)
        {
            this.DisDevice.StartApp(appId);
            // StartApp is issued before the reboot. The returned value is only the Reboot outcome.
            return this.Reboot(snmpParams, snmpParamsForWrite, cpcaCreds);
        }

        private Tuple<bool, string> ExecuteLoginApplicationInstall(
            string storageUrlHttp,
            string storageUrlHttps,
            bool isHttps,
            ApplicationDto app,
            SnmpParameters snmpParams,
            SnmpParameters snmpParamsForWrite,
            ICollection<CpcaCredentialDto> cpcaCreds)
        {
            var installResult = this.ExcuteInstall(app, storageUrlHttp, storageUrlHttps, isHttps);

            if (installResult.Item1 && app.NeedStart)
            {
                // The reboot happens only after a successful install that must start the
                // application. Its result is ignored, so the returned tuple reflects the install
                // alone.
                this.Reboot(snmpParams, snmpParamsForWrite, cpcaCreds);
            }

            return installResult;
        }

        private Tuple<bool, string> ExcuteInstall(ApplicationDto app, string storageUrlHttp, string storageUrlHttps, bool isHttps)
        {
            if (string.IsNullOrEmpty(app.LogicalPathOfLicense))
            {
                // A missing license path throws SubTaskException, which both callers catch and
                // turn into a per-application failure message.
                throw new SubTaskException(DamSubtaskResultError.NoApplicationLicenseErrorStr);
            }

            // Stop MEAP
            if (this.DisDevice.GetInstalledApp(app.ApplicationId.ToString()) != null)
            {
                // An existing copy of the application is stopped before it is installed over.
                this.DisDevice.StopApp(app.ApplicationId.ToString());
            }

            bool isSuccessOneAccess = false;
            if (isHttps)
            {
                try
                {
                    // Each URL is the base URL joined directly to the logical path, with no
                    // separator added.
                    isSuccessOneAccess = this.DisDevice.InstallApplication(storageUrlHttps + app.LogicalPathOfApp, storageUrlHttps + app.LogicalPathOfLicense, app.NeedStart);
                }
                catch (SoapException)
                {
                    // Only a SoapException over HTTPS triggers one retry over HTTP. A
                    // SoapException from this retry propagates to the caller's SOAP handler.
                    isSuccessOneAccess = this.DisDevice.InstallApplication(storageUrlHttp + app.LogicalPathOfApp, storageUrlHttp + app.LogicalPathOfLicense, app.NeedStart);
                }
            }
            else
            {
                isSuccessOneAccess = this.DisDevice.InstallApplication(storageUrlHttp + app.LogicalPathOfApp, storageUrlHttp + app.LogicalPathOfLicense, app.NeedStart);
            }

            if (!isSuccessOneAccess)
            {
                // If API return false, check it was installed applciation by checkong  App ID and version is existing.
                isSuccessOneAccess = this.DisDevice.GetMeapApplicationInfo(app.ApplicationId.ToString(), app.Version) != null;
            }

            // The second item is always empty, so callers receive no license content from this
            // method.
            return Tuple.Create<bool, string>(isSuccessOneAccess, string.Empty);
        }
    }
}
