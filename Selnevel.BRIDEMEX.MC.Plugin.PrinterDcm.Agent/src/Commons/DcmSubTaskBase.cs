/*
 * Runs one DCM subtask against a printer and turns every failure into a Failed SubtaskResult
 * instead of letting it escape. Go first parses the JSON contents into T, resolves the device,
 * address and SNMP settings, then opens a DCM control, finds a WLS credential and, except on LBP,
 * obtains a security token. Derived classes supply settings and commands through abstract members
 * and do the real work in Execute, where the download, upload and update helpers reuse that shared
 * state. A timer calls SendResults periodically while Execute runs, and the token and timer are
 * released once Go finishes.
 */
using System;
using System.Collections.Generic;
using System.IdentityModel.Tokens;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.ServiceModel.Security;
using System.Text;
using System.Web.Services.Protocols;
using Selnevel.PelneNex.Protocol.Snmp.Smop;
using Selnevel.PelneNex.Protocol.Wls.WlsAccess.Access;
using Selnevel.BRIDEMEX.MC.Agent.Task;
using Selnevel.BRIDEMEX.MC.Plugin.Base.Agent.McTaskbase;
using Selnevel.BRIDEMEX.MC.Plugin.Printer.Agent.Commons;
using Selnevel.BRIDEMEX.MC.Plugin.Printer.Agent.Commons.Wls;
using Selnevel.BRIDEMEX.MC.Plugin.PrinterDcm.DTO.MA;
using Selnevel.BRIDEMEX.MC.Plugin.PrinterPlugin.DTO.MA;
using Selnevel.BRIDEMEX.Protocol.Config.Common.Data;
using Selnevel.BRIDEMEX.Protocol.Config.Dcm;
using NLog;
using Newtonsoft.Json;
using Selnevel.BRIDEMEX.MC.DTO.MA;
using Selnevel.BRIDEMEX.MC.DTO.MA.DeviceCredential;
using System.Timers;

namespace Selnevel.BRIDEMEX.MC.Plugin.PrinterDcm.Agent.Commons
{
	public abstract class DcmSubTaskBase<T> : SubtaskBase, IDisposable
	{
		protected static readonly Logger s_logger = LogManager.GetCurrentClassLogger();

		/// <summary>
		/// Milliseconds between SendResults calls: 1,200,000 ms is 20 minutes.
		/// </summary>
		private const int POST_INTERVAL = 1200000;

		private readonly string PASSWORD_PROTOROL = "password";

		private readonly string PASSWORD_USERNAME = "Administrator";

		private bool m_disposed;

		/// <summary>
		/// Number of extra rehash rounds applied after the first salted hash in
		/// ConverStringToHashArray.
		/// </summary>
		private readonly int HashTimes = 1024;

		/// <summary>
		/// Size of the buffer rehashed each round: the 32-byte SHA-256 digest plus one byte that
		/// stays zero.
		/// </summary>
		private readonly int PasswordLength = 33;

		private readonly string SoltMessage = "fbc6a6f8e3bb0eddeff4962e06d8e156934aa09e";

		protected Subtask DcmSubtask { get; set; }
		protected DeviceDTO TargetDevice { get; set; }
		protected IPAddress IPAddr { get; set; }
		private CommSettingsDTO CommSettings { get; set; }
		protected SnmpParameters SnmpParams { get; set; }
		protected EndPointInfo EndPoint { get; set; }
		protected DevicePlatform DeviceModel { get; set; }
		protected WLSCredential Credential { get; set; }
		protected SecurityToken Token { get; set; }
		protected T Content { get; set; }
		protected Printer.Agent.Commons.Wls.WlsClientWrapper WlsClient { get; set; }
		protected DcmControlWrapper DcmWrapper { get; set; }
		private System.Timers.Timer m_postTimer;

