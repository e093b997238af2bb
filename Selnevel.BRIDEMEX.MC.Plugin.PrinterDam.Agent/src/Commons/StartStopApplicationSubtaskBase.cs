/*
 * Runs a batch start or stop request for device applications described by JSON subtask content,
 * and turns the outcomes into a subtask result. Execute parses the content, asks the device which
 * apps are installed at a supported version, and writes result entries for the others. It then
 * passes the installed apps, split into Application and LoginApplication types, to two delegates
 * supplied by a subclass, together with the shared result list they add to. StartOrStopApplication
 * wraps one device call for one app and turns SOAP and general errors into failed entries.
 * IsInstalledApp writes Name and InstalledAppVersion onto each DTO, and later grouping and
 * GetAppType depend on those values.
 */
using Selnevel.PelneNex.Protocol.Dis.Definitions.DslMl;
using Selnevel.BRIDEMEX.MC.Agent.Task;
using Selnevel.BRIDEMEX.MC.DTO.MA;
using Selnevel.BRIDEMEX.MC.Plugin.Base.Agent.McTaskbase;
using Selnevel.BRIDEMEX.MC.Plugin.Printer.Agent.Scanner;
using Selnevel.BRIDEMEX.MC.Plugin.PrinterDam.DTO.MA;
using Selnevel.BRIDEMEX.MC.Plugin.PrinterPlugin.DTO.MA;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Web.Services.Protocols;

namespace Selnevel.BRIDEMEX.MC.Plugin.PrinterDam.Agent.Commons
{
    /// <summary>
    /// Defines the <see cref="StartStopApplicationSubtaskBase" />
    /// </summary>
    public abstract class StartStopApplicationSubtaskBase : DamSubtaskBase
    {
        /// <summary>
        /// The GetCommSettings
        /// </summary>
        /// <returns>The <see cref="CommSettingsDTO"/></returns>
        protected override CommSettingsDTO GetCommSettings()
        {
            // Requires TaskBase to be an ApplicationControlTaskBase; with any other type the `as`
            // cast yields null and reading CommSettings throws NullReferenceException.
            return (TaskBase as ApplicationControlTaskBase).CommSettings;
        }

