/*
 * Changes a device's security-policy administrator password for one target of a batch task. Go
 * looks up the device and gets read-only SNMP parameters, then reads the subtask contents and
 * finds the security-policy endpoint over SNMP. It then picks a WLS credential that can open a
 * security-policy session, gets a token for it, signs in as security administrator with the
 * current password and finally sets the new one. Each failure becomes a Failed SubtaskResult with
 * one common error, built by CreateResult, and the catch blocks map thrown exceptions to such
 * results. The token taken in Go is cancelled in finally. The communication settings are read from
 * the owning SecurityPolicyChangePasswordTask, so TaskBase must be of that type.
 */
using Selnevel.PelneNex.Protocol.Snmp.Smop;
using Selnevel.PelneNex.Protocol.Wls.WlsAccess.Access;
using Selnevel.BRIDEMEX.MC.Agent.Task;
using Selnevel.BRIDEMEX.MC.DTO.MA;
using Selnevel.BRIDEMEX.MC.DTO.MA.DeviceCredential;
using Selnevel.BRIDEMEX.MC.Plugin.Base.Agent.McTaskbase;
using Selnevel.BRIDEMEX.MC.Plugin.Printer.Agent.Commons;
using Selnevel.BRIDEMEX.MC.Plugin.Printer.Agent.Commons.Snmp;
using Selnevel.BRIDEMEX.MC.Plugin.Printer.Agent.Commons.Wls;
using Selnevel.BRIDEMEX.MC.Plugin.PrinterDcm.Agent.Commons;
using Selnevel.BRIDEMEX.MC.Plugin.PrinterDcm.DTO.MA;
using Selnevel.BRIDEMEX.MC.Plugin.PrinterDcm.DTO.MA.SecurityPolicyChangePassword;
using Selnevel.BRIDEMEX.MC.Plugin.PrinterPlugin.DTO.MA;
using Selnevel.BRIDEMEX.Protocol.Config.Common.Data;
using Selnevel.BRIDEMEX.Protocol.Config.SecurityPolicy;
using Selnevel.BRIDEMEX.Protocol.Config.SecurityPolicy.Data.AuthAdmin;
using Selnevel.BRIDEMEX.Protocol.Config.SecurityPolicy.Data.ChangePassword;
using Newtonsoft.Json;
using NLog;
using System;
using System.IdentityModel.Tokens;
using System.Linq;
using System.Net;
using System.Security.Cryptography.X509Certificates;
using System.ServiceModel;
using System.Web.Services;
using System.Web.Services.Protocols;

