/*
 * Decides whether a printer supports address book management and on which platform, and returns
 * the answer as a subtask result. Go looks up the device and probes it over SNMP with a DCM
 * control. Depending on the outcome, it then falls back to an ABM control probe, resolves the
 * platform from the DCM endpoint info, or authenticates over WLS and inspects the DCM commands the
 * device offers. The DcmControlWrapper created in Go is shared with the WLS credential check and
 * with GetOtherAbmAbility, so it must exist before either runs. Every return goes through
 * MakeSubTaskResult, which logs the result.
 */
using System;
using System.Linq;
using System.Net;
using System.Security.Principal;
using System.Threading;
using Selnevel.PelneNex.Protocol.Snmp.Smop;
using Selnevel.PelneNex.Protocol.Wls.WlsAccess.Access;
using Selnevel.BRIDEMEX.MC.Agent.Task;
using Selnevel.BRIDEMEX.MC.DTO.MA;
using Selnevel.BRIDEMEX.MC.Plugin.Printer.Agent.Commons;
using Selnevel.BRIDEMEX.MC.Plugin.Printer.Agent.Commons.Wls;
using Selnevel.BRIDEMEX.MC.Plugin.PrinterAbm.Agent.Commons.Abm;
using Selnevel.BRIDEMEX.MC.Plugin.PrinterAbm.DTO.MA;
using Selnevel.BRIDEMEX.MC.Plugin.PrinterDcm.Agent.Commons;
using Selnevel.BRIDEMEX.MC.Plugin.PrinterDcm.DTO.MA;
using Selnevel.BRIDEMEX.MC.Plugin.PrinterPlugin.DTO.MA;
using Selnevel.BRIDEMEX.Protocol.Config.Abm;
using Selnevel.BRIDEMEX.Protocol.Config.Common.Data;
using Selnevel.BRIDEMEX.Protocol.Config.Dcm;
using Selnevel.BRIDEMEX.Protocol.Config.Dcm.Data;
using Newtonsoft.Json;
using NLog;

namespace Selnevel.BRIDEMEX.MC.Plugin.PrinterAbm.Agent.AbilityAcquire
{
    public class AbmAbilityAcquireSubTask : SubtaskBase
    {
        /// <summary>
        /// DCM command name whose presence in the device's supported command list means address
        /// book management is available on platforms other than NADA_XPT and Generic70.
        /// </summary>
        private const string AbmSetting = "address_book_settings";

        private static Logger s_logger = LogManager.GetCurrentClassLogger();