		/// <summary>
		/// Errors in the setup phase, in creating the DCM control and in the credential, token and
		/// Execute phase each become a Failed result with a common error; only a successful Execute
		/// can return anything else.
		/// </summary>
		public override  SubtaskResult Go(Subtask i_subtask)
		{
			DcmSubtask = i_subtask;
			try
			{
				Content = GetSubtaskContent(i_subtask);
				DeviceModel = GetDevicePlatform();
				// Initialize
				CheckDeviceCommonSettings();
			}
			catch (DeviceCommunicationException e) when (e.Reason == DeviceCommunicationException.REASON.Timeout)
			{
				s_logger.Error(e, "cannot connect to the device");
				SubtaskResultDTO ret = new SubtaskResultDTO();
				ret.AddCommonError(SubtaskErrorStatus.DeviceCommunicationError, SubtaskErrorStr.GetDeviceCommunicationExceptionDescription("timeout"));
				return MakeSubTaskResult(SubtaskResult.StatusCode.Failed, ret);
			}
			catch (SubTaskException e)
			{
				s_logger.Error(e);
				SubtaskResultDTO ret = new SubtaskResultDTO();
				ret.AddCommonError(SubtaskErrorStatus.Unexpected, e.Message);
				return MakeSubTaskResult(SubtaskResult.StatusCode.Failed, ret);
			}
			catch (Exception e)
			{
				s_logger.Error(e);
				SubtaskResultDTO ret = new SubtaskResultDTO();
				ret.AddCommonError(SubtaskErrorStatus.Unexpected, e.Message);
				return MakeSubTaskResult(SubtaskResult.StatusCode.Failed, ret);
			}

			DcmWrapper = new DcmControlWrapper();
			DcmResult createRet = DcmWrapper.CreateDcmControl(IPAddr, SnmpParams, true);

			// NotSupport, Timeout and any other non-OK result each map to a different error text;
			// only OK continues.
			if (createRet == DcmResult.NotSupport)
			{
				SubtaskResultDTO ret = new SubtaskResultDTO();
				ret.AddCommonError(SubtaskErrorStatus.Unexpected, SubtaskErrorStr.DeviceNotSupportOrWebServiceNotStartErrorStr);
				return MakeSubTaskResult(SubtaskResult.StatusCode.Failed, ret);
			}
			else if (createRet != DcmResult.OK)
			{
				SubtaskResultDTO ret = new SubtaskResultDTO();
				if (createRet == DcmResult.Timeout)
				{
					ret.AddCommonError(SubtaskErrorStatus.DeviceCommunicationError, SubtaskErrorStr.TimeoutErrorStr);
					return MakeSubTaskResult(SubtaskResult.StatusCode.Failed, ret);
				}
				
				ret.AddCommonError(SubtaskErrorStatus.Unexpected, DcmSubtaskResultError.CreateDcmControllerErrorStr);
				return MakeSubTaskResult(SubtaskResult.StatusCode.Failed, ret);
			}

			try
			{
				GetWlsCredential(DcmWrapper);

				EndPoint = DcmWrapper.EndPointInfo;

				// LBP devices run without a token, so Token stays null and the DCM client and
				// CancelToken receive null for them.
				Token = DeviceModel == DevicePlatform.LBP ? null : DcmService.GetToken(WlsClient, IPAddr, Credential, SnmpParams);

				// AutoReset makes the timer fire every interval rather than once, so long Execute
				// runs report repeatedly.
				m_postTimer = new System.Timers.Timer(POST_INTERVAL);
				m_postTimer.Elapsed += SendResults;
				m_postTimer.AutoReset = true;
				m_postTimer.Enabled = true;

				return Execute();
			}
			catch (SubTaskException e)
			{
				s_logger.Error(e);
				SubtaskResultDTO ret = new SubtaskResultDTO();
				ret.AddCommonError(SubtaskErrorStatus.Unexpected, e.Message);
				return MakeSubTaskResult(SubtaskResult.StatusCode.Failed, ret);
			}
			catch (SoapException e)
			{
				s_logger.Warn(e.Detail?.InnerText ?? e.Message);
				SubtaskResultDTO ret = new SubtaskResultDTO();
				var message = SoapExceptionHandler.GetErrorMessage(e.Detail?.InnerText ?? e.Message, "dcm");
				ret.AddCommonError(SubtaskErrorStatus.DeviceCommunicationError, message);
				return MakeSubTaskResult(SubtaskResult.StatusCode.Failed, ret);
			}
			catch (AggregateException e) when (e.InnerException.GetType() == typeof(SoapException))
			{
				s_logger.Warn(e.InnerException);
				s_logger.Warn((e.InnerException as SoapException).Detail?.InnerText ?? e.InnerException.Message);
				SubtaskResultDTO ret = new SubtaskResultDTO();
				var message = SoapExceptionHandler.GetErrorMessage((e.InnerException as SoapException).Detail?.InnerText ?? e.InnerException.Message, "dcm");
				ret.AddCommonError(SubtaskErrorStatus.DeviceCommunicationError, message);
				return MakeSubTaskResult(SubtaskResult.StatusCode.Failed, ret);
			}
			catch (MessageSecurityException e) when (e.InnerException.GetType() == typeof(WebException))
			{
				s_logger.Warn(e);
				SubtaskResultDTO ret = new SubtaskResultDTO();
				ret.AddCommonError(SubtaskErrorStatus.AuthError, SubtaskErrorStr.BasicAuthErrorStr);
				return MakeSubTaskResult(SubtaskResult.StatusCode.Failed, ret);
			}
			catch (Exception e)
			{
				s_logger.Error(e);
				SubtaskResultDTO ret = new SubtaskResultDTO();
				ret.AddCommonError(SubtaskErrorStatus.Unexpected, e.Message);
				return MakeSubTaskResult(SubtaskResult.StatusCode.Failed, ret);
			}
			finally
			{
				// Runs on every exit from this try, including failures, so the token is cancelled
				// and periodic reporting stops before the result is returned.
				DcmService.CancelToken(WlsClient, Token);
				m_postTimer?.Stop();
				m_postTimer?.Dispose();
			}
		}

