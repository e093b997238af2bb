/*
 * Collects constant error identifiers, each a dotted string under the dcm: prefix, exposed as
 * static read-only properties so callers share one spelling per failure. No property has a setter,
 * so the values cannot change at run time.
 */
namespace Selnevel.BRIDEMEX.MC.Plugin.PrinterDcm.DTO.MA
{
    public static class DcmSubtaskResultError
    {
        /// <summary>
        /// The first five use explicit getters that return their literal on each read, while the
        /// get-only auto-properties below are assigned once when the type initializes. Callers see
        /// no difference between the two forms.
        /// </summary>
        public static string CreateDcmControllerErrorStr
        {
            get { return "dcm:subtask.log.create.controller.error"; }
        }

        public static string ImportFileErrorStr
        {
            get { return "dcm:subtask.log.import.error"; }
        }

        public static string ImportFileNotExistErrorStr
        {
            get { return "dcm:subtask.log.import.error.notexist"; }
        }

        public static string DeviceRebootErrorStr
        {
            get { return "dcm:subtask.log.reboot.error"; }
        }

        public static string ExportFileErrorStr
        {
            get { return "dcm:subtask.log.export.error"; }
        }

        /// <summary>
        /// Identifiers for reading the security policy, for a password failure during that read,
        /// and for an import that only partly succeeds.
        /// </summary>
        public static string GetSecurityPolicyErrorStr { get; } = "dcm:subtask.log.get.securitypolicy.error";
        public static string SecurityPolicyPasswordErrorStr { get; } = "dcm:subtask.log.get.securitypolicy.password.error";
        public static string ImportPatitiallyErrorStr { get; } = "dcm:subtask.log.import.partitially.error";

        /// <summary>
        /// BackUpNoSupportCommandErrorStr and SecurityPolicyNotSupportErrorStr sit directly under
        /// dcm: without the subtask.log segment the others carry, so a test for that prefix does
        /// not match them.
        /// </summary>
        public static string BackUpNoSupportCommandErrorStr { get; } = "dcm:backup.no.support.command.error";
        public static string DcmBackUpFailErrorStr { get; } = "dcm:subtask.log.dcm.backup.fail.error";
        public static string SecurityPolicyNotSupportErrorStr { get; } = "dcm:securitypolicy.no.support.command.error";
        /// <summary>
        /// Authentication failures have a general key plus invalid-password and lockout keys that
        /// begin with its full text.
        /// </summary>
        public static string SecurityPolicyAuthenticationErrorStr { get; } = "dcm:subtask.log.securitypolicy.authentication.fail";
        public static string SecurityPolicyAuthenticationPasswordErrorStr { get; } = "dcm:subtask.log.securitypolicy.authentication.fail.invalid.password";
        public static string SecurityPolicyAuthenticationLockoutErrorStr { get; } = "dcm:subtask.log.securitypolicy.authentication.fail.lockout";
        /// <summary>
        /// Change-password failures follow the same pattern: the policy, lockout, current-password
        /// and parameter keys all extend the general changepassword.fail text, so a prefix test on
        /// the general key also matches them.
        /// </summary>
        public static string SecurityPolicyChangePasswordPolicyErrorStr { get; } = "dcm:subtask.log.securitypolicy.changepassword.fail.invalid.policy";
        public static string SecurityPolicyChangePasswordLockoutErrorStr { get; } = "dcm:subtask.log.securitypolicy.changepassword.fail.lockout";
        public static string SecurityPolicyChangePasswordCurrentPasswordErrorStr { get; } = "dcm:subtask.log.securitypolicy.changepassword.fail.invalid.currentpassword";
        public static string SecurityPolicyChangePasswordParameterErrorStr { get; } = "dcm:subtask.log.securitypolicy.changepassword.fail.invalid.parameter";
        public static string SecurityPolicyChangePasswordErrorStr { get; } = "dcm:subtask.log.securitypolicy.changepassword.fail";
        /// <summary>
        /// Separate not-supported identifiers for the dcm and sp abilities.
        /// </summary>
        public static string DcmAbilityNotSupportErrorStr { get; } = "dcm:subtask.log.dcm.not.support.error";
        public static string SPAbilityNotSupportErrorStr { get; } = "dcm:subtask.log.sp.not.support.error";
        /// <summary>
        /// These two end in hyphenated segments, one for several keys sharing a usage and one for a
        /// key whose usage already exists.
        /// </summary>
        public static string KeysHaveSameUsageErrorStr { get; } = "dcm:subtask.log.key.keys-with-same-usage";
        public static string KeysDeviceHasSameUsageErrorStr { get; } = "dcm:subtask.log.key.key-exist-same-usage";
    }
}
