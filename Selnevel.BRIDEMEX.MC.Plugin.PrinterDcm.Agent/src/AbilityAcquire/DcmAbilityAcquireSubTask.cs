/*
 * Determines a printer's DCM capabilities for one device subtask and returns them as a
 * DcmAbilityAcquireResultDto inside a SubtaskResult. Go looks up the device and reads its
 * specification id over CPCA. It then opens a DCM control over SNMP, classifies the platform and
 * branches. LBP devices go through GetDcmAbilityByBasicAuth with a password credential, and all
 * other platforms go through GetDcmAbilityByWlsAuth with a WLS credential and a security token.
 * Both branches end in GetDcmAbility. The subtask, device and specification id are kept in fields
 * set during Go, so the helper methods depend on Go having run first.
 */
using Selnevel.PelneNex.Protocol.Snmp.Smop;
using Selnevel.PelneNex.Protocol.Wls.WlsAccess.Access;
using Selnevel.PelneNex.Protocol.Wls.WlsAccess.Definition;
using Selnevel.BRIDEMEX.MC.DTO.MA;
using Selnevel.BRIDEMEX.MC.DTO.MA.DeviceCredential;
using Selnevel.BRIDEMEX.MC.Plugin.Printer.Agent.Commons;
using Selnevel.BRIDEMEX.MC.Plugin.Printer.Agent.Commons.Wls;
using Selnevel.BRIDEMEX.MC.Plugin.PrinterDcm.Agent.Commons;
using Selnevel.BRIDEMEX.MC.Plugin.PrinterDcm.DTO.MA;
using Selnevel.BRIDEMEX.MC.Plugin.PrinterPlugin.DTO.MA;
using Selnevel.BRIDEMEX.MC.Agent.Task;
using Selnevel.BRIDEMEX.Protocol.Config.Dcm;
using Newtonsoft.Json;
using System;
using System.IdentityModel.Tokens;
using System.Net;
using System.ServiceModel.Security;
using System.Web.Services.Protocols;
using Selnevel.BRIDEMEX.Protocol.Config.Common.Data;
using Selnevel.BRIDEMEX.MC.Commons.Flagger;
using System.Collections.Generic;
using NLog;
using System.Threading;
using CommonsDevice = Selnevel.BRIDEMEX.MC.Plugin.Printer.Agent.Commons.Device;
using SnmpDevice = Selnevel.BRIDEMEX.MC.Plugin.Printer.Agent.Commons.Snmp.Device;
using WlsDevice = Selnevel.BRIDEMEX.MC.Plugin.Printer.Agent.Commons.Wls.Device;
using CpcaDevice = Selnevel.BRIDEMEX.MC.Plugin.PrinterDcm.Agent.Commons.Cpca.Device;

namespace Selnevel.BRIDEMEX.MC.Plugin.PrinterDcm.Agent.AbilityAcquire
{
    public class DcmAbilityAcquireSubTask : SubtaskBase
    {
        private static Logger s_logger = LogManager.GetCurrentClassLogger();
        /// <summary>
        /// Protocol name given to GetValidWlsCredential when the LBP path looks up a stored
        /// credential.
        /// </summary>
        private readonly string PASSWORD_PROTOROL = "password";
        /// <summary>
        /// Username of the fallback credential used on the LBP path when no usable password
        /// credential is found.
        /// </summary>
        private readonly string PASSWORD_USERNAME = "Administrator";
        /// <summary>
        /// Set in Go and read by MakeSubTaskResult for the result's ids and for logging.
        /// </summary>
        private Subtask m_subtask;
        /// <summary>
        /// Device looked up in Go; the branch methods read its id and GetCertAbility logs its
        /// address.
        /// </summary>
        private DeviceDTO m_target;
        /// <summary>
        /// Read in Go before the DCM control is created, so both the not-supported result and
        /// GetDcmAbility can report it; it may stay null if both reads return null.
        /// </summary>
        private string m_specificationId;