		/// <summary>
		/// Blank or whitespace content and any deserialization error both become the same
		/// no-content SubTaskException, which Go reports as Unexpected.
		/// </summary>
		protected T GetSubtaskContent(Subtask i_subtask)
		{
			// cannot get subtask content
			if (string.IsNullOrWhiteSpace(i_subtask.Contents))
			{
				s_logger.Warn("Invalid content");
				throw new SubTaskException(SubtaskErrorStr.NoContentErrorStr);
			}

			try
			{
				return (T)JsonConvert.DeserializeObject<T>(i_subtask.Contents);
			}
			catch (Exception e)
			{
				s_logger.Warn(e);
				throw new SubTaskException(SubtaskErrorStr.NoContentErrorStr);
			}
		}

		/// <summary>
		/// Each helper opens a new DCM client from EndPoint, Token, Credential and WlsClient and
		/// disposes it after one call, so they only work inside Execute, after Go has set that
		/// state.
		/// </summary>
		protected Tuple<string, List<string>> DownloadDcmFile(List<string> options = null)
		{
			using (var dcmClient = new DcmClientWrapper(DeviceModel, EndPoint, Token,
				Printer.Agent.Commons.Wls.Device.WlsCredentialToDto(Credential), WlsClient))
			{
				return DcmService.DownloadDcmData(dcmClient, TargetDevice.PhysicalAddress, GetPassword(), GetTargetCommands(), options);
			}
		}

		protected DcmJobStatusAndResult UploadDcmFile(byte[] data, List<string> cmds)
		{
			using (var dcmClient = new DcmClientWrapper(DeviceModel, EndPoint, Token,
				Printer.Agent.Commons.Wls.Device.WlsCredentialToDto(Credential), WlsClient))
			{
				return DcmService.UploadDcmFile(dcmClient, GetPassword(), data, cmds);
			}
		}