namespace Selnevel.BRIDEMEX.MC.Plugin.PrinterDcm.Agent.SecurityPolicyChangePassword
{
    public class SecurityPolicyChangePasswordSubTask : SubtaskBase
    {
        /// <summary>
        /// Exact exception message that CheckCredentialPermission treats as a device-side failure
        /// rather than a bad credential, so it stops the credential search.
        /// </summary>
        const string SERVER_ERROR = "Server Error";
        private static Logger logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Runs the whole change for the device named by i_subtask.Target and always returns a
        /// result rather than throwing. Every early return and every catch yields
        /// StatusCode.Failed; only the path through a successful ChangeSecAdminPassword yields
        /// Success.
        /// </summary>
        public override SubtaskResult Go(Subtask i_subtask)
        {
            // Declared outside the try so finally can reach them; finally passes them to
            // CancelToken even when the failure came before they were set, so they may still be
            // null there.
            WlsClientWrapper wlsClient = null;
            SecurityToken token = null;
            try
            {
                PreferenceInfo preferenceInfo;
                // Target must be a Guid string; any other text makes Guid.Parse throw
                // FormatException, which the last catch reports as UnknownErrorStr.
                DeviceDTO deviceDto = RouterAPIFacade.GetDevice(Guid.Parse(i_subtask.Target));
                if (deviceDto == null)
                {
                    SubtaskResultDTO subtaskResultDTO = new SubtaskResultDTO();
                    subtaskResultDTO.AddCommonError(SubtaskErrorStatus.Unexpected, SubtaskErrorStr.GetDeviceErrorStr);
                    return CreateResult(i_subtask, SubtaskResult.StatusCode.Failed, subtaskResultDTO);
                }

                IPAddress iPAddr = deviceDto.GetAddress();
                // A TaskBase of any other type throws InvalidCastException here, which also ends
                // up as the unknown error.
                CommSettingsDTO commSettings = ((SecurityPolicyChangePasswordTask)TaskBase).CommSettings;
                // Only read-only SNMP privilege is asked for, using the task-wide timeout and
                // retry count; a null result is reported as an authentication error that says SNMP
                // read privilege is needed.
                SnmpParameters snmpParams = Selnevel.BRIDEMEX.MC.Plugin.Printer.Agent.Commons.Snmp.Device.GetSnmpParameters(deviceDto.DeviceId, DeviceAuthInfoDto.AccessPrivilege.ReadOnly, commSettings.Timeout, commSettings.Retries);
                if (snmpParams == null)
                {
                    logger.Warn("Fail to get snmpParams");
                    SubtaskResultDTO subtaskResultDTO = new SubtaskResultDTO();
                    subtaskResultDTO.AddCommonError(SubtaskErrorStatus.AuthError, SubtaskErrorStr.NeedSnmpReadPrivilegeErrorStr);
                    return CreateResult(i_subtask, SubtaskResult.StatusCode.Failed, subtaskResultDTO);
                }

                // Throws SubTaskException for empty, unreadable or unsupported contents; the
                // SubTaskException catch turns its message into the Failed result. This runs after
                // the device and SNMP checks, so those errors are reported first.
                SecurityPolicyChangePasswordDto securityPolicyChangePasswordDto = GetSubtaskContent(i_subtask);
                SecurityPolicyControl control = CreateControl(iPAddr, snmpParams);
                EndPointInfo endPointInfo;
                // endPointInfo filled here is reused both by the credential test and by the final
                // SecurityPolicyClient, so this must succeed before either runs.
                SecurityPolicyResult endPointResult = control.GetEndPoint(out endPointInfo, out preferenceInfo);
                if (endPointResult != SecurityPolicyResult.OK)
                {
                    return CreateErrorResultBySecurityPolicyResult(i_subtask, endPointResult);
                }

                // The WLS port depends on the Platform value from the subtask contents.
                wlsClient = new WlsClientWrapper(iPAddr, DcmService.Port(securityPolicyChangePasswordDto.Platform));
                // The lambda is the test applied to a credential; it captures wlsClient, iPAddr,
                // snmpParams and endPointInfo so every test targets the same device and endpoint.
                // A test that meets SERVER_ERROR throws instead of returning false, and that
                // exception reaches the catches below.
                WLSCredential wlsCredential = Selnevel.BRIDEMEX.MC.Plugin.Printer.Agent.Commons.Wls.Device.GetValidWlsCredential(wlsClient, deviceDto.DeviceId,
                    cred => CheckCredentialPermission(wlsClient, cred, iPAddr, snmpParams, endPointInfo), "wls");
                if (wlsCredential == null)
                {
                    logger.Warn("Get wlsCredential error");
                    SubtaskResultDTO subtaskResultDTO = new SubtaskResultDTO();
                    subtaskResultDTO.AddCommonError(SubtaskErrorStatus.AuthError, SubtaskErrorStr.WlsAuthErrorStr);
                    return CreateResult(i_subtask, SubtaskResult.StatusCode.Failed, subtaskResultDTO);
                }

                WlsCredentialDto wlsCredentialDto = Selnevel.BRIDEMEX.MC.Plugin.Printer.Agent.Commons.Wls.Device.WlsCredentialToDto(wlsCredential);
                // A fresh token for the chosen credential; the one taken while testing it was
                // already cancelled inside CheckCredentialPermission. This token is the one
                // cancelled in finally.
                token = DcmService.GetToken(wlsClient, iPAddr, wlsCredential, snmpParams);
                if (token == null)
                {
                    logger.Warn("Fail to get SecurityToken");
                    SubtaskResultDTO subtaskResultDTO = new SubtaskResultDTO();
                    subtaskResultDTO.AddCommonError(SubtaskErrorStatus.AuthError, SubtaskErrorStr.GetTokenErrorStr);
                    return CreateResult(i_subtask, SubtaskResult.StatusCode.Failed, subtaskResultDTO);
                }
                // The session carries both the token and the plain username and password of the
                // chosen credential.
                AuthInfo authInfo = new AuthInfo
                {
                    Type = AuthType.WLS,
                    Token = token,
                    UserName = wlsCredentialDto.Username,
                    Password = wlsCredentialDto.Password,
                };

                // The using block disposes the client on every return inside it, before finally
                // cancels the token.
                using (var client = new SecurityPolicyClient(endPointInfo, new WsAccessInfo(), authInfo, deviceDto.DeviceId.ToString()))
                {
                    // Administrator sign-in must pass before the change is attempted; the same
                    // current password is sent again to ChangeSecAdminPassword.
                    var authAdminResult = client.AuthSecAdmin(securityPolicyChangePasswordDto._CurrentPassword);
                    // Example: the device answers OK_NO_PASSWORD while the contents hold a
                    // non-empty current password, so the check fails and
                    // CreateErrorResultByAuthAdminResult reports a password error.
                    if (!CheckAuthAdminResult(authAdminResult.Result, securityPolicyChangePasswordDto._CurrentPassword))
                    {
                        return CreateErrorResultByAuthAdminResult(i_subtask, authAdminResult);
                    }

                    var result = client.ChangeSecAdminPassword(securityPolicyChangePasswordDto._CurrentPassword, securityPolicyChangePasswordDto._NewPassword);
                    if (result.Result != Protocol.Config.SecurityPolicy.Data.ChangePassword.Result.OK)
                    {
                        return CreateErrorResultByChangePasswordResult(i_subtask, result);
                    }

                    SubtaskResultDTO subtaskResultDTO = new SubtaskResultDTO();
                    // The only Success path carries a detail with Result set to true and no common
                    // error.
                    subtaskResultDTO.AddDetail(new DTO.MA.SecurityPolicyChangePassword.SecurityPolicyChangePasswordResultDto() { Result = true });
                    return CreateResult(i_subtask, SubtaskResult.StatusCode.Success, subtaskResultDTO);
                }
            }
            catch (SoapException sex)
            {
                // A SoapException with no detail is reported with the generic unknown error.
                logger.Error(sex.Detail?.InnerText ?? sex.Message);
                SubtaskResultDTO subtaskResultDTO = new SubtaskResultDTO();
                // When a detail is present, its inner text is turned into a message by
                // SoapExceptionHandler with the "dcm" key.
                var error = sex.Detail != null ? SoapExceptionHandler.GetErrorMessage(sex.Detail.InnerText, "dcm") : SubtaskErrorStr.UnknownErrorStr;
                subtaskResultDTO.AddCommonError(SubtaskErrorStatus.Unexpected, error);
                return CreateResult(i_subtask, SubtaskResult.StatusCode.Failed, subtaskResultDTO);
            }
            catch (SubTaskException sex)
            {
                logger.Error(sex);
                SubtaskResultDTO subtaskResultDTO = new SubtaskResultDTO();
                // The message is already one of the SubtaskErrorStr strings chosen by
                // GetSubtaskContent, so it is passed on as is.
                subtaskResultDTO.AddCommonError(SubtaskErrorStatus.Unexpected, sex.Message);
                return CreateResult(i_subtask, SubtaskResult.StatusCode.Failed, subtaskResultDTO);
            }
            catch (AggregateException aex) when (aex.InnerException.GetType() == typeof(SoapException))
            {
                // The filter compares exact types, so only an inner exception that is exactly
                // SoapException lands here; it is then handled like the direct SoapException case
                // above. Other AggregateExceptions fall through to the last catch.
                logger.Error(aex.InnerException);
                SoapException soapException = aex.InnerException as SoapException;
                logger.Error(soapException.Detail?.InnerText ?? soapException.Message);
                SubtaskResultDTO subtaskResultDTO = new SubtaskResultDTO();
                var error = soapException.Detail != null ? SoapExceptionHandler.GetErrorMessage(soapException.Detail.InnerText, "dcm") : SubtaskErrorStr.UnknownErrorStr;
                subtaskResultDTO.AddCommonError(SubtaskErrorStatus.Unexpected, error);
                return CreateResult(i_subtask, SubtaskResult.StatusCode.Failed, subtaskResultDTO);
            }
            catch (DeviceCommunicationException ex) when (ex.Reason == DeviceCommunicationException.REASON.Timeout)
            {
                // Only a timeout gets its own message; other DeviceCommunicationException reasons
                // fall through to the unknown error.
                logger.Error(ex, "cannot connect to the device");
                SubtaskResultDTO subtaskResultDTO = new SubtaskResultDTO();
                subtaskResultDTO.AddCommonError(SubtaskErrorStatus.Unexpected, SubtaskErrorStr.GetDeviceCommunicationExceptionDescription("timeout"));
                return CreateResult(i_subtask, SubtaskResult.StatusCode.Failed, subtaskResultDTO);
            }
            catch (Exception ex)
            {
                logger.Error(ex);
                SubtaskResultDTO subtaskResultDTO = new SubtaskResultDTO();
                subtaskResultDTO.AddCommonError(SubtaskErrorStatus.Unexpected, SubtaskErrorStr.UnknownErrorStr);
                return CreateResult(i_subtask, SubtaskResult.StatusCode.Failed, subtaskResultDTO);
            }
            finally
            {
                // Runs after every return above, on success and on failure alike.
                DcmService.CancelToken(wlsClient, token);
            }
        }