        /// <summary>
        /// Returns Success with a detail whenever the device answers, including when DCM is not
        /// supported. Returns Failed with a common error for a missing device, a timeout, an auth
        /// failure, a SOAP fault or any other exception. The first Guid.Parse runs before the try
        /// block, so a Target that is not a GUID throws to the caller instead of becoming a Failed
        /// result.
        /// </summary>
        public override SubtaskResult Go(Subtask i_subtask)
        {
            s_logger.Debug("$$$$ DCM Ability Acquire. {0}", Guid.Parse(i_subtask.Target));
            m_subtask = i_subtask;

            try
            {
                m_target = RouterAPIFacade.GetDevice(Guid.Parse(m_subtask.Target));

                SubtaskResultDTO subtaskResult = new SubtaskResultDTO();

                // A failed lookup is reported as an unexpected error rather than thrown.
                if (m_target == null)
                {
                    subtaskResult.AddCommonError(SubtaskErrorStatus.Unexpected, SubtaskErrorStr.GetDeviceErrorStr);
                    return MakeSubTaskResult(SubtaskResult.StatusCode.Failed, subtaskResult);
                }

                //simulation
                if (Flagger.IsEnabled("simulation"))
                {
                    // Sleeps a random 300 to 499 ms (the upper bound of Next is exclusive), stores
                    // a fixed WLS credential for the device and returns the canned result without
                    // contacting the device. Seeding from a new Guid's hash gives each call its
                    // own sequence, even when several calls start in the same clock tick.
                    Thread.Sleep(new Random(Guid.NewGuid().GetHashCode()).Next(300, 500));
                    WlsCredentialDto WlsUserPasswordAuth = new WlsCredentialDto()
                    {
                        AuthType = WlsCredentialDto.WlsAuthType.SDL,
                        Username = "1234567",
                        Password = "1234567",
                    };

                    // The credential is saved with ReadWrite privilege under protocol "wls", with
                    // the DTO serialized to JSON in AuthData.
                    RouterAPIFacade.SetDeviceCredential(new DeviceAuthInfoDto()
                    {
                        DeviceId = m_target.DeviceId,
                        Privilege = DeviceAuthInfoDto.AccessPrivilege.ReadWrite,
                        Protocol = "wls",
                        AuthData = JsonConvert.SerializeObject(WlsUserPasswordAuth)
                    });

                    subtaskResult.AddDetail(MakeSimulation());
                    return MakeSubTaskResult(SubtaskResult.StatusCode.Success, subtaskResult);
                }

                var address = m_target.GetAddress();

                // Timeout and Retries from the owning task's settings are used for the SNMP
                // parameters and for both CPCA reads.
                CommSettingsDTO commSettings = ((DcmAbilityAcquireTask)TaskBase).CommSettings;

                // Read-only SNMP parameters, used both to create the DCM control and to check for
                // SDS.
                SnmpParameters snmpAuth = SnmpDevice.GetSnmpParameters(m_target.DeviceId,
                                                              DeviceAuthInfoDto.AccessPrivilege.ReadOnly,
                                                              commSettings.Timeout,
                                                              commSettings.Retries);

                m_specificationId = CpcaDevice.GetSpecificationId(address,
                                                              commSettings.Timeout,
                                                              commSettings.Retries);

                // One retry if the first read returns null; if the retry also returns null,
                // processing continues and a null SpecificationId is reported.
                if (m_specificationId == null)
                {
                    m_specificationId = CpcaDevice.GetSpecificationId(address,
                                                              commSettings.Timeout,
                                                              commSettings.Retries);
                }

                // The creation result selects the outcome: NotSupport is a successful answer,
                // Timeout fails as a communication error, and any other value that is not OK fails
                // as unexpected.
                DcmControlWrapper dcmWrapper = new DcmControlWrapper();
                DcmResult result = dcmWrapper.CreateDcmControl(address, snmpAuth);

                if (result == DcmResult.NotSupport)
                {
                    // A device without DCM still succeeds, with Support false and unknown platform
                    // and policy support, but the result keeps the specification id read above.
                    subtaskResult.AddDetail(new DcmAbilityAcquireResultDto()
                    {
                        Type = DevicePlatform.UNKNOWN,
                        Support = false,
                        Version = String.Empty,
                        SecurityPolicySupport = SpSupport.UNKNOWN,
                        SpecificationId = m_specificationId,
                        CertificateSupport = false,
                    });

                    return MakeSubTaskResult(SubtaskResult.StatusCode.Success, subtaskResult);
                }
                else if (result == DcmResult.Timeout)
                {
                    subtaskResult.AddCommonError(SubtaskErrorStatus.DeviceCommunicationError, SubtaskErrorStr.TimeoutErrorStr);
                    return MakeSubTaskResult(SubtaskResult.StatusCode.Failed, subtaskResult);
                }
                else if (result != DcmResult.OK)
                {
                    subtaskResult.AddCommonError(SubtaskErrorStatus.Unexpected, DcmSubtaskResultError.CreateDcmControllerErrorStr);
                    return MakeSubTaskResult(SubtaskResult.StatusCode.Failed, subtaskResult);
                }

                // SDS presence and the DCM endpoint info together decide the platform.
                var hasSds = CommonsDevice.HasSds(address, snmpAuth);

                DevicePlatform deviceModel = DcmService.GetDeviceType(dcmWrapper.EndPointInfo, hasSds);

                // The WLS port depends on the classified platform, so the client can only be built
                // after GetDeviceType.
                WlsClientWrapper wlsClient = new WlsClientWrapper(address, DcmService.Port(deviceModel));

                // Only LBP takes the password path; every other platform value takes the WLS path.
                if (deviceModel == DevicePlatform.LBP)
                {
                    return GetDcmAbilityByBasicAuth(wlsClient, dcmWrapper.EndPointInfo);
                }
                else
                {
                    return GetDcmAbilityByWlsAuth(wlsClient, dcmWrapper, deviceModel);
                }
            }
            catch (DeviceCommunicationException e) when (e.Reason == DeviceCommunicationException.REASON.Timeout)
            {
                // Handles only a DeviceCommunicationException whose reason is Timeout; other
                // reasons fall through to the general Exception handler.
                var subtaskResult = new SubtaskResultDTO();

                subtaskResult.AddCommonError(SubtaskErrorStatus.DeviceCommunicationError,
                    SubtaskErrorStr.GetDeviceCommunicationExceptionDescription("timeout"));

                return MakeSubTaskResult(SubtaskResult.StatusCode.Failed, subtaskResult);
            }
            catch (MessageSecurityException e) when (e.InnerException.GetType() == typeof(WebException))
            {
                // The inner exception's type is compared exactly, so only a plain WebException,
                // not a subclass, is reported as a basic-auth failure.
                var subtaskResult = new SubtaskResultDTO();

                subtaskResult.AddCommonError(SubtaskErrorStatus.AuthError, SubtaskErrorStr.BasicAuthErrorStr);

                return MakeSubTaskResult(SubtaskResult.StatusCode.Failed, subtaskResult);
            }
            catch (SoapException exc)
            {
                var subtaskResult = new SubtaskResultDTO();

                // Uses the text of the fault's detail element when there is one, otherwise the
                // exception message.
                subtaskResult.AddCommonError(SubtaskErrorStatus.DeviceCommunicationError, exc.Detail?.InnerText ?? exc.Message);

                return MakeSubTaskResult(SubtaskResult.StatusCode.Failed, subtaskResult);
            }
            catch (Exception exc)
            {
                // Logs the exception and its direct inner exception only, then reports the
                // top-level message.
                s_logger.Debug(exc, exc.StackTrace);

                if (exc.InnerException != null)
                {
                    s_logger.Debug(exc.InnerException, exc.InnerException.StackTrace);
                }

                var subtaskResult = new SubtaskResultDTO();

                subtaskResult.AddCommonError(SubtaskErrorStatus.Unexpected, exc.Message);

                return MakeSubTaskResult(SubtaskResult.StatusCode.Failed, subtaskResult);
            }
        }