        /// <summary>
        /// The Execute
        /// </summary>
        /// <typeparam name="T">.</typeparam>
        /// <param name="i_subtask">The i_subtask<see cref="Subtask"/></param>
        /// <param name="startOrStopNormalApps">The startOrStopNormalApps<see cref="Action{IEnumerable{StartStopApplicationDto}, List{PowerResultAppInfo}}"/></param>
        /// <param name="startOrStopLoginApps">The startOrStopLoginApps<see cref="Action{IEnumerable{StartStopApplicationDto}, List{PowerResultAppInfo}}"/></param>
        /// <returns>The <see cref="SubtaskResult"/></returns>
        protected SubtaskResult Execute<T>(Subtask i_subtask, Action<IEnumerable<StartStopApplicationDto>, List<PowerResultAppInfo>> startOrStopNormalApps, Action<IEnumerable<StartStopApplicationDto>, List<PowerResultAppInfo>> startOrStopLoginApps) where T : StartOrStopApplicationResultDtoBase, new()
        {
            var resultDto = new SubtaskResultDTO();
            var retApps = new List<PowerResultAppInfo>();
            // ret is given retApps when it is built, and every entry added to retApps below goes
            // into that list.
            var ret = new T()
            {
                Applications = retApps
            };
            var apps = SerializeContent(i_subtask.Contents);
            // These LINQ queries are deferred, so each enumeration of installedApps calls
            // IsInstalledApp again and queries the device again. The filters on
            // InstalledAppVersion only work because enumerating installedApps inside Except sets
            // that property first.
            var installedApps = apps.Where(app => IsInstalledApp(app));
            var uninstalledApps = apps.Except(installedApps);
            // IsInstalledApp sets "-" only when the device does not report the app. An app with an
            // empty Versions array keeps its deserialized InstalledAppVersion, so that value
            // decides which group it falls into.
            var unsupportVersionApps = uninstalledApps.Where(ni => ni.InstalledAppVersion == "-");
            var versionNotInstallApps = uninstalledApps.Except(unsupportVersionApps);
            // Apps missing from the device are still marked IsSucceed = true, with a not-found
            // message.
            retApps.AddRange(unsupportVersionApps.Select(app =>
            {
                return new PowerResultAppInfo()
                {
                    ApplicationId = app.Id,
                    Version = app.InstalledAppVersion,
                    IsSucceed = true,
                    Message = DamSubtaskResultError.StartStopAppNotFound,
                    Name = app.Name,
                    Type = app.Type
                };
            }));
            // Apps installed at a version outside Versions are also reported as succeeded.
            // TargetVersions lists the accepted versions, for example "1.0,2.0".
            retApps.AddRange(versionNotInstallApps.Select(app =>
            {
                return new PowerResultAppInfo()
                {
                    ApplicationId = app.Id,
                    Version = "-",
                    IsSucceed = true,
                    Message = "versionnotinstall",
                    Name = app.Name,
                    Type = app.Type,
                    TargetVersions = string.Join(",", app.Versions)
                };
            }));

            // When nothing can be operated on, the result is PartiallyFailed, even if every entry
            // recorded so far is marked succeeded.
            if (!installedApps.Any())
            {
                resultDto.AddDetail(ret);
                return MakeSubTaskResult(i_subtask, SubtaskResult.StatusCode.PartiallyFailed, resultDto);
            }

            var normalApps = installedApps.Where(c => c.Type == ApplicationDto.ApplicationType.Application);
            if (normalApps.Any())
            {
                // The delegate must add its own entries to retApps. Exceptions it does not catch
                // propagate out of Execute.
                startOrStopNormalApps(normalApps, retApps);
            }

            var loginApps = installedApps.Where(c => c.Type == ApplicationDto.ApplicationType.LoginApplication);
            if (loginApps.Any())
            {
                startOrStopLoginApps(loginApps, retApps);
            }

            // The not-found and version-mismatch entries count as succeeded, so a scan also runs
            // when only those entries exist.
            if (retApps.Any(result => result.IsSucceed)) {
                // 如果有处理成功的应用，执行一次扫描
                PrinterScannerTask.ScanOne(DeviceDto.DeviceId);
            }

            resultDto.AddDetail(ret);
            // Any failed entry makes the whole subtask Failed; otherwise it is Success.
            // PartiallyFailed is never produced on this path.
            return MakeSubTaskResult(i_subtask, retApps.Any(result => !result.IsSucceed) ? SubtaskResult.StatusCode.Failed : SubtaskResult.StatusCode.Success, resultDto);
        }

        /// <summary>
        /// 使用指定方法对指定应用开始或停止
        /// </summary>
        /// <param name="appType">应用信息</param>
        /// <param name="startOrStop">对应用进行启动或停止的方法，返回应用或启动结果</param>
        /// <returns>启动结果</returns>
        protected PowerResultAppInfo StartOrStopApplication(InstalledApplicationType appType, Func<InstalledApplicationType, PowerResultAppInfo, PowerResultAppInfo> startOrStop)
        {
            // The item is built before the try block, so a device id that is not a GUID throws out
            // of this method instead of being recorded as a failure. Any category other than
            // Normal is mapped to LoginApplication.
            var item = new PowerResultAppInfo
            {
                ApplicationId = Guid.Parse(appType.appDevInfo.id),
                Version = appType.appDevInfo.version,
                IsSucceed = true,
                Message = DamSubtaskResultError.Success,
                Name = appType.appDevInfo.name,
                Type = appType.appDevInfo.appType == MEAPApplicationCategoryType.Normal ? ApplicationDto.ApplicationType.Application : ApplicationDto.ApplicationType.LoginApplication
            };

            try
            {
                // The delegate gets an entry already filled in as a success. It can change that
                // entry or return a different one, and whatever it returns is used as the result.
                return startOrStop(appType, item);
            }
            catch (WebException e) when (e.Status == WebExceptionStatus.ConnectFailure)
            {
                s_logger.Warn("Cannot connect to the device: DeviceId={0}, ApplicationId={1}, Message={2}", DeviceDto.DeviceId, appType.appDevInfo.id, e.Message);

                // A connection failure is logged and rethrown, not recorded, so it ends the
                // caller's processing of the remaining apps.
                throw;
            }
            catch (SoapException se)
            {
                s_logger.Error(se.Message);
                s_logger.Error(se.Detail?.InnerText);
                // The SOAP fault code name goes into Message and the fault text goes into
                // ErrorCode.
                item.Message = se.Code.Name;
                item.ErrorCode = se.Message;
                item.IsSucceed = false;
            }
            catch (Exception e)
            {
                s_logger.Warn(e);
                item.Message = e.Message;
                item.IsSucceed = false;
            }

            // Reached only after a caught SOAP or general exception, with the entry already marked
            // as failed.
            return item;
        }

