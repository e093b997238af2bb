/*
 * Stops applications on a device and records one result entry per requested app. Normal apps go
 * through the base's StartOrStopApplication with StopApplication. Login apps are never sent a stop
 * command; each is reported as failed with StopLoginAppError.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Selnevel.PelneNex.Protocol.Dis.Definitions.DslMl;
using Selnevel.BRIDEMEX.MC.Agent.Task;
using Selnevel.BRIDEMEX.MC.Plugin.PrinterDam.Agent.Commons;
using Selnevel.BRIDEMEX.MC.Plugin.PrinterDam.DTO.MA;
using EsmApplicationStatusType = Selnevel.PelneNex.Protocol.Dis.Definitions.Esm.ApplicationStatusType;

namespace Selnevel.BRIDEMEX.MC.Plugin.PrinterDam.Agent.ApplicationStop
{
    public class DamApplicationStopSubtask : StartStopApplicationSubtaskBase
    {
        protected override SubtaskResult Execute(Subtask i_subtask)
        {
            return Execute<StopApplicationResultDto>(i_subtask, StopNormalApps, StopLoginApps);
        }

        private void StopNormalApps(IEnumerable<StartStopApplicationDto> apps, List<PowerResultAppInfo> result)
        {
            result.AddRange(apps.Select(app => GetAppType(app)).Select(app => StartOrStopApplication(app, StopApplication)));
        }

        private void StopLoginApps(IEnumerable<StartStopApplicationDto> loginApps, List<PowerResultAppInfo> result)
        {
            // Each entry is built from the request alone, and its versions are joined into one
            // string, e.g. ["1.0","2.0"] becomes "1.0, 2.0".
            result.AddRange(
                loginApps.Select(
                    app =>
                        new PowerResultAppInfo
                        {
                            ApplicationId = app.Id,
                            Version = string.Join(", ", app.Versions),
                            IsSucceed = false,
                            Message = DamSubtaskResultError.StopLoginAppError,
                            Name = app.Name,
                            Type = app.Type
                        }));
        }

        private PowerResultAppInfo StopApplication(InstalledApplicationType appType, PowerResultAppInfo resultInfo)
        {
            // Installed status counts as already stopped, so only the message changes and
            // IsSucceed stays as passed in. Otherwise StopApp must return Stopped exactly, or the
            // app is marked as failed.
            if (appType.appDevInfo.status == ApplicationStatusType.Installed)
            {
                resultInfo.Message = DamSubtaskResultError.StopAppAlreadyStop;
            }
            else if (DisDevice.StopApp(appType.appDevInfo.id) != EsmApplicationStatusType.Stopped)
            {
                resultInfo.Message = DamSubtaskResultError.StopAppError;
                resultInfo.IsSucceed = false;
            }
            return resultInfo;
        }
    }
}