        /// <summary>
        /// Get SecurityPolicy value from the Content
        /// </summary>
        /// <param name="i_subtask">Subtask</param>
        /// <returns>SecurityPolicy value</returns>
        protected SecurityPolicyChangePasswordDto GetSubtaskContent(Subtask i_subtask)
        {
            // Whitespace-only contents count as missing, the same as null or empty.
            if (string.IsNullOrWhiteSpace(i_subtask.Contents))
            {
                logger.Warn("Invalid content");
                throw new SubTaskException(SubtaskErrorStr.NoContentErrorStr);
            }

            try
            {
                // Contents holding the JSON literal null give a null object, so the IsSupport
                // check throws NullReferenceException; the last catch reports that as
                // NoContentErrorStr.
                SecurityPolicyChangePasswordDto securityPolicyChangePasswordDto = JsonConvert.DeserializeObject<SecurityPolicyChangePasswordDto>(i_subtask.Contents);
                if (!securityPolicyChangePasswordDto.IsSupport)
                {
                    logger.Warn("Device not support");
                    throw new SubTaskException(SubtaskErrorStr.DeviceNotSupportErrorStr);
                }

                return securityPolicyChangePasswordDto;
            }
            catch (SubTaskException)
            {
                // Rethrown unchanged so the not-supported message is not replaced with
                // NoContentErrorStr by the next catch.
                throw;
            }
            catch (Exception ex)
            {
                logger.Warn(ex);
                // Any parse failure is reported to the caller as missing contents; the cause is
                // only logged.
                throw new SubTaskException(SubtaskErrorStr.NoContentErrorStr);
            }
        }

