/*
 * Finds the DCM service endpoint of a device and reports the outcome as a DcmResult instead of
 * throwing. GetEndPoint asks SDS through ServiceSettingAccessor first; a 404 or a receive failure
 * there switches to the MIB lookup of the base class, which also yields preference info.
 * Exceptions are mapped to Timeout, NG, BadParam or SystemError by type and status, and the final
 * result is logged on every exit.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Web.Services.Protocols;

using Selnevel.BRIDEMEX.Protocol.Config.Common.Data;
using Selnevel.BRIDEMEX.Protocol.Config.ServiceConfig;

using NLog;

namespace Selnevel.BRIDEMEX.Protocol.Config.Dcm {

	/// <summary>DCM 設定サービス制御を扱うクラス</summary>
	public class DcmControl : AbsServiceControl {

		/// <summary>ロガー</summary>
		private static Logger s_logger = LogManager.GetCurrentClassLogger();

		/// <summary>DCM サービスの WLSエンドポイント</summary>
		private const string ENDPOINT_ADDRESS_DCMSERVICE = "/active/DCM";

		/// <summary>DCM サービス名</summary>
		private const string SERVICE_NAME = "DCM";

		/// <summary>DCM-N サービス名</summary>
		private const string SERVICE_NAME_NEXUS = "DCM-N";

		/// <summary>コンストラクタ</summary>
		/// <param name="i_targetIp">対象IPアドレス</param>
		/// <param name="i_accessInfo">プロトコル接続情報</param>
		/// <param name="i_efiInfo">eFI情報クラス</param>
		/// <param name="i_deviceId">デバイスID</param>
		public DcmControl(IPAddress i_targetIp, AccessInfo i_accessInfo, EfiInfo i_efiInfo, string i_deviceId)
			: base(i_targetIp, i_accessInfo, i_efiInfo, i_deviceId, s_logger) {
		}

		/// <summary>DCM サービスの WLSエンドポイントを返す</summary>
		/// <returns>DCM サービスの WLSエンドポイント</returns>
		public string GetWlsEndPoint() {
			// Only this fixed relative path is returned; no host or base address is added.
			return ENDPOINT_ADDRESS_DCMSERVICE;
		}

		/// <summary>エンドポイントを取得する</summary>
		/// <param name="o_endPoint">エンドポイント(out)</param>
		/// <param name="o_prefInfo">環境設定情報(out)</param>
		/// <returns>処理結果確認結果</returns>
		public DcmResult GetEndPoint(out EndPointInfo o_endPoint, out PreferenceInfo o_prefInfo) {
			s_logger.Info($"[{this.DeviceId}] Start.");

			// The outputs are reset first so that every failure or not-supported return leaves
			// them null.
			o_endPoint = null;
			o_prefInfo = null;

			DcmResult result = DcmResult.NG;

			try {
				// Argument exceptions thrown here end up as BadParam in the handlers below.
				this.CheckProperties(this.TargetIp, this.AccessInfo);
				string endPoint;

				try {
					// SDSからエンドポイントURLを取得
					endPoint = ServiceSettingAccessor.GetUrlFromSds(SERVICE_NAME, this.TargetIp, this.AccessInfo.WsAccessInfo, this.EfiInfo, this.DeviceId);

					// A null URL from SDS means the service is not supported, and no MIB lookup is
					// tried.
					if(endPoint == null) {
						s_logger.Warn($"[{this.DeviceId}] DcmResult=[{DcmResult.NotSupport}] Support NG from SDS.");
						result = DcmResult.NotSupport;
						return result;
					}

					// On the SDS path o_prefInfo stays null; only the MIB path fills it.
					o_endPoint = new EndPointInfo {
						ServiceType = ServiceType.DCM,
						IsValid = true,
						Url = endPoint
					};

					s_logger.Debug($"[{this.DeviceId}] Url=[{o_endPoint.Url}] from SDS.");
				} catch(WebException ex) when(
				    (WebExceptionStatus.ProtocolError == ex.Status && HttpStatusCode.NotFound == ((HttpWebResponse)ex.Response).StatusCode)
				    || (WebExceptionStatus.ReceiveFailure == ex.Status)) {
					// Only a 404 protocol error or a receive failure reaches this fallback; other
					// WebExceptions go to the outer handlers.
					s_logger.Debug($"[{this.DeviceId}] not found SDS (HTTP status 404).");

					// Both the DCM and DCM-N names map to ServiceType.DCM, so either one found in
					// the MIB gives a DCM endpoint.
					Dictionary<string, ServiceType> serviceList = new Dictionary<string, ServiceType> {
						{ SERVICE_NAME, ServiceType.DCM },
						{ SERVICE_NAME_NEXUS,ServiceType.DCM}
					};

					PreferenceInfo prefInfo = null;

					// MIBからエンドポイントURLを取得
					List<EndPointInfo> result2 = this.GetEndPointFromMib(serviceList, out prefInfo);

					if(result2 == null || result2.Count == 0) {
						s_logger.Warn($"[{this.DeviceId}] DcmResult=[{DcmResult.NotSupport}] Support NG from MIB.");
						result = DcmResult.NotSupport;
						return result;
					}

					// Only the first endpoint found is used, even if both names matched.
					o_endPoint = result2[0];

					s_logger.Debug($"[{this.DeviceId}] ServiceType=[{ServiceType.DCM}] Url=[{o_endPoint.Url}] from MIB.");

					o_prefInfo = prefInfo;
				}

				result = DcmResult.OK;
				return result;
			} catch(TimeoutException ex) {
				s_logger.Warn(ex, $"[{this.DeviceId}] DcmResult=[{DcmResult.Timeout}] throws exception");
				result = DcmResult.Timeout;
				return result;
			} catch(WebException ex) when(WebExceptionStatus.ConnectFailure == ex.Status && ex.InnerException is SocketException && SocketError.TimedOut == ((SocketException)ex.InnerException).SocketErrorCode) {
				s_logger.Warn(ex, $"[{this.DeviceId}] DcmResult=[{DcmResult.Timeout}] throws exception");
				result = DcmResult.Timeout;
				return result;
			} catch(WebException ex) when(WebExceptionStatus.Timeout == ex.Status) {
				s_logger.Warn(ex, $"[{this.DeviceId}] DcmResult=[{DcmResult.Timeout}] throws exception");
				result = DcmResult.Timeout;
				return result;
			} catch(Exception ex) when(ex is WebException || ex is SoapException || ex is SocketException || ex is InvalidDataException) {
				s_logger.Error(ex, $"[{this.DeviceId}] DcmResult=[{DcmResult.NG}] throws exception");
				result = DcmResult.NG;
				return result;
			} catch(Exception ex) when(ex is ArgumentNullException || ex is ArgumentException) {
				s_logger.Warn(ex, $"[{this.DeviceId}] DcmResult=[{DcmResult.BadParam}] throws exception");
				result = DcmResult.BadParam;
				return result;
			} catch(Exception ex) {
				s_logger.Fatal(ex, $"[{this.DeviceId}] DcmResult=[{DcmResult.SystemError}] throws exception");
				result = DcmResult.SystemError;
				return result;
			} finally {
				// The finally block runs after every return above, so the logged result is always
				// the one returned.
				s_logger.Info($"[{this.DeviceId}] End. DcmResult=[{result}]");
			}
		}

	}
}