        /// <summary>
        /// The GetAppType
        /// </summary>
        /// <param name="app">The app<see cref="StartStopApplicationDto"/></param>
        /// <returns>The <see cref="InstalledApplicationType"/></returns>
        protected InstalledApplicationType GetAppType(StartStopApplicationDto app)
        {
            // Looks up by id and by the InstalledAppVersion that IsInstalledApp filled in earlier.
            return DisDevice.GetInstalledApp(app.Id.ToString(), app.InstalledAppVersion);
        }

        /// <summary>
        /// The SerializeContent
        /// </summary>
        /// <param name="content">The content<see cref="string"/></param>
        /// <returns>The <see cref="List{StartStopApplicationDto}"/></returns>
        protected List<StartStopApplicationDto> SerializeContent(string content)
        {
            if (string.IsNullOrWhiteSpace(content))
            {
                s_logger.Warn("Failed to get application");
                // Missing or blank content and an empty JSON array both throw the same
                // SubTaskException.
                throw new SubTaskException(DamSubtaskResultError.UninstallAppNoAppErrorStr);
            }

            var apps = JsonConvert.DeserializeObject<List<StartStopApplicationDto>>(content);
            if (!apps.Any())
            {
                throw new SubTaskException(DamSubtaskResultError.UninstallAppNoAppErrorStr);
            }

            return apps;
        }

        /// <summary>
        /// 是否是已安装的应用程序
        /// </summary>
        /// <param name="app">指定的应用程序</param>
        /// <returns>true，是已安装的应用程序；false，不是已安装的应用程序</returns>
        protected bool IsInstalledApp(StartStopApplicationDto app)
        {
            // 版本数组为空，表示当前机器型号可能不支持此应用，不需要查询设备
            if (app.Versions.Length == 0)
            {
                // No device query is made here, and InstalledAppVersion is left unchanged.
                return false;
            }
            // The lookup uses only the id; the version check happens below.
            var installedApp = DisDevice.GetInstalledApp(app.Id.ToString());
            if (installedApp != null)
            {
                // 填写all或者在支持的列表中的都可以操作
                if (app.Versions.Contains("all") || app.Versions.Contains(installedApp.appDevInfo.version))
                {
                    // Copying the device's name and version here lets GetAppType later request
                    // this exact version.
                    app.Name = installedApp.appDevInfo.name;
                    app.InstalledAppVersion = installedApp.appDevInfo.version;
                    return true;
                }

                // 安装了指定的应用不在版本支持范围内
                app.Name = installedApp.appDevInfo.name;
                // Name and version are still recorded, so Execute reports this app as
                // versionnotinstall with the device's version excluded from the operation.
                app.InstalledAppVersion = installedApp.appDevInfo.version;
                return false;
            }

            // 没有安装
            app.InstalledAppVersion = "-";
            // This "-" marker is what Execute tests to report the app as not found.
            return false;
        }
    }
}
