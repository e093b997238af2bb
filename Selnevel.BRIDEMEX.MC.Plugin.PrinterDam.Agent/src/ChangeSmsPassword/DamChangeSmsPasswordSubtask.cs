/*
 * Changes the SMS password on one printer device and records the new password as that device's
 * credential. Go looks the device up through RouterAPIFacade and checks it with PingToDevice using
 * the owning task's communication settings. It then calls SetRawPassword on a DisClient with the
 * new and current passwords from the task's Contents. Rejected passwords, SOAP faults and web
 * exceptions are each turned into error entries on one SubtaskResultDTO, which MakeSubTaskResult
 * wraps with a Success, Warning or Failed status. Contents and CommSettings are read from the
 * owning DamChangeSmsPasswordTask, so that task must have loaded them before Go runs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Web.Services.Protocols;
using Selnevel.PelneNex.Protocol.Dis;
using Selnevel.PelneNex.Protocol.Dis.Definitions.Esm;
using Selnevel.BRIDEMEX.MC.Agent.Task;
using Selnevel.BRIDEMEX.MC.DTO.MA;
using Selnevel.BRIDEMEX.MC.DTO.MA.DeviceCredential;
using Selnevel.BRIDEMEX.MC.Plugin.PrinterDam.Agent.Commons;
using Selnevel.BRIDEMEX.MC.Plugin.PrinterDam.DTO.MA;
using Selnevel.BRIDEMEX.MC.Plugin.PrinterPlugin.DTO.MA;
using Newtonsoft.Json;

namespace Selnevel.BRIDEMEX.MC.Plugin.PrinterDam.Agent.ChangeSmsPassword
{
    /// <summary>
    /// サーバー側データベースから指定デバイスの情報を取得し、<br/>
    /// ダムプリンタのご指定SMSパスワードを変更するサブタスクを定義する
    /// </summary>
    public class DamChangeSmsPasswordSubtask : SubtaskBase
    {
        private ChangeSmsPasswordDto Contents
        {
            get
            {
                // The direct cast throws InvalidCastException if the subtask belongs to any other
                // task type, and the value is whatever the task last loaded through SetContents.
                return ((DamChangeSmsPasswordTask)TaskBase).Contents;
            }
        }

        /// <summary>
        /// SMSパスワードエラーコードとエラーメッセージの組
        /// </summary>
        private static Dictionary<int, string> ErrorCode2ErrorMessageTable = new Dictionary<int, string> {
            { 1, "dam:dam-change-sms-password.tasklog.error.sub.too-short" },
            { 2, "dam:dam-change-sms-password.tasklog.error.sub.use-default" },
            { 3, "dam:dam-change-sms-password.tasklog.error.sub.same-chars" },
            { 4, "dam:dam-change-sms-password.tasklog.error.sub.no-uppercase" },
            { 5, "dam:dam-change-sms-password.tasklog.error.sub.no-lowercase" },
            { 6, "dam:dam-change-sms-password.tasklog.error.sub.no-numeric" },
            { 7, "dam:dam-change-sms-password.tasklog.error.sub.no-symbol" },
        };

        /// <summary>
        /// サブタスクを実行する
        /// </summary>
        /// <param name="i_subtask">実行タスク情報</param>
        /// <returns>実行結果</returns>
        public override SubtaskResult Go(Subtask i_subtask)
        {
            // Every error entry added below goes into this one DTO, which becomes the Result of
            // whichever status is returned.
            SubtaskResultDTO result = new SubtaskResultDTO();

            try
            {
                //サーバー側から指定デバイスを取得する
                DeviceDTO device = RouterAPIFacade.GetDevice(Guid.Parse(i_subtask.Target));
                // A missing device is a critical failure, reported before any contact with the
                // device.
                if (device == null)
                {
                    result.AddCommonError(SubtaskErrorStatus.CriticalError, SubtaskErrorStr.GetDeviceErrorStr);
                    return MakeSubTaskResult(i_subtask, SubtaskResult.StatusCode.Failed, result);
                }

                // The `as` cast yields null for any other task type, and the resulting
                // NullReferenceException reaches the general catch as a critical failure.
                CommSettingsDTO commSettings =(TaskBase as DamChangeSmsPasswordTask).CommSettings;

                // デバイスとの通信チェック及びデバイス設定保存サービスの確認
                DamSubtaskBase.PingToDeviceResult pingResult = DamSubtaskBase.PingToDevice(device, commSettings);

                //【SMSパスワード変更】に対応していない場合
                if (pingResult == DamSubtaskBase.PingToDeviceResult.NotSupported)
                {
                    // A device without the service ends with Warning, while a connection failure
                    // just below ends with Failed.
                    result.AddCommonError(SubtaskErrorStatus.NormalError, SubtaskErrorStr.DeviceNotSupportErrorStr);
                    return MakeSubTaskResult(i_subtask, SubtaskResult.StatusCode.Warning, result);
                }

                //【SMS通信不可】の場合
                if (pingResult == DamSubtaskBase.PingToDeviceResult.NoConnection)
                {
                    result.AddCommonError(SubtaskErrorStatus.NormalError, SubtaskErrorStr.DeviceConnectionErrorStr);
                    return MakeSubTaskResult(i_subtask, SubtaskResult.StatusCode.Failed, result);
                }

                // SMSパスワードを変更する
                SetRawPasswordResult raw = new DisClient(device.GetAddress(), "", 3f, 3.034f).SetRawPassword(Contents._NewPassword, Contents._CurrentPassword);

                // A false Result means the device rejected the new password. The general
                // policy-violation warning is always added first, followed by one entry for each
                // known code.
                if (false == raw.Result)
                {
                    //以下のエラー内容はSMSパスワードを変更するエラーに関連するので、研修レベルをResultに設定する
                    result.AddCommonError(SubtaskErrorStatus.Warn,DamSubtaskResultError.SmsPasswdPasswordPolicyViolation);
                    // A null or empty code array leaves only the general warning.
                    if (null != raw.ErrorCode && 0 != raw.ErrorCode.Length)
                    {
                        //SMSパスワードエラーコードとエラーメッセージの組と前後させず直接にエラーコードとエラーメッセージの組をループして
                        //結果リスト組につながったらその該当エラーを処理する。
                        List<int> errorCode = new HashSet<int>(raw.ErrorCode).ToList();
                        // Codes are deduplicated through the HashSet and then sorted, so the log
                        // order is stable. For example, codes {6, 1, 6, 9} become [1, 6, 9], which
                        // adds the too-short message and then the no-numeric message.
                        errorCode.Sort();
                        foreach (int err in errorCode)
                        {
                            // Codes with no entry in ErrorCode2ErrorMessageTable, such as 9, are
                            // skipped without any message.
                            if (ErrorCode2ErrorMessageTable.ContainsKey(err))
                            {
                                result.AddCommonError(SubtaskErrorStatus.Warn,ErrorCode2ErrorMessageTable[err]);
                            }
                        }
                    }
                    // The subtask ends as Failed even though every entry added for a rejected
                    // password has Warn level.
                    return MakeSubTaskResult(i_subtask, SubtaskResult.StatusCode.Failed, result);
                }

                //認証情報更新
                SetDeviceCredential(device.DeviceId, Contents._NewPassword);

                // The credential is stored only after the device accepts the change. If
                // SetDeviceCredential throws, the general catch reports a critical failure,
                // although the device already holds the new password.
                return MakeSubTaskResult(i_subtask, SubtaskResult.StatusCode.Success, result);
            }
            catch (SoapException excep)
            {
                // The fault message text itself is matched against known fault identifiers in
                // SoapFaultToSubtaskResult.
                result = SoapFaultToSubtaskResult(result, excep.Message);
                return MakeSubTaskResult(i_subtask, SubtaskResult.StatusCode.Failed, result);
            }
            catch (WebException excep) when (excep.Status == WebExceptionStatus.ConnectFailure)
            {
                // A refused connection and an HTTP protocol error are both reported as the device
                // not supporting the service, with Warning status. Any other WebException status
                // falls through to the general handler.
                result.AddCommonError(SubtaskErrorStatus.NormalError, SubtaskErrorStr.DeviceNotSupportErrorStr);
                return MakeSubTaskResult(i_subtask, SubtaskResult.StatusCode.Warning, result);
            }
            catch (WebException excep) when (excep.Status == WebExceptionStatus.ProtocolError)
            {
                result.AddCommonError(SubtaskErrorStatus.NormalError, SubtaskErrorStr.DeviceNotSupportErrorStr);
                return MakeSubTaskResult(i_subtask, SubtaskResult.StatusCode.Warning, result);
            }
            catch (Exception excep)
            {
                // Any other exception, including ones from the device check or the credential
                // update, fails the subtask with its raw message.
                result.AddCommonError(SubtaskErrorStatus.CriticalError, excep.Message);
                return MakeSubTaskResult(i_subtask, SubtaskResult.StatusCode.Failed, result);
            }
        }

        /// <summary>
        /// SOAPFaultメッセージから作成したSubtaskResultDTOを整形する
        /// </summary>
        /// <param name="result">SubtaskResultDTO</param>
        /// <param name="soapfault">SOAPFaultメッセージ</param>
        /// <returns>SubtaskResultDTO</returns>
        private SubtaskResultDTO SoapFaultToSubtaskResult(SubtaskResultDTO result, string soapfault)
        {
            // An unrecognised fault string keeps CriticalError and is logged unchanged as the
            // error text.
            SubtaskErrorStatus status = SubtaskErrorStatus.CriticalError;
            string error = soapfault;

            switch(soapfault)
            {
                case "SecurityPolicyOperation-2":
                    status = SubtaskErrorStatus.CriticalError;
                    error = DamSubtaskResultError.SmsPasswdLockout;
                    break;

                case "SecurityPolicyOperation-3":
                    status = SubtaskErrorStatus.Warn;
                    error = DamSubtaskResultError.SmsPasswdInvalidCurrentPasword;
                    break;

                case "SecurityPolicyOperation-4":
                     status = SubtaskErrorStatus.CriticalError;
                     error = DamSubtaskResultError.PasswordInvalidNewPassword;
                     break;

                case "SecurityPolicyOperation-5":
                    // This case adds two entries: an invalid-new-password warning here, and then
                    // the use-default key, which table code 2 also maps to.
                    result.AddCommonError(SubtaskErrorStatus.Warn, DamSubtaskResultError.PasswordInvalidNewPassword);
                    status = SubtaskErrorStatus.Warn;
                    error = "dam:dam-change-sms-password.tasklog.error.sub.use-default";
                    break;

                default:
                    break;
            }

            // Every fault except "SecurityPolicyOperation-5" adds exactly one entry here.
            result.AddCommonError(status, error);
            return result;
        }

        /// <summary>
        ///  実行結果を作成する
        /// </summary>
        /// <param name="i_subtask">実行タスク情報</param>
        /// <param name="code">実行結果コード</param>
        /// <param name="result">実行結果情報</param>
        /// <returns>実行結果</returns>
        private SubtaskResult MakeSubTaskResult(Subtask i_subtask, SubtaskResult.StatusCode code, object result)
        {
            // The task, subtask and target identifiers are copied from the incoming subtask so the
            // result can be matched back to it.
            return new SubtaskResult()
            {
                TaskId = i_subtask.TaskId,
                SubtaskId = i_subtask.SubtaskId,
                Target = i_subtask.Target,
                Status = code,
                Result = result
            };
        }

        /// <summary>
        /// 認証情報を更新する
        /// </summary>
        /// <param name="deviceId">デバイスID</param>
        /// <param name="password">SMSパスワード</param>
        private void SetDeviceCredential(Guid deviceId, string password)
        {
            SmsCredentialDto sms = new SmsCredentialDto()
            {
                Password = password
            };

            // AuthData holds the JSON form of SmsCredentialDto, an object with a single Password
            // property, sent with read-write privilege under protocol "sms".
            DeviceAuthInfoDto deviceAuth = new DeviceAuthInfoDto()
            {
                DeviceId = deviceId,
                Privilege = DeviceAuthInfoDto.AccessPrivilege.ReadWrite,
                Protocol = "sms",
                AuthData = JsonConvert.SerializeObject(sms)
            };

            RouterAPIFacade.SetDeviceCredential(deviceAuth);
        }

    }
}
