using System;
using System.Collections.Generic;
using System.Linq;
using Selnevel.PelneNex.Protocol.Dis.Definitions.DslMl;
using Selnevel.BRIDEMEX.MC.Plugin.Base.Agent.McTaskbase;
using Selnevel.BRIDEMEX.MC.Plugin.PrinterDam.DTO.MA;

namespace Selnevel.BRIDEMEX.MC.Plugin.PrinterDam.Agent.ApplicationUninstall
{
    public partial class DamApplicationUninstallSubtask
    {
        /// <summary>
        /// A started sign-in application cannot be uninstalled: the device's default sign-in application is
        /// selected and the device restarted first, then the applications are read again.
        /// </summary>
        private IEnumerable<InstalledApplicationType> PrepareForUninstallLoginApp(IEnumerable<InstalledApplicationDto> loginApps)
        {
            var appTypes = GetAppTypes(loginApps);
            if (!appTypes.Any(app => app.appDevInfo.status == ApplicationStatusType.Started))
            {
                return appTypes;
            }

            try
            {
                SelectDefaultLoginApp();
            }
            catch (NotSupportedException e)
            {
                throw new SubTaskException(e.Message);
            }

            if (!GetCredentials(out var snmpParamsForRead, out var snmpParamsForWrite, out var cpcaCredentials))
            {
                throw new SubTaskException(DamSubtaskResultError.SubtaskNoAuthInfo);
            }
            if (!Reboot(snmpParamsForRead, snmpParamsForWrite, cpcaCredentials))
            {
                throw new SubTaskException(DamSubtaskResultError.UninstallAppRestartErrorStr);
            }
            return GetAppTypesWithRetry(loginApps);
        }
    }
}
