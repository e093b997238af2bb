/*
 * Uninstalls a requested set of applications from one device and builds one result entry per
 * application. Execute parses the JSON request, records apps the device does not report as
 * not-found successes, then splits the installed ones by type. Plain applications are stopped if
 * running and then uninstalled. Login applications that match a device default are refused, and
 * the rest go through PrepareForUninstallLoginApp before uninstall. All entries feed a single list
 * that decides the subtask status and whether the device is rescanned, while connection failures
 * are rethrown and end the whole subtask.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading;
using Selnevel.PelneNex.Protocol.Dis.Definitions.DslMl;

using Selnevel.BRIDEMEX.MC.Agent.Task;
using Selnevel.BRIDEMEX.MC.DTO.MA;
using Selnevel.BRIDEMEX.MC.Plugin.Base.Agent.McTaskbase;
using Selnevel.BRIDEMEX.MC.Plugin.Printer.Agent.Scanner;
using Selnevel.BRIDEMEX.MC.Plugin.PrinterDam.Agent.Commons;
using Selnevel.BRIDEMEX.MC.Plugin.PrinterDam.DTO.MA;
using Selnevel.BRIDEMEX.MC.Plugin.PrinterPlugin.DTO.MA;
using Newtonsoft.Json;

namespace Selnevel.BRIDEMEX.MC.Plugin.PrinterDam.Agent.ApplicationUninstall
{
    public partial class DamApplicationUninstallSubtask : DamSubtaskBase
    {
        /// <summary>
        /// The owning task is expected to be a DamApplicationUninstallTask, whose CommSettings are
        /// reused for this subtask's device communication.
        /// </summary>
        protected override CommSettingsDTO GetCommSettings()
        {
            return (TaskBase as DamApplicationUninstallTask).CommSettings;
        }

        protected override SubtaskResult Execute(Subtask i_subtask)
        {
            SubtaskResultDTO subtaskResultDto = new SubtaskResultDTO();
            var appWithLicenseInfos = new List<AppWithLicenseInfo>();
            var uninstallAppResultDto = new UninstallApplicationResultDto { Applications = appWithLicenseInfos };
            // SerializeContent throws SubTaskException for blank content or an empty list, so the
            // code below never runs with zero requested apps.
            var willUninstallApps = SerializeContent(i_subtask.Contents);
            // This query is deferred, so each later enumeration (Except, Any and the two Where
            // filters) asks the device again for every app.
            var installedUninstallApps = willUninstallApps.Where(app => IsInstalledApp(app));
            var notInstalledUninstallApps = willUninstallApps.Except(installedUninstallApps);
            // Apps the device does not know are marked IsSucceed true with the not-found message,
            // so they never push the status to PartiallyFailed.
            appWithLicenseInfos.AddRange(notInstalledUninstallApps.Select(app => new AppWithLicenseInfo { ApplicationId = Guid.Parse(app.Id), Version = app.Version, IsSucceed = true, Message = DamSubtaskResultError.StartStopAppNotFound }));
            // When nothing requested is installed, the status is Failed even though every entry
            // says succeeded; for example, two requested apps that are both absent give two
            // succeeded entries and a Failed subtask.
            if (!installedUninstallApps.Any())
            {
                uninstallAppResultDto.Applications = appWithLicenseInfos;
                subtaskResultDto.AddDetail(uninstallAppResultDto);
                return MakeSubTaskResult(i_subtask, SubtaskResult.StatusCode.Failed, subtaskResultDto);
            }

            // Plain applications are resolved to the device's installed record and uninstalled one
            // by one as AddRange enumerates the Select.
            var javaApps = installedUninstallApps.Where(c => c.Type == ApplicationDto.ApplicationType.Application);
            if (javaApps.Any())
            {
                appWithLicenseInfos.AddRange(javaApps.Select(app => GetAppType(app)).Select(app => UninstallApplication(app)));
            }

            var loginApps = installedUninstallApps.Where(c => c.Type == ApplicationDto.ApplicationType.LoginApplication);
            if (loginApps.Any())
            {
                // Defaults are fetched once and compared against each requested login app by Id
                // and Version strings.
                var deviceDefaultLoginApps = GetDefaultLoginApps();

                // A login app matching a device default on both Id and Version is never
                // uninstalled and is reported as failed.
                var determinedDefaultLoginApps = loginApps.Where(app => deviceDefaultLoginApps.Any(defaultApp => defaultApp.Id == app.Id && defaultApp.Version == app.Version));
                if (determinedDefaultLoginApps.Any())
                {
                    appWithLicenseInfos.AddRange(
                       determinedDefaultLoginApps.Select(
                            app =>
                                new AppWithLicenseInfo
                                {
                                    ApplicationId = Guid.Parse(app.Id),
                                    Version = app.Version,
                                    IsSucceed = false,
                                    Message = DamSubtaskResultError.UninstallAppNoDefaultLoginAppErrorStr
                                }));
                }
                var nondesignatedDefultLoginApps = loginApps.Except(determinedDefaultLoginApps);
                if (nondesignatedDefultLoginApps.Any())
                {
                    try
                    {
                        // If preparation throws SubTaskException, no remaining login app is
                        // uninstalled and each gets a failed entry carrying that exception's
                        // message.
                        var logodectUninstalledApps = PrepareForUninstallLoginApp(nondesignatedDefultLoginApps);

                        appWithLicenseInfos.AddRange(logodectUninstalledApps.Select(app => UninstallLoginApplication(app)));
                    }
                    catch (SubTaskException e)
                    {
                        appWithLicenseInfos.AddRange(nondesignatedDefultLoginApps
                            .Select(
                                app =>
                                    new AppWithLicenseInfo
                                        {
                                            ApplicationId = Guid.Parse(app.Id),
                                            Version = app.Version,
                                            IsSucceed = false,
                                            Message = e.Message
                                        }));
                    }
                }
            }

            subtaskResultDto.AddDetail(uninstallAppResultDto);
            // The rescan happens only when every entry succeeded, and not-found entries count as
            // successes.
            if (appWithLicenseInfos.All(ret => ret.IsSucceed))
            {
                PrinterScannerTask.ScanOne(DeviceDto.DeviceId);
            }
            // Any single failed entry makes the result PartiallyFailed; for example, three apps
            // with one stop failure give PartiallyFailed, and three clean uninstalls give Success.
            return MakeSubTaskResult(i_subtask, appWithLicenseInfos.Any(ret => !ret.IsSucceed) ? SubtaskResult.StatusCode.PartiallyFailed : SubtaskResult.StatusCode.Success, subtaskResultDto);
        }

        /// <summary>
        /// Unlike UninstallApplication, this does not stop the app first. The entry starts as
        /// failed, so every exception path except the rethrow leaves IsSucceed false.
        /// </summary>
        private AppWithLicenseInfo UninstallLoginApplication(InstalledApplicationType appType)
        {
            var appInfo = new AppWithLicenseInfo
            {
                ApplicationId =
                    Guid.Parse(appType.appDevInfo.id),
                Version = appType.appDevInfo.version,
                IsSucceed = false
            };

            try
            {
                ExecuteUninstall(appType, ref appInfo);
            }
            catch (WebException e) when (e.Status == WebExceptionStatus.ConnectFailure)
            {
                // The rethrown WebException is not a SubTaskException, so it escapes the catch in
                // Execute and aborts the subtask instead of becoming a result entry.
                s_logger.Warn(
                    "Cannot connect to the device: DeviceId={0}, ApplicationId={1}, Message={2}",
                    DeviceDto.DeviceId,
                    appType.appDevInfo.id,
                    e.Message);
                throw;
            }
            catch (System.Web.Services.Protocols.SoapException ex)
            {
                s_logger.Error(ex.Message);
                s_logger.Error(ex.Detail?.InnerText);

                // The SOAP fault code's name goes into Message and the fault text into ErrorCode.
                appInfo.Message = ex.Code.Name;
                appInfo.ErrorCode = ex.Message;
            }
            catch (Exception e)
            {
                s_logger.Warn(e);
                appInfo.Message = e.Message;
            }

            return appInfo;
        }

        /// <summary>
        /// The entry starts as failed; only ExecuteUninstall can set IsSucceed to true.
        /// </summary>
        private AppWithLicenseInfo UninstallApplication(InstalledApplicationType appType)
        {
            var appInfo = new AppWithLicenseInfo { ApplicationId = Guid.Parse(appType.appDevInfo.id), Version = appType.appDevInfo.version, IsSucceed = false };

            try
            {
                // A started app must be stopped before uninstall. If StopApp reports any status
                // other than Stopped, the method returns without attempting the uninstall.
                if (appType.appDevInfo.status == ApplicationStatusType.Started)
                {
                    var status = DisDevice.StopApp(appType.appDevInfo.id);
                    if (status != Selnevel.PelneNex.Protocol.Dis.Definitions.Esm.ApplicationStatusType.Stopped)
                    {
                        appInfo.Message = DamSubtaskResultError.UninstallAppStopAppErrorStr;
                        return appInfo;
                    }
                }

                ExecuteUninstall(appType, ref appInfo);
            }
            catch (WebException e) when (e.Status == WebExceptionStatus.ConnectFailure)
            {
                s_logger.Warn(
                    "Cannot connect to the device: DeviceId={0}, ApplicationId={1}, Message={2}",
                    DeviceDto.DeviceId,
                    appType.appDevInfo.id,
                    e.Message);
                throw;
            }
            catch (System.Web.Services.Protocols.SoapException ex)
            {
                s_logger.Error(ex.Message);
                s_logger.Error(ex.Detail?.InnerText);

                appInfo.Message = ex.Code.Name;
                appInfo.ErrorCode = ex.Message;
            }
            catch (Exception e)
            {
                s_logger.Warn(e);
                appInfo.Message = e.Message;
            }

            return appInfo;
        }

        /// <summary>
        /// Converts the device's default login apps into DTOs typed as LoginApplication so Execute
        /// can compare them with requested entries.
        /// </summary>
        private ICollection<InstalledApplicationDto> GetDefaultLoginApps()
        {
            return DisDevice.GetDefaultLoginApps().Select(
                app =>
                    new InstalledApplicationDto
                        {
                            Id = app.appDevInfo.id,
                            Version = app.appDevInfo.version,
                            Type = ApplicationDto.ApplicationType.LoginApplication
                        }).ToList();
        }

        /// <summary>
        /// Starts the device's default login app, throwing NotSupportedException with the
        /// no-default message when the device reports none.
        /// </summary>
        private void SelectDefaultLoginApp()
        {
            var defaultApp = DisDevice.GetDefaultLoginApp();
            if (defaultApp == null)
            {
                s_logger.Warn("Can not find default login application!");

                throw new NotSupportedException(DamSubtaskResultError.UninstallAppNoDefaultLoginAppErrorStr);
            }
            DisDevice.StartApp(defaultApp.appDevInfo.id);
        }

        private InstalledApplicationType GetAppType(InstalledApplicationDto app)
        {
            return DisDevice.GetInstalledApp(app.Id.ToString(), app.Version);
        }

        /// <summary>
        /// Apps the device returns null for are skipped, so the list can be shorter than the input.
        /// </summary>
        private List<InstalledApplicationType> GetAppTypes(IEnumerable<InstalledApplicationDto> loginApps)
        {
            var appTypes = new List<InstalledApplicationType>();
            foreach (var installedApplicationDto in loginApps)
            {
                var appType = DisDevice.GetInstalledApp(installedApplicationDto.Id.ToString(), installedApplicationDto.Version);
                if (appType != null)
                {
                    appTypes.Add(appType);
                }
            }

            return appTypes;
        }

        /// <summary>
        /// Each attempt rebuilds the list from scratch and returns after a fixed 60-second pause on
        /// success. After an exception it waits millisecondsTimeout and retries until retryTimes
        /// attempts are used, then throws the last exception. With the defaults, ten failures wait
        /// ten times 10 s, about 100 s, before throwing. A retryTimes of zero or less still allows
        /// one attempt.
        /// </summary>
        public List<InstalledApplicationType> GetAppTypesWithRetry(IEnumerable<InstalledApplicationDto> loginApps, int millisecondsTimeout = 10000, int retryTimes = 10)
        {
            Exception ex;
            var appTypes = new List<InstalledApplicationType>();
            do
            {
                try
                {
                    appTypes.Clear();
                    foreach (var installedApplicationDto in loginApps)
                    {
                        var appType = DisDevice.GetInstalledApp(installedApplicationDto.Id.ToString(), installedApplicationDto.Version);
                        if (appType != null)
                        {
                            appTypes.Add(appType);
                        }
                    }

                    Thread.Sleep(60 * 1000);
                    return appTypes;
                }
                catch (Exception e)
                {
                    Thread.Sleep(millisecondsTimeout);
                    ex = e;
                }
                retryTimes--;
            }
            while (retryTimes > 0);

            throw ex;
        }

        /// <summary>
        /// A non-empty license string from the device means success with that license. An empty or
        /// null result triggers a second check: if the app is gone, it counts as success without a
        /// license; if it is still installed, the entry gets the no-license message and IsSucceed
        /// is left as the caller set it.
        /// </summary>
        private void ExecuteUninstall(InstalledApplicationType installedApp, ref AppWithLicenseInfo withLicenseInfo)
        {
            var licenseContent = DisDevice.UninstallApplication(installedApp.appDevInfo.id);
            if (!string.IsNullOrEmpty(licenseContent)) // Uninstall successfully.
            {
                withLicenseInfo.IsSucceed = true;
                withLicenseInfo.LicenseContent = licenseContent;
                withLicenseInfo.Message = DamSubtaskResultError.Success;
            }
            else
            {
                if (!IsInstalledApp(installedApp.appDevInfo.id, installedApp.appDevInfo.version))
                {
                    withLicenseInfo.IsSucceed = true;
                    withLicenseInfo.Message = DamSubtaskResultError.UninstallSuccessButNoLicenseReturnStr;
                }
                else
                {
                    withLicenseInfo.Message = DamSubtaskResultError.UninstallAppNoLicenseErrorStr;
                }
            }
        }

        /// <summary>
        /// Despite its name, this deserializes the JSON array of requested apps from the subtask
        /// contents.
        /// </summary>
        private List<InstalledApplicationDto> SerializeContent(string content)
        {
            if (string.IsNullOrWhiteSpace(content))
            {
                s_logger.Warn("Failed to get application");
                throw new SubTaskException(DamSubtaskResultError.UninstallAppNoAppErrorStr);
            }

            var apps = JsonConvert.DeserializeObject<List<InstalledApplicationDto>>(content);
            if (!apps.Any())
            {
                throw new SubTaskException(DamSubtaskResultError.UninstallAppNoAppErrorStr);
            }
            return apps;
        }

        private bool IsInstalledApp(InstalledApplicationDto app)
        {
            return IsInstalledApp(app.Id.ToString(), app.Version);
        }

        /// <summary>
        /// An app counts as installed when the device returns application info for that exact id
        /// and version pair.
        /// </summary>
        private bool IsInstalledApp(string appId, string version)
        {
            return DisDevice.GetMeapApplicationInfo(appId, version) != null;
        }
    }
}