		protected void ExecuteDynamicUpdate()
		{
			using (var dcmClient = new DcmClientWrapper(DeviceModel, EndPoint, Token,
				Printer.Agent.Commons.Wls.Device.WlsCredentialToDto(Credential), WlsClient))
			{
				dcmClient.ExecuteDynamicUpdate();
			}
		}

		/// <summary>
		/// Hooks for derived tasks: Go calls GetDevicePlatform before CheckDeviceCommonSettings,
		/// which calls GetCommSettings; Execute runs last, and SendResults is the timer handler.
		/// </summary>
		protected abstract CommSettingsDTO GetCommSettings();
		protected abstract DevicePlatform GetDevicePlatform();
		protected abstract string GetPassword();
		protected abstract long GetCommandCategory();
		protected abstract List<string> GetTargetCommands();
		protected abstract SubtaskResult Execute();
		protected abstract void SendResults(object sender, ElapsedEventArgs e);

		/// <summary>
		/// Fills TargetDevice, IPAddr, CommSettings and SnmpParams in that order, since the SNMP
		/// lookup needs the device id and the comm timeout and retries.
		/// </summary>
		private void CheckDeviceCommonSettings()
		{
			// cannot get device information
			try
			{
				TargetDevice = RouterAPIFacade.GetDevice(Guid.Parse(DcmSubtask.Target));
			}
			catch (Exception e)
			{
				s_logger.Error(e, "Failed to get device");
				throw new SubTaskException(SubtaskErrorStr.GetDeviceErrorStr);
			}

			if (TargetDevice == null)
			{
				s_logger.Error("Failed to get device");
				throw new SubTaskException(SubtaskErrorStr.GetDeviceErrorStr);
			}

			IPAddr = TargetDevice.GetAddress();

			CommSettings = GetCommSettings();

			try
			{
				SnmpParams = Printer.Agent.Commons.Snmp.Device.GetSnmpParameters(
					TargetDevice.DeviceId,
					DeviceAuthInfoDto.AccessPrivilege.ReadOnly,
					CommSettings.Timeout,
					CommSettings.Retries);
			}
			catch (DeviceCommunicationException)
			{
				throw;
			}
			catch (Exception e)
			{
				s_logger.Error(e, "Failed to get snmpParams");
			}
			if (SnmpParams == null)
			{
				throw new SubTaskException(SubtaskErrorStr.NeedSnmpReadPrivilegeErrorStr);
			}
		}

		/// <summary>
		/// LBP looks up a credential of the password kind and falls back to a fixed
		/// PASSWORD_USERNAME credential with an empty password; other platforms look up a WLS
		/// credential, which is required. Each candidate is tested against the device's DCM
		/// endpoint.
		/// </summary>
		private void GetWlsCredential(DcmControlWrapper wrapper)
		{
			WlsClient = new Printer.Agent.Commons.Wls.WlsClientWrapper(IPAddr, DcmService.Port(DeviceModel));
			if (DeviceModel == DevicePlatform.LBP)
			{
				Credential = Printer.Agent.Commons.Wls.Device.GetValidWlsCredential(WlsClient, TargetDevice.DeviceId, (WLSCredential cred) => DcmService.CheckCredentialPermission(WlsClient, cred, wrapper.EndPointInfo, DevicePlatform.LBP, null), PASSWORD_PROTOROL);
				if (Credential == null)
				{
					Credential = new WLSCredentialSDL2(PASSWORD_USERNAME, string.Empty);
				}
			}
			else
			{
				Credential = Printer.Agent.Commons.Wls.Device.GetValidWlsCredential(WlsClient, TargetDevice.DeviceId, (WLSCredential cred) => DcmService.CheckCredentialPermission(WlsClient, cred, wrapper.EndPointInfo, DeviceModel, wrapper.DcmControl.GetWlsEndPoint()), "wls");

				if (Credential == null)
				{
					s_logger.Error("Get credential error");
					throw new SubTaskException(SubtaskErrorStr.WlsAuthErrorStr);
				}
			}
		}