        public override SubtaskResult Go(Subtask i_subtask)
        {
            // Guid.Parse here runs outside the try block, so a Target that is not a GUID throws
            // out of Go instead of becoming a Failed result.
            s_logger.Debug("$$$$ ABM Ability Acquire. {0}", Guid.Parse(i_subtask.Target));
            try
            {
                var device = RouterAPIFacade.GetDevice(Guid.Parse(i_subtask.Target));
                // Despite its name, this DTO carries both errors and the success detail, and every
                // return below reuses it.
                var failureResult = new SubtaskResultDTO();
                if (device == null)
                {
                    failureResult.AddCommonError(SubtaskErrorStatus.Unexpected, SubtaskErrorStr.GetDeviceErrorStr);
                    return MakeSubTaskResult(i_subtask, SubtaskResult.StatusCode.Failed, failureResult);
                }
                // The device lookup runs before this check, so an unknown device fails even in
                // simulation. With the flag on, the code waits 200 to 499 ms (Next excludes its
                // upper bound) and reports a supported NADA_XPT device without contacting it.
                if (Selnevel.BRIDEMEX.MC.Commons.Flagger.Flagger.IsEnabled("simulation"))
                {
                    Thread.Sleep(new Random(Guid.NewGuid().GetHashCode()).Next(200, 500));
                    failureResult.AddDetail(MakeSimulation());
                    return MakeSubTaskResult(i_subtask, SubtaskResult.StatusCode.Success, failureResult);
                }

                // The cast assumes the owning task is AbmAbilityAcquireTask, whose GoDirect fills
                // CommSettings. Any other task type throws InvalidCastException, which the general
                // catch turns into a Failed result.
                var commSettings = ((AbmAbilityAcquireTask) TaskBase).CommSettings;
                var abilityDiscoveryParameters = Printer.Agent.Commons.Snmp.Device.GetSnmpParameters(device.DeviceId,
                    DeviceAuthInfoDto.AccessPrivilege.ReadOnly, commSettings.Timeout,
                    commSettings.Retries);
                var dcmWrapper = new DcmControlWrapper();
                var dcmPcStatusResult = dcmWrapper.CreateDcmControl(device.GetAddress(), abilityDiscoveryParameters,
                    false);
                // Starts as UNKNOWN and unsupported, so a DCM result not listed in the switch
                // leaves the platform to be resolved from the DCM endpoint info below.
                var abilityResult = new AbilityAcquireResultDto
                {
                    DevicePlatform = DevicePlatform.UNKNOWN,
                    IsSupport = false
                };

                switch (dcmPcStatusResult)
                {
                    // A device without DCM is tried as NADA_XPT through the ABM control. If that
                    // probe also fails, the subtask still succeeds but reports an unsupported,
                    // unknown device.
                    case DcmResult.NotSupport:
                        abilityResult.IsSupport = GetNadaXptAbmAbility(device.GetAddress(), abilityDiscoveryParameters);
                        if (abilityResult.IsSupport)
                        {
                            abilityResult.DevicePlatform = DevicePlatform.NADA_XPT;
                        }
                        else
                        {
                            failureResult.AddDetail(new AbilityAcquireResultDto
                            {
                                IsSupport = false,
                                DevicePlatform = DevicePlatform.UNKNOWN
                            });
                            return MakeSubTaskResult(i_subtask, SubtaskResult.StatusCode.Success, failureResult);
                        }
                        break;
                    case DcmResult.Timeout:
                        failureResult.AddCommonError(SubtaskErrorStatus.DeviceCommunicationError, SubtaskErrorStr.TimeoutErrorStr);
                        return MakeSubTaskResult(i_subtask, SubtaskResult.StatusCode.Failed, failureResult);
                    // These DCM errors get the same NADA_XPT fallback. When it fails, the outcome
                    // is a Failed result with a controller error rather than an unsupported
                    // success.
                    case DcmResult.NG:
                    case DcmResult.SystemError:
                    case DcmResult.BadParam:
                        abilityResult.IsSupport = GetNadaXptAbmAbility(device.GetAddress(), abilityDiscoveryParameters);
                        if (abilityResult.IsSupport)
                        {
                            abilityResult.DevicePlatform = DevicePlatform.NADA_XPT;
                        }
                        else
                        {
                            failureResult.AddCommonError(SubtaskErrorStatus.Unexpected,
                                DcmSubtaskResultError.CreateDcmControllerErrorStr);
                            return MakeSubTaskResult(i_subtask, SubtaskResult.StatusCode.Failed, failureResult);
                        }
                        break;
                }

                // Reached only when the switch set no platform. The type is then derived from the
                // DCM endpoint info plus whether the device has SDS.
                if (abilityResult.DevicePlatform == DevicePlatform.UNKNOWN)
                {
                    var hasSds = Printer.Agent.Commons.Device.HasSds(device.GetAddress(), abilityDiscoveryParameters);
                    abilityResult.DevicePlatform = DcmService.GetDeviceType(dcmWrapper.EndPointInfo, hasSds);
                }

                if ((abilityResult.DevicePlatform == DevicePlatform.Generic70) ||
                        (abilityResult.DevicePlatform == DevicePlatform.UNKNOWN))
                {
                    abilityResult.IsSupport = false;
                }
                else if (abilityResult.DevicePlatform == DevicePlatform.NADA_XPT)
                {
                    // NADA_XPT, whether set by the fallback above or returned by GetDeviceType, is
                    // checked through the ABM control.
                    abilityResult.IsSupport = GetNadaXptAbmAbility(device.GetAddress(), abilityDiscoveryParameters);
                }
                else
                {
                    // Other platforms are checked over WLS on the platform's ABM port.
                    // GetValidWlsCredential looks for a credential for the device that passes the
                    // DCM permission check in the lambda, and a null result fails the subtask with
                    // an auth error.
                    var wlsClient = new WlsClientWrapper(device.GetAddress(),
                        AbmService.Port(abilityResult.DevicePlatform));
                    var credential = Printer.Agent.Commons.Wls.Device.GetValidWlsCredential(wlsClient, device.DeviceId,
                        cred =>
                            DcmService.CheckCredentialPermission(wlsClient, cred, dcmWrapper.EndPointInfo,
                                abilityResult.DevicePlatform, dcmWrapper.DcmControl.GetWlsEndPoint()), "wls");
                    if (credential == null)
                    {
                        failureResult.AddCommonError(SubtaskErrorStatus.AuthError,
                            SubtaskErrorStr.WlsAuthErrorStr);
                        return MakeSubTaskResult(i_subtask, SubtaskResult.StatusCode.Failed, failureResult);
                    }

                    abilityResult.IsSupport = GetOtherAbmAbility(wlsClient, credential, dcmWrapper,
                        abilityResult.DevicePlatform);
                }
                failureResult.AddDetail(abilityResult);
                return MakeSubTaskResult(i_subtask, SubtaskResult.StatusCode.Success, failureResult);
            }
            catch (DeviceCommunicationException dce)
                when (dce.Reason == DeviceCommunicationException.REASON.Timeout)
            {
                // Timeouts raised as exceptions by any probe are reported as device communication
                // errors, the same status the Timeout case of the switch uses.
                var result = new SubtaskResultDTO();
                result.AddCommonError(SubtaskErrorStatus.DeviceCommunicationError,
                    SubtaskErrorStr.GetDeviceCommunicationExceptionDescription("timeout"));
                return MakeSubTaskResult(i_subtask, SubtaskResult.StatusCode.Failed, result);
            }
            catch (Exception e)
            {
                // Any other exception, including cast or parse failures inside the try, becomes an
                // Unexpected failure carrying the exception message.
                var result = new SubtaskResultDTO();
                result.AddCommonError(SubtaskErrorStatus.Unexpected, e.Message);
                return MakeSubTaskResult(i_subtask, SubtaskResult.StatusCode.Failed, result);
            }
        }