        /// <summary>
        /// Create SecurityPolicyControl
        /// </summary>
        /// <param name="iPAddress">device ip address</param>
        /// <param name="snmpParams">device snmp param</param>
        /// <returns>Created SecurityPolicyControl</returns>
        private SecurityPolicyControl CreateControl(IPAddress iPAddress, SnmpParameters snmpParams)
        {
            // The control gets a default WsAccessInfo together with the SNMP parameters already
            // fetched by Go.
            var accessInfo = new AccessInfo
            {
                WsAccessInfo = new WsAccessInfo(),
                SnmpParams = snmpParams,
            };
            // EFI devices get an EfiInfo with IsEfi set; others get null. Both use the IP address
            // text as the device name.
            if (Selnevel.BRIDEMEX.MC.Plugin.Printer.Agent.Commons.Device.IsEfi(iPAddress, snmpParams))
            {
                return new SecurityPolicyControl(iPAddress, accessInfo, new EfiInfo() { IsEfi = true }, iPAddress.ToString());
            }
            else
            {
                return new SecurityPolicyControl(iPAddress, accessInfo, null, iPAddress.ToString());
            }
        }

        /// <summary>
        /// Create error result by SecurityPolicyResult
        /// </summary>
        /// <param name="i_subtask">Subtask</param>
        /// <param name="spResult">SecurityPolicyResult</param>
        /// <returns>SubtaskResult</returns>
        private SubtaskResult CreateErrorResultBySecurityPolicyResult(Subtask i_subtask, SecurityPolicyResult spResult)
        {
            // Maps a non-OK endpoint lookup to a Failed result: NotSupport and Timeout get their
            // own strings, and every other value gets the control-creation error. All three use
            // the Unexpected status.
            SubtaskResultDTO subtaskResultDTO = new SubtaskResultDTO();
            if (spResult == SecurityPolicyResult.NotSupport)
            {
                subtaskResultDTO.AddCommonError(SubtaskErrorStatus.Unexpected, SubtaskErrorStr.DeviceNotSupportErrorStr);
                return CreateResult(i_subtask, SubtaskResult.StatusCode.Failed, subtaskResultDTO);
            }
            else if (spResult == SecurityPolicyResult.Timeout)
            {
                subtaskResultDTO.AddCommonError(SubtaskErrorStatus.Unexpected, SubtaskErrorStr.TimeoutErrorStr);
                return CreateResult(i_subtask, SubtaskResult.StatusCode.Failed, subtaskResultDTO);
            }
            else
            {
                subtaskResultDTO.AddCommonError(SubtaskErrorStatus.Unexpected, DcmSubtaskResultError.CreateDcmControllerErrorStr);
                return CreateResult(i_subtask, SubtaskResult.StatusCode.Failed, subtaskResultDTO);
            }
        }

