/*
 * Central list of message keys for subtask errors, all under the "printer:subtask" prefix, plus a
 * helper that builds communication exception keys from a reason. Each key is an expression-bodied
 * property returning a fixed string, so callers read it like a constant, though it cannot go where
 * a compile-time constant is required, such as attribute arguments or switch case labels.
 */
namespace Selnevel.BRIDEMEX.MC.Plugin.PrinterPlugin.DTO.MA;

public static class SubtaskErrorStr
{
    public static string NoContentErrorStr => "printer:subtask.log.task.content.error";

    public static string TimeoutErrorStr => "printer:subtask.log.timeout.error";

    public static string DeviceDownErrorStr => "printer:subtask.log.device.down.error";

    public static string DeviceConnectionErrorStr => "printer:subtask.log.device.connection.error";

    public static string SystemErrorStr => "printer:subtask.log.system.error";

    public static string ParameterErrorStr => "printer:subtask.log.parameter.error";

    public static string NGErrorStr => "printer:subtask.log.ng.error";

    public static string UnknownErrorStr => "printer:subtask.log.unknown.error";

    public static string InvalidSubtasksCount => "printer:subtask.log.invalid.subtasks.count";

    public static string MismatchMacAddrErrorStr => "printer:subtask.log.mismatch.mac.error";

    public static string WakeupDeviceErrorStr => "printer:subtask.log.device.wakeup.error";

    public static string NoPrinterErrorStr => "printer:subtask.log.no.printer.error";

    public static string DeviceNotSupportErrorStr => "printer:subtask.log.device.notsupport.error";

    public static string DeviceNotSupportOrWebServiceNotStartErrorStr => "printer:subtask.log.device.notsupport.webservice.notstart.error";

    public static string PlatformNotSupportErrorStr => "printer:subtask.log.not.support.platform.error";

    public static string GetTargetErrorStr => "printer:subtask.log.get.target.error";

    public static string GetDeviceErrorStr => "printer:subtask.log.get.device.error";

    public static string GetTokenErrorStr => "printer:subtask.log.get.token.error";

    public static string GetSmsCredentialErrorStr => "printer:subtask.log.get.sms.credential.error";

    public static string GetDeviceIpErrorStr => "printer:subtask.log.get.device.ip.error";

    public static string GetMacSerialErrorStr => "printer:subtask.log.get.mac.serial.error";

    public static string NeedSnmpReadPrivilegeErrorStr => "printer:subtask.log.need.snmp.read.privilege.error";

    public static string BasicAuthErrorStr => "printer:subtask.log.basic.auth.error";

    public static string WlsAuthErrorStr => "printer:subtask.log.wls.auth.error";

    public static string NeedSnmpWritePrivilegeErrorStr => "printer:subtask.log.need.snmp.write.privilege.error";

    public static string SaveStorageErrorStr => "printer:subtask.log.storage.error";

    public static string InvalidIpErrorStr => "printer:subtask.log.invalidip";

    /// <summary>
    /// Prefix that AddCommonError uses with an enum status, appending the lower-cased member name
    /// after a dot.
    /// </summary>
    public static string SubTaskStatusStr => "printer:subtask.status";

    /// <summary>
    /// Prefix for communication exception keys, extended by
    /// GetDeviceCommunicationExceptionDescription.
    /// </summary>
    public static string CommunicationExceptionReasonStr => "printer:subtask.device.communication.exception.reason";

    public static string NoAssociationErrorStr => "printer:subtask.log.noassotication";

    /// <summary>
    /// Appends the reason after a dot unchecked: "timeout" gives
    /// "printer:subtask.device.communication.exception.reason.timeout", and a null reason leaves
    /// the prefix with a trailing dot.
    /// </summary>
    public static string GetDeviceCommunicationExceptionDescription(string reason)
    {
        return CommunicationExceptionReasonStr + '.' + reason;
    }
}