		protected SubtaskResult MakeSubTaskResult(SubtaskResult.StatusCode code, object result)
		{
			return new SubtaskResult()
			{
				TaskId = DcmSubtask.TaskId,
				SubtaskId = DcmSubtask.SubtaskId,
				Target = DcmSubtask.Target,
				Status = code,
				Result = result
			};
		}

		/// <summary>
		/// Read-write SNMP parameters and CPCA credentials are gathered fresh here and passed to
		/// Reset alongside the read-only SnmpParams.
		/// </summary>
		protected bool Reboot()
		{
			var cpcaCreds = Printer.Agent.Commons.Cpca.Device.GetValidCpcaCredentials(TargetDevice.DeviceId, CommSettings.Timeout, CommSettings.Retries).ToList();
			var snmpParaWithReboot = Printer.Agent.Commons.Snmp.Device.GetValidSnmpParameters(TargetDevice.DeviceId, DeviceAuthInfoDto.AccessPrivilege.ReadWrite, CommSettings.Timeout, CommSettings.Retries);
			return Printer.Agent.Commons.Device.Reset(IPAddr, SnmpParams, snmpParaWithReboot, cpcaCreds, TargetDevice.DeviceId);
		}

		/// <summary>
		/// Builds message[0..size) followed by the ASCII salt and one trailing zero byte, then
		/// returns its 32-byte SHA-256 digest. For a 3-byte password the buffer is 3 + salt length
		/// + 1 bytes long.
		/// </summary>
		protected byte[] SfpcmMakeHash(byte[] message, int size)
		{
			byte[] lastMessage = new byte[size + SoltMessage.Length + 1];
			byte[] solt = Encoding.ASCII.GetBytes(SoltMessage);
			SHA256 sha = SHA256.Create();
			message.CopyTo(lastMessage, 0);
			// The salt starts at offset size, so only the first size bytes of message matter; a
			// longer message would be partly overwritten.
			solt.CopyTo(lastMessage, size);
			return sha.ComputeHash(lastMessage);
		}

		/// <summary>
		/// The password is hashed once with the salt, then rehashed HashTimes times, each time from
		/// a 33-byte buffer holding the previous digest and a zero byte. The final digest is copied
		/// to the start of a zeroed array of the given length, so length must be at least 32. Null
		/// or empty input yields length zero bytes.
		/// </summary>
		protected byte[] ConverStringToHashArray(string i_value, int length)
		{
			byte[] ret = new byte[length];
			if (!string.IsNullOrEmpty(i_value))
			{
				byte[] hashBytes;
				byte[] loopMsg = new byte[PasswordLength];
				byte[] pwdBytes = Encoding.ASCII.GetBytes(i_value);
				hashBytes = SfpcmMakeHash(pwdBytes, pwdBytes.Length);
				for (int i = 0; i < HashTimes; i++)
				{
					hashBytes.CopyTo(loopMsg, 0);
					hashBytes = SfpcmMakeHash(loopMsg, PasswordLength);
				}
				hashBytes.CopyTo(ret, 0);
			}

			return ret;
		}

		#region IDisposable
		public void Dispose()
		{
			this.Dispose(true);
			GC.SuppressFinalize(this);
		}

		/// <summary>
		/// m_disposed makes repeated calls harmless; the timer may already have been disposed in
		/// Go's finally block.
		/// </summary>
		protected virtual void Dispose(Boolean disposing)
		{
			if (!m_disposed)
			{
				if (disposing)
				{
					if (m_postTimer != null)
					{
						m_postTimer.Dispose();
					}
				}

				m_disposed = true;
			}
		}
		#endregion IDisposable
	}
}