        /// <summary>
        /// Check authAdmin result
        /// </summary>
        /// <param name="result">authAdmin result</param>
        /// <returns>authAdmin result is success or not</returns>
        private bool CheckAuthAdminResult(Protocol.Config.SecurityPolicy.Data.AuthAdmin.Result result, string currentPassword)
        {
            // Sign-in counts as passed for OK and OK_INVALID_PASSWORD_POLICY, and for
            // OK_NO_PASSWORD only when the supplied current password is null or empty. Any other
            // value, including OK_NO_PASSWORD with a non-empty password, fails.
            if (result == Protocol.Config.SecurityPolicy.Data.AuthAdmin.Result.OK ||
                result == Protocol.Config.SecurityPolicy.Data.AuthAdmin.Result.OK_INVALID_PASSWORD_POLICY ||
                (result == Protocol.Config.SecurityPolicy.Data.AuthAdmin.Result.OK_NO_PASSWORD && string.IsNullOrEmpty(currentPassword)))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Create error result by authAdmin result
        /// </summary>
        /// <param name="i_subtask">Subtask</param>
        /// <param name="authAdminResult">authAdmin result</param>
        /// <returns>SubtaskResult</returns>
        private SubtaskResult CreateErrorResultByAuthAdminResult(Subtask i_subtask, AuthAdminResult authAdminResult)
        {
            SubtaskResultDTO subtaskResultDTO = new SubtaskResultDTO();
            // All cases use the AuthError status. OK_NO_PASSWORD reaches this switch only after
            // CheckAuthAdminResult rejected it because a non-empty password was supplied, so it is
            // grouped with the wrong-password case.
            switch (authAdminResult.Result)
            {
                case Protocol.Config.SecurityPolicy.Data.AuthAdmin.Result.NG_INVALID_PASSWORD:
                case Protocol.Config.SecurityPolicy.Data.AuthAdmin.Result.OK_NO_PASSWORD:
                    subtaskResultDTO.AddCommonError(SubtaskErrorStatus.AuthError, DcmSubtaskResultError.SecurityPolicyAuthenticationPasswordErrorStr);
                    return CreateResult(i_subtask, SubtaskResult.StatusCode.Failed, subtaskResultDTO);
                case Protocol.Config.SecurityPolicy.Data.AuthAdmin.Result.NG_LOCKOUT:
                    subtaskResultDTO.AddCommonError(SubtaskErrorStatus.AuthError, DcmSubtaskResultError.SecurityPolicyAuthenticationLockoutErrorStr);
                    return CreateResult(i_subtask, SubtaskResult.StatusCode.Failed, subtaskResultDTO);
                default:
                    subtaskResultDTO.AddCommonError(SubtaskErrorStatus.AuthError, DcmSubtaskResultError.SecurityPolicyAuthenticationErrorStr);
                    return CreateResult(i_subtask, SubtaskResult.StatusCode.Failed, subtaskResultDTO);
            }
        }

        /// <summary>
        /// Create error result by changePassword result
        /// </summary>
        /// <param name="i_subtask">Subtask</param>
        /// <param name="changePasswordResult">changePassword result</param>
        /// <returns>SubtaskResult</returns>
        private SubtaskResult CreateErrorResultByChangePasswordResult(Subtask i_subtask, ChangePasswordResult changePasswordResult)
        {
            SubtaskResultDTO subtaskResultDTO = new SubtaskResultDTO();
            // Only a wrong current password uses the AuthError status; bad parameters, policy
            // violations, lockout and any other non-OK value use Unexpected.
            switch (changePasswordResult.Result)
            {
                case Protocol.Config.SecurityPolicy.Data.ChangePassword.Result.NG_INVALID_PARAMETER:
                    subtaskResultDTO.AddCommonError(SubtaskErrorStatus.Unexpected, DcmSubtaskResultError.SecurityPolicyChangePasswordParameterErrorStr);
                    return CreateResult(i_subtask, SubtaskResult.StatusCode.Failed, subtaskResultDTO);
                case Protocol.Config.SecurityPolicy.Data.ChangePassword.Result.NG_INVALID_PASSWORD:
                    subtaskResultDTO.AddCommonError(SubtaskErrorStatus.AuthError, DcmSubtaskResultError.SecurityPolicyChangePasswordCurrentPasswordErrorStr);
                    return CreateResult(i_subtask, SubtaskResult.StatusCode.Failed, subtaskResultDTO);
                case Protocol.Config.SecurityPolicy.Data.ChangePassword.Result.NG_INVALID_PASSWORD_POLICY:
                    subtaskResultDTO.AddCommonError(SubtaskErrorStatus.Unexpected, DcmSubtaskResultError.SecurityPolicyChangePasswordPolicyErrorStr);
                    return CreateResult(i_subtask, SubtaskResult.StatusCode.Failed, subtaskResultDTO);
                case Protocol.Config.SecurityPolicy.Data.ChangePassword.Result.NG_LOCKOUT:
                    subtaskResultDTO.AddCommonError(SubtaskErrorStatus.Unexpected, DcmSubtaskResultError.SecurityPolicyChangePasswordLockoutErrorStr);
                    return CreateResult(i_subtask, SubtaskResult.StatusCode.Failed, subtaskResultDTO);
                default:
                    subtaskResultDTO.AddCommonError(SubtaskErrorStatus.Unexpected, DcmSubtaskResultError.SecurityPolicyChangePasswordErrorStr);
                    return CreateResult(i_subtask, SubtaskResult.StatusCode.Failed, subtaskResultDTO);
            }
        }

        /// <summary>
        /// Create a subtask result from a subtask
        /// </summary>
        /// <param name="i_subtask">Subtask which the result created from</param>
        /// <param name="status">State code of this subtask</param>
        /// <param name="result">Result of this subtask</param>
        /// <returns>SubtaskResult instance</returns>
        private SubtaskResult CreateResult(Subtask i_subtask, SubtaskResult.StatusCode status, object result)
        {
            // Copies the task id, subtask id and target so the result can be matched back to its
            // subtask. result may be any object; in this class it is always a SubtaskResultDTO.
            SubtaskResult subtaskResult = new SubtaskResult();
            subtaskResult.TaskId = i_subtask.TaskId;
            subtaskResult.SubtaskId = i_subtask.SubtaskId;
            subtaskResult.Target = i_subtask.Target;
            subtaskResult.Status = status;
            subtaskResult.Result = result;

            return subtaskResult;
        }

        /// <summary>
        /// Check the credential whether have the permission
        /// </summary>
        private bool CheckCredentialPermission(WlsClientWrapper wlsClient, WLSCredential credential, IPAddress ipAddr, SnmpParameters snmpParams, EndPointInfo endPointInfo)
        {
            // Declared outside the try so finally can cancel the token and dispose the client on
            // every path.
            SecurityPolicyClient openClient = null;
            SecurityToken token = null;
            try
            {
                WlsCredentialDto wlsCredentialDto = Selnevel.BRIDEMEX.MC.Plugin.Printer.Agent.Commons.Wls.Device.WlsCredentialToDto(credential);
                // Each credential tested gets its own token, and finally cancels it whether the
                // test passes or not.
                token = DcmService.GetToken(wlsClient, ipAddr, credential, snmpParams);
                AuthInfo info = new AuthInfo
                {
                    Type = AuthType.WLS,
                    Token = token,
                    UserName = wlsCredentialDto.Username,
                    Password = wlsCredentialDto.Password,
                };

                // An empty string is passed where Go passes the device id.
                openClient = new SecurityPolicyClient(endPointInfo, new WsAccessInfo(), info, string.Empty);
                // A trial call: if it returns, the credential is accepted. Any exception other
                // than SERVER_ERROR makes the test return false.
                openClient.GetPolicyVersion();

                return true;
            }
            catch (Exception ex)
            {
                // A server error is not a credential problem, so it is rethrown to stop credential
                // probing instead of trying the next credential; matching is by exact message
                // text, of the inner exception where the token's Result wraps it in an
                // AggregateException.
                if ((ex is AggregateException ? ex.InnerException : ex).Message.Equals(SERVER_ERROR))
                {
                    throw;
                }
                return false;
            }
            finally
            {
                // Runs even when true is returned, so Go has to get a new token for the chosen
                // credential.
                DcmService.CancelToken(wlsClient, token);
                openClient?.Dispose();
            }
        }
    }
}
