/*
 * Starts applications on a device and records one result entry per requested app. Execute hands
 * the base class two handlers, one for normal apps and one for login apps. Each handler looks up
 * the installed app with GetAppType and runs StartApplication through the base's
 * StartOrStopApplication. For login apps there is a second step: when an app is reported as
 * Starting, the device is rebooted with credentials from the base. The apps are then read again
 * from the device, with retry, and any app that is not Started is changed to a failure.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Selnevel.PelneNex.Protocol.Dis.Definitions.DslMl;
using Selnevel.PelneNex.Protocol.Snmp.Smop;
using Selnevel.BRIDEMEX.MC.Agent.Task;
using Selnevel.BRIDEMEX.MC.DTO.MA.DeviceCredential;
using Selnevel.BRIDEMEX.MC.Plugin.Base.Agent.McTaskbase;
using Selnevel.BRIDEMEX.MC.Plugin.PrinterDam.Agent.Commons;
using Selnevel.BRIDEMEX.MC.Plugin.PrinterDam.DTO.MA;
using EsmApplicationStatusType = Selnevel.PelneNex.Protocol.Dis.Definitions.Esm.ApplicationStatusType;

namespace Selnevel.BRIDEMEX.MC.Plugin.PrinterDam.Agent.ApplicationStart
{
    public class DamApplicationStartSubtask : StartStopApplicationSubtaskBase
    {
        protected override SubtaskResult Execute(Subtask i_subtask)
        {
            return Execute<StartApplicationResultDto>(i_subtask, StartNormalApps, StartLoginApps);
        }

        private void StartNormalApps(IEnumerable<StartStopApplicationDto> apps, List<PowerResultAppInfo> result)
        {
            result.AddRange(apps.Select(app => GetAppType(app)).Select(app => StartOrStopApplication(app, StartApplication)));
        }

        private void StartLoginApps(IEnumerable<StartStopApplicationDto> loginApps, List<PowerResultAppInfo> result)
        {
            var normalAppResultInfos = new List<PowerResultAppInfo>();

            normalAppResultInfos.AddRange(loginApps.Select(app => GetAppType(app)).Select(app => StartOrStopApplication(app, StartApplication)));

            // The && short-circuits, so RebootDevice runs only when at least one app reported
            // Success. RebootDevice either returns true or throws, so the unchecked results are
            // used only when no app reported Success.
            if (normalAppResultInfos.Any(r => r.Message == DamSubtaskResultError.Success) && RebootDevice(loginApps))
            {
                result.AddRange(CheckStartAppResult(loginApps, normalAppResultInfos));
            }
            else
            {
                result.AddRange(normalAppResultInfos);
            }
        }

        private PowerResultAppInfo StartApplication(InstalledApplicationType appType, PowerResultAppInfo resultInfo)
        {
            var id = appType.appDevInfo.id;
            // An app that is already Started keeps the IsSucceed value it came with and only gets
            // the already-started message.
            if (appType.appDevInfo.status == ApplicationStatusType.Started)
            {
                resultInfo.Message = DamSubtaskResultError.StartAppAlreadyStart;
            }
            else
            {
                // Starting is accepted as well as Started; for login apps CheckStartAppResult
                // confirms the final state later. Any other returned status marks the app as
                // failed.
                switch (DisDevice.StartApp(id))
                {
                    case EsmApplicationStatusType.Started:
                    case EsmApplicationStatusType.Starting:
                        break;
                    default:
                        resultInfo.Message = DamSubtaskResultError.StartAppError;
                        resultInfo.IsSucceed = false;
                        break;
                }
            }
            return resultInfo;
        }

        private bool RebootDevice(IEnumerable<StartStopApplicationDto> loginApps)
        {
            var needReboot = true;
            // The status is read again from the device after the start calls. If no app is
            // Starting, true is returned without a reboot.
            if (GetAppTypes(loginApps).Any(app => app.appDevInfo.status == ApplicationStatusType.Starting))
            {
                SnmpParameters rwParam, roParam;
                ICollection<CpcaCredentialDto> credentialResult;
                // Missing credentials abort the whole subtask through the exception, not just one
                // app.
                if (!GetCredentials(out rwParam, out roParam, out credentialResult))
                {
                    s_logger.Info("Can not get credentials");
                    throw new SubTaskException(DamSubtaskResultError.SubtaskNoAuthInfo);
                }
                needReboot = Reboot(rwParam, roParam, credentialResult);
                if (!needReboot)
                {
                    throw new SubTaskException(DamSubtaskResultError.UninstallAppRestartErrorStr);
                }
            }
            return needReboot;
        }

        private List<PowerResultAppInfo> CheckStartAppResult(IEnumerable<StartStopApplicationDto> loginApps, List<PowerResultAppInfo> resultInfos)
        {
            var resultInfo = new List<PowerResultAppInfo>();

            foreach (var type in GetAppTypesWithRetry(loginApps))
            {
                // Results are matched by the string form of ApplicationId against the device id. A
                // requested app that the device no longer lists is left out of the output.
                var info = resultInfos.Where(r => r.ApplicationId.ToString() == type.appDevInfo.id).FirstOrDefault();
                if (info != null)
                {
                    // Only entries still marked successful are changed; an entry that already
                    // failed keeps its first message.
                    if (info.IsSucceed && type.appDevInfo.status != ApplicationStatusType.Started)
                    {
                        info.IsSucceed = false;
                        info.Message = DamSubtaskResultError.StartAppError;
                    }

                    resultInfo.Add(info);
                }
            }

            return resultInfo;
        }

        private List<InstalledApplicationType> GetAppTypes(IEnumerable<StartStopApplicationDto> loginApps)
        {
            var results = new List<InstalledApplicationType>();
            foreach (var app in loginApps)
            {
                var type = DisDevice.GetInstalledApp(app.Id.ToString(), app.InstalledAppVersion);
                if (type != null)
                {
                    results.Add(type);
                }
            }
            return results;
        }

        /// <summary>
        /// Each attempt reads every app again, and a successful attempt still waits 60 seconds
        /// before returning. A failed attempt waits millisecondsTimeout and tries again. With the
        /// defaults, retryTimes counts down from 10, which gives up to 10 attempts and 100 seconds
        /// of waiting before the last exception is rethrown. A retryTimes of 0 or less still makes
        /// one attempt.
        /// </summary>
        public List<InstalledApplicationType> GetAppTypesWithRetry(IEnumerable<StartStopApplicationDto> loginApps, int millisecondsTimeout = 10000, int retryTimes = 10)
        {
            Exception ex = null;
            List<InstalledApplicationType> results = new List<InstalledApplicationType>();
            do
            {
                try
                {
                    // The list is cleared so that a partial list from a failed attempt is not
                    // carried into the next one.
                    results.Clear();
                    foreach (var app in loginApps)
                    {
                        var type = DisDevice.GetInstalledApp(app.Id.ToString(), app.InstalledAppVersion);
                        if (type != null)
                        {
                            results.Add(type);
                        }
                    }
                    System.Threading.Thread.Sleep(60000);
                    return results;//normal return
                }
                catch (Exception e)
                {
                    System.Threading.Thread.Sleep(millisecondsTimeout);
                    ex = e;
                }
            }
            while (--retryTimes > 0);
            throw ex;
        }
    }
}