        /// <summary>
        /// Looks for a stored password-protocol credential that passes the LBP permission check. If
        /// none is found, or the only match is a common key, the method falls back to Administrator
        /// with an empty password instead of failing. The DCM client is created without a security
        /// token or a WLS client.
        /// </summary>
        private SubtaskResult GetDcmAbilityByBasicAuth(WlsClientWrapper wlsClient, EndPointInfo endPointInfo)
        {
            var subtaskResult = new SubtaskResultDTO();

            var credential = wlsClient.GetValidWlsCredential(m_target.DeviceId,
                    (cred) => DcmService.CheckCredentialPermission(wlsClient, cred, endPointInfo, DevicePlatform.LBP), PASSWORD_PROTOROL);

            if (credential == null || credential.AuthenticationType == AuthenticationType.COMMON_KEY)
            {
                credential = new WLSCredentialSDL2(PASSWORD_USERNAME, string.Empty);
            }

            // The using block disposes the wrapper after the ability has been read, even if the
            // read throws.
            using (var dcmClient = new DcmClientWrapper(DevicePlatform.LBP,
                                                        endPointInfo,
                                                        null,
                                                        WlsDevice.WlsCredentialToDto(credential),
                                                        null))
            {
                var ability = GetDcmAbility(dcmClient, DevicePlatform.LBP);

                subtaskResult.AddDetail(ability);

                return MakeSubTaskResult(SubtaskResult.StatusCode.Success, subtaskResult);
            }
        }