        /// <summary>
        /// Returns true only when an ABM control can be created over SNMP and one of its endpoints
        /// offers ImportAddressBookService. A failed creation or a missing service gives false.
        /// </summary>
        private bool GetNadaXptAbmAbility(IPAddress iPAddress, SnmpParameters snmpParams)
        {
            var abmControlWrapper = new AbmControlWrapper();
            if (abmControlWrapper.CreateAbmControl(iPAddress, snmpParams, false) == AbmResult.Success)
            {
                if (abmControlWrapper.EndPointInfos.Any(endpint => endpint.ServiceType == ServiceType.ImportAddressBookService))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Authenticates over WLS, opens a DCM client with the resulting security token and checks
        /// whether the supported DCM commands include AbmSetting. The token is cancelled before
        /// returning, and the using block disposes the client afterwards.
        /// </summary>
        private bool GetOtherAbmAbility(WlsClientWrapper wlsClient, WLSCredential credential,
            DcmControlWrapper dcmWrapper, DevicePlatform devicePlatform)
        {
            var wlsResult = DcmService.Authenticate(wlsClient, credential, dcmWrapper.DcmControl.GetWlsEndPoint());
            var securityToken = wlsResult.Result;
            using (var dcmClient = new DcmClientWrapper(devicePlatform, dcmWrapper.EndPointInfo,
                securityToken, credential.WlsCredentialToDto(), wlsClient))
            {
                var supportedAbmCommand = dcmClient.SupportDcmCommands;
                var result = supportedAbmCommand.Exists(c => c == AbmSetting);
                DcmService.CancelToken(wlsClient, securityToken);
                return result;
            }
        }

        /// <summary>
        /// Logs the result serialized as JSON and copies the task, subtask and target ids from the
        /// incoming subtask so the result can be matched to it.
        /// </summary>
        private SubtaskResult MakeSubTaskResult(Subtask i_subtask, SubtaskResult.StatusCode code, object result)
        {
            s_logger.Debug("$$$$ ABM Ability Acquire:  {0} {1}.", Guid.Parse(i_subtask.Target),
                JsonConvert.SerializeObject(result));
            return new SubtaskResult
            {
                TaskId = i_subtask.TaskId,
                SubtaskId = i_subtask.SubtaskId,
                Target = i_subtask.Target,
                Status = code,
                Result = result
            };
        }

        /// <summary>
        /// Canned answer used only by the simulation branch of Go.
        /// </summary>
        private AbilityAcquireResultDto MakeSimulation()
        {
            return new AbilityAcquireResultDto
            {
                DevicePlatform = DevicePlatform.NADA_XPT,
                IsSupport = true
            };
        }
    }
}
