using System.Linq;

namespace Selnevel.BRIDEMEX.MC.Plugin.PrinterDam.DTO.MA
{
    /// <summary>
    /// Resource identifiers of subtask result errors.
    /// </summary>
    public static class DamSubtaskResultError
    {
        /// <summary>
        /// Gets DistributeLicenseNoApplicationErrorStr.
        /// </summary>
        public static string DistributeLicenseNoApplicationErrorStr => "dam:licenses.component.error.get.applications";

        /// <summary>
        /// Gets NoApplicationLicenseErrorStr.
        /// </summary>
        public static string NoApplicationLicenseErrorStr => "dam:subtask.log.no.application.license.error";

        /// <summary>
        /// Gets NeedRebootErrorStr.
        /// </summary>
        public static string NeedRebootErrorStr => "dam:subtask.log.auth.or.need.reboot.error";

        /// <summary>
        /// Gets InstallApplicationErrorStr.
        /// </summary>
        public static string InstallApplicationErrorStr => "dam:subtask.log.install.application.error";

        /// <summary>
        /// Gets GetApplicationErrorStr.
        /// </summary>
        public static string GetApplicationErrorStr => "dam:subtask.log.get.application.error";

        /// <summary>
        /// Gets GetLicenseErrorStr.
        /// </summary>
        public static string GetLicenseErrorStr => "dam:subtask.log.get.license.error";

        /// <summary>
        /// Gets NoRelatedLicenseErrorStr.
        /// </summary>
        public static string NoRelatedLicenseErrorStr => "dam:damlicense-distribute.tasklog.no.related.license.error";

        /// <summary>
        /// Gets GetStorageUrlErrorStr.
        /// </summary>
        public static string GetStorageUrlErrorStr => "dam:subtask.log.get.storage.url.error";

        /// <summary>
        /// Gets SuccessResourceId.
        /// </summary>
        public static string Success => "dam:damlicense-distribute.tasklog.description.succeed";

        /// <summary>
        /// Gets not related to default login application.
        /// </summary>
        public static string UninstallDefaultLoginAppErrorStr => "dam:damapplication-uninstall.tasklog.defaultLoginApp.Error";

        /// <summary>
        /// Gets not find any licenses of the app.
        /// </summary>
        public static string UninstallAppNoLicenseErrorStr => "dam:damapplication-uninstall.tasklog.nolicense.return";

        /// <summary>
        /// Gets stop the application failed.
        /// </summary>
        public static string UninstallAppStopAppErrorStr => "dam:damapplication-uninstall.tasklog.stop.app.failed";

        /// <summary>
        /// Gets restart the application failed.
        /// </summary>
        public static string UninstallAppRestartErrorStr => "dam:damapplication-uninstall.tasklog.restart.failed";

        /// <summary>
        /// Gets not find the login default application from Dam when uninstall the application.
        /// </summary>
        public static string UninstallAppNoDefaultLoginAppErrorStr => "dam:damapplication-uninstall.tasklog.nodefaultloginapp";

        /// <summary>
        /// Gets not find the app when uninstall the application.
        /// </summary>
        public static string UninstallAppNoAppErrorStr => "dam:damapplication-uninstall.tasklog.noapp";

        /// <summary>
        /// Gets success uninstall app, but no license return.
        /// </summary>
        public static string UninstallSuccessButNoLicenseReturnStr => "dam:damapplication-uninstall.tasklog.success.nolicense";

        /// <summary>
        /// Restart device failed error string.
        /// </summary>
        public static string DistributeRestartFailed => "dam:damlicense-distribute.tasklog.restart.failed";

        /// <summary>
        /// No auth information.
        /// </summary>
        public static string SubtaskNoAuthInfo => "dam:subtask.log.no.auth.error";

        /// <summary>
        /// Start app failed.
        /// </summary>
        public static string StartAppFailed => "dam:soap.message.start.app.failed";

        /// <summary>
        /// Install app failed.
        /// </summary>
        public static string InstallAppFailed => "dam:soap.message.install.app.failed";

        /// <summary>
        /// Update license failed.
        /// </summary>
        public static string UpdateLicFailed => "dam:soap.message.update.lic.failed";

        /// <summary>
        /// Stop app failed.
        /// </summary>
        public static string StopAppsFailed => "dam:soap.message.stop.app.failed";

        /// <summary>
        /// Uninstall app failed.
        /// </summary>
        public static string UninstallAppFailed => "dam:soap.message.uninstall.app.failed";

        /// <summary>
        /// Get default login app failed.
        /// </summary>
        public static string GetDefaultLoginAppFailed => "dam:soap.message.get.default.loginapp.failed";

        /// <summary>
        /// Get installed app failed.
        /// </summary>
        public static string GetInstalledAppFailed => "dam:soap.message.get.installed.app.failed";

        /// <summary>
        /// Gets the error id.
        /// </summary>
        public static string StartStopAppNotFound => "dam:damapplication-startstop.tasklog.app.not.found";

        /// <summary>
        /// TaskLog for starting app failed.
        /// </summary>
        public static string StartAppError => "dam:damapplication-start.tasklog.start.failed";

        /// <summary>
        /// TaskLog for stopping app failed.
        /// </summary>
        public static string StopAppError => "dam:damapplication-stop.tasklog.stop.failed";

        /// <summary>
        /// TaskLog for stopping appafter login failed.
        /// </summary>
        public static string StopLoginAppError => "dam:damapplication-stop.tasklog.stop.login.error";

        /// <summary>
        /// TaskLog for app start failed due to already started.
        /// </summary>
        public static string StartAppAlreadyStart => "dam:damapplication-start.tasklog.already.started";

        /// <summary>
        /// TaskLog for app stop failed due to already stopped.
        /// </summary>
        public static string StopAppAlreadyStop => "dam:damapplication-stop.tasklog.already.stopped";

        /// <summary>
        /// The current password is invalid.
        /// </summary>
        public static string SmsPasswdInvalidCurrentPasword => "dam:dam-change-sms-password.tasklog.invalid-current-passwd";

        /// <summary>
        /// The new password is invalid.
        /// </summary>
        public static string PasswordInvalidNewPassword => "dam:dam-change-sms-password.tasklog.invalid-new-passwd";

        /// <summary>
        /// The number of authentication failures was exceeded.
        /// </summary>
        public static string SmsPasswdLockout => "dam:dam-change-sms-password.tasklog.lockout";

        /// <summary>
        /// The passwod does not meed the ruled of oassword.
        /// </summary>
        public static string SmsPasswdPasswordPolicyViolation => "dam:dam-change-sms-password.tasklog.password-policy";

        /// <summary>
        /// No deptId info.
        /// </summary>
        public static string SubtaskNoDeptIdInfo => "dam:subtask.log.no.deptId.error";
    }
}