        /// <summary>
        /// Candidate credentials are checked against the WLS endpoint of the DCM control. A missing
        /// or common-key credential fails the subtask with a WLS auth error. The token task is
        /// awaited by blocking on Result, so a faulted task reaches Go as an AggregateException.
        /// </summary>
        private SubtaskResult GetDcmAbilityByWlsAuth(WlsClientWrapper wlsClient, DcmControlWrapper dcmWrapper, DevicePlatform deviceModel)
        {
            var subtaskResult = new SubtaskResultDTO();

            var validWlsCredential = wlsClient.GetValidWlsCredential(
                    m_target.DeviceId,
                    (cred) => DcmService.CheckCredentialPermission(wlsClient, cred, dcmWrapper.EndPointInfo, deviceModel, dcmWrapper.DcmControl.GetWlsEndPoint()),
                    "wls");

            if (validWlsCredential == null || validWlsCredential.AuthenticationType == AuthenticationType.COMMON_KEY)
            {
                subtaskResult.AddCommonError(SubtaskErrorStatus.AuthError, SubtaskErrorStr.WlsAuthErrorStr);
                return MakeSubTaskResult(SubtaskResult.StatusCode.Failed, subtaskResult);
            }

            SecurityToken securityToken = DcmService.Authenticate(wlsClient,
                                                                  validWlsCredential,
                                                                  dcmWrapper.DcmControl.GetWlsEndPoint()).Result;

            using (var dcmClient = new DcmClientWrapper(deviceModel,
                                                        dcmWrapper.EndPointInfo,
                                                        securityToken,
                                                        WlsDevice.WlsCredentialToDto(validWlsCredential),
                                                        wlsClient))
            {
                var ability = GetDcmAbility(dcmClient, deviceModel);

                subtaskResult.AddDetail(ability);

                // The token is cancelled after the ability has been read and before the client
                // wrapper is disposed.
                DcmService.CancelToken(wlsClient, securityToken);

                return MakeSubTaskResult(SubtaskResult.StatusCode.Success, subtaskResult);
            }
        }

        /// <summary>
        /// Support is always true because both callers run only after the DCM control was created
        /// successfully. Security-policy support comes from the wrapper's SupportDcmCommands list,
        /// while certificate support comes from a separate command-id list read from the device.
        /// </summary>
        private DcmAbilityAcquireResultDto GetDcmAbility(DcmClientWrapper clientWrapper, DevicePlatform deviceModel)
        {
            var dcmVersion = clientWrapper.DcmClient.GetDcmVersion();

            var spSupport = (clientWrapper.SupportDcmCommands.Exists(c => c == "security_policy_settings")) ?
                SpSupport.Support : SpSupport.NotSupport;

            var certSupport = GetCertAbility(clientWrapper);

            return new DcmAbilityAcquireResultDto()
            {
                Type = deviceModel,
                Support = true,
                Version = dcmVersion,
                SecurityPolicySupport = spSupport,
                SpecificationId = m_specificationId,
                CertificateSupport = certSupport,
            };
        }

        /// <summary>
        /// Returns true only when both command ids are present; for example, a list containing only
        /// key_management_settings gives false.
        /// </summary>
        private bool GetCertAbility(DcmClientWrapper clientWrapper)
        {
            List<string> commandIds = clientWrapper.DcmClient.GetSupportDcmCommandIdList();

            s_logger.Debug("$$$$ DCM command IDs for {0}: {1}",
                m_target.GetAddress(),
                String.Join(",", commandIds));

            return commandIds.Contains("cert_crl_management_settings") &&
                   commandIds.Contains("key_management_settings");
        }

        /// <summary>
        /// Wraps a detail or error object with the current subtask's ids and logs it as JSON, so
        /// m_subtask must already be set by Go.
        /// </summary>
        private SubtaskResult MakeSubTaskResult(SubtaskResult.StatusCode code, object result)
        {
            s_logger.Debug("$$$$ DCM Ability Acquire: {0} {1}.", Guid.Parse(m_subtask.Target), JsonConvert.SerializeObject(result));
            return new SubtaskResult()
            {
                TaskId = m_subtask.TaskId,
                SubtaskId = m_subtask.SubtaskId,
                Target = m_subtask.Target,
                Status = code,
                Result = result
            };
        }

        /// <summary>
        /// Fixed simulation answer: a NEXUS device that reports DCM, security-policy and
        /// certificate support.
        /// </summary>
        private DcmAbilityAcquireResultDto MakeSimulation()
        {
            DcmAbilityAcquireResultDto result = new DcmAbilityAcquireResultDto()
            {
                Type = DevicePlatform.NEXUS,
                Support = true,
                Version = "00.01",
                SecurityPolicySupport = SpSupport.Support,
                SpecificationId = "2d0c456c-3a47-4a85-9530-978e1f493e01-0100",
                CertificateSupport = true,
            };

            return result;
        }
    }
}
