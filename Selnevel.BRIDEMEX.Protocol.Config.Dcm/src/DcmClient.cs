/*
 * Wraps a generated DCM SOAP port client for one device. The constructor validates the endpoint
 * and auth info and builds the channel through SwaClientFactory, and each service call then runs
 * inside its own OperationContextScope on that channel. ImportDataA sends the DCM bytes as a
 * SOAP-with-attachments part by putting them in outgoing message properties, while the request
 * body carries only a cid reference. ImportDataA and ExportDataA return a job number that GetState
 * and GetExportData take. ChangeToken rebuilds the client with a new WLS token, and Dispose closes
 * it, aborting if closing throws.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using NLog;

using Selnevel.BRIDEMEX.Protocol.Config.Common.Data;
using Selnevel.BRIDEMEX.Protocol.Config.Dcm.Data;
using Selnevel.BRIDEMEX.Protocol.Config.Dcm.Proxy;
using Selnevel.BRIDEMEX.Protocol.Config.Swa;

using OperationContextScope = System.ServiceModel.OperationContextScope;
using SecurityToken = System.IdentityModel.Tokens.SecurityToken;
using System.ServiceModel;

namespace Selnevel.BRIDEMEX.Protocol.Config.Dcm {
	/// <summary>クライアント側DCMサービスを扱うクラスです。</summary>
	public class DcmClient : IDisposable {
		/// <summary>ロガー</summary>
		private static Logger s_logger = LogManager.GetCurrentClassLogger();

		/// <summary>DCM添付ファイルID</summary>
		private const string CNTENTID_DCMATCH = "dcmattachment";

		/// <summary>DCM添付ファイルフォーマット</summary>
		private const string CNTENTID_FORMAT = "cid:{0}={1}@127.0.0.1";

		/// <summary>エンドポイント</summary>
		private readonly EndPointInfo m_endPointInfo;

		/// <summary>WS接続情報</summary>
		private readonly WsAccessInfo m_wsAccessInfo;

		/// <summary>認証情報</summary>
		private AuthInfo AuthInfo {
			get;
			set;
		}

		/// <summary>DCM サービスのデバイスID</summary>
		private string DeviceId {
			get;
			set;
		}

		/// <summary>サービスクライアント</summary>
		private DCMPortClient Service {
			get;
			set;
		}

		/// <summary>フィールドを初期化します。</summary>
		/// <param name="i_endPoint">エンドポイント</param>
		/// <param name="i_wsAccessInfo">WS接続設定情報</param>
		/// <param name="i_authInfo">認証情報</param>
		/// <param name="i_deviceId">デバイスID</param>
		public DcmClient(EndPointInfo i_endPoint, WsAccessInfo i_wsAccessInfo, AuthInfo i_authInfo, string i_deviceId) {
			// The endpoint is required because its Url is reused when ChangeToken rebuilds the
			// client.
			this.m_endPointInfo = i_endPoint ?? throw new ArgumentNullException(nameof(i_endPoint));

			// A null device id becomes an empty string, so log prefixes and the factory always get
			// a non-null value.
			this.DeviceId = (i_deviceId ?? string.Empty);

			this.m_wsAccessInfo = i_wsAccessInfo;

			// A null access info is replaced by a default-constructed WsAccessInfo, and that
			// instance is kept for later rebuilds in ChangeToken.
			if(this.m_wsAccessInfo == null) {
				s_logger.Debug("[" + this.DeviceId + "] WsAccessInfo is null. Set default value.");
				this.m_wsAccessInfo = new WsAccessInfo();
			}

			this.AuthInfo = i_authInfo ?? throw new ArgumentNullException(nameof(i_authInfo));

			// WLS needs a token and Basic needs both user name and password before the channel is
			// built, since the factory receives this auth info unchecked here.
			if(i_authInfo.Type == AuthType.WLS && (i_authInfo.Token == null)) {
				throw new ArgumentNullException("i_authInfo.Token");
			}

			if(i_authInfo.Type == AuthType.Basic) {
				if(i_authInfo.UserName == null) {
					throw new ArgumentNullException("i_authInfo.UserName");
				}

				if(i_authInfo.Password == null) {
					throw new ArgumentNullException("i_authInfo.Password");
				}
			}

			// This must come after the checks above, since any missing credential should throw
			// before a channel is built.
			this.Service = SwaClientFactory.CreateClient<DCMPortClient, DCMPort>(i_endPoint.Url, this.m_wsAccessInfo, i_authInfo, this.DeviceId);
		}

		/// <summary>トークンを変更します。</summary>
		/// <param name="i_token">セキュリティトークン</param>
		public void ChangeToken(SecurityToken i_token) {
			// For any non-WLS auth type this is a logged no-op: the token is neither stored nor
			// used.
			if(this.AuthInfo.Type != AuthType.WLS) {
				s_logger.Debug($"[{this.DeviceId}] AuthType is not WLS. AuthType=[{this.AuthInfo.Type}]");
				return;
			}

			// The token goes into the shared AuthInfo before the rebuild so the new client picks
			// it up; a null token throws before the old client is closed, leaving it usable.
			this.AuthInfo.Token = i_token ?? throw new ArgumentNullException(nameof(i_token));

			// Service is null after Dispose; in that case only a new client is created.
			if(this.Service != null) {
				this.Service.Close();
			}

			this.Service = SwaClientFactory.CreateClient<DCMPortClient, DCMPort>(this.m_endPointInfo.Url, this.m_wsAccessInfo, this.AuthInfo, this.DeviceId);
		}

		/// <summary>DCM バージョンを取得する</summary>
		/// <returns>DCMバージョン</returns>
		public string GetDcmVersion() {
			// OperationContext.Current is set only inside this scope, which ties each call to the
			// client's inner channel.
			using(new OperationContextScope(this.Service.InnerChannel)) {
				return this.Service.getDCMVersion();
			}
		}

		/// <summary>DCM コマンド ID の一覧を取得する</summary>
		/// <returns>DCM コマンド ID の一覧</returns>
		public List<string> GetSupportDcmCommandIdList() {
			using(new OperationContextScope(this.Service.InnerChannel)) {
				return this.Service.getSupportDCMCommandIDList().ToList();
			}
		}

		/// <summary>DCMデータを適用する</summary>
		/// <param name="i_commandIdList">DCMコマンドIDリスト</param>
		/// <param name="i_password">パスワード</param>
		/// <param name="i_dcmData">DCMデータ</param>
		/// <returns>ジョブ番号</returns>
		public ushort ImportDataA(IList<string> i_commandIdList, string i_password, byte[] i_dcmData) {
			// Each argument is checked for null first, then for being empty, so a null list gives
			// ArgumentNullException and an empty one gives ArgumentException.
			if(i_commandIdList == null) {
				throw new ArgumentNullException(nameof(i_commandIdList));
			}

			if(i_commandIdList.Count == 0) {
				throw new ArgumentException(nameof(i_commandIdList) + " is empty.");
			}

			if(string.IsNullOrEmpty(i_password)) {
				throw (i_password == null) ? new ArgumentNullException(nameof(i_password)) : new ArgumentException(nameof(i_password) + " is empty.");
			}

			if(i_dcmData == null) {
				throw new ArgumentNullException(nameof(i_dcmData));
			}

			if(i_dcmData.Length == 0) {
				throw new ArgumentException(nameof(i_dcmData) + " is empty.");
			}

			// The scope must enclose both the property writes below and the call, or
			// OperationContext.Current would be null.
			using(new OperationContextScope(this.Service.InnerChannel)) {
				importDataA req = new importDataA {
					DCMCommandIDList = i_commandIdList.ToArray(),
					password = i_password,
					DCMFile = new DCMFile()
				};

				string guid = Guid.NewGuid().ToString();
				string contentId = string.Format(CNTENTID_FORMAT, CNTENTID_DCMATCH, guid);

				req.DCMFile.href = contentId;

				// The encoder gets the raw bytes plus the same key name and GUID that were
				// formatted into href, so the MIME part and the body reference are built from
				// identical pieces.
				OperationContext.Current.OutgoingMessageProperties["swa_encoder_soap_attachment"] = i_dcmData;
				OperationContext.Current.OutgoingMessageProperties["swa_mime_part_content_id_key_name"] = CNTENTID_DCMATCH;
				OperationContext.Current.OutgoingMessageProperties["swa_mime_part_content_id_value_prefix"] = guid;

				return this.Service.importDataA(req);
			}
		}

		/// <summary>DCMデータを作成する</summary>
		/// <param name="i_commandIdList">DCMコマンドIDリスト</param>
		/// <param name="i_password">パスワード</param>
		/// <param name="options">オプション</param>
		/// <param name="applicationOptionFile">アプリケーションオプションファイル</param>
		/// <returns>ジョブ番号</returns>
		public ushort ExportDataA(IList<string> i_commandIdList, string i_password, string[] options = null, string applicationOptionFile = null) {
			if(i_commandIdList == null) {
				throw new ArgumentNullException(nameof(i_commandIdList));
			}

			if(i_commandIdList.Count == 0) {
				throw new ArgumentException(nameof(i_commandIdList) + " is empty.");
			}

			if(string.IsNullOrEmpty(i_password)) {
				throw (i_password == null) ? new ArgumentNullException(nameof(i_password)) : new ArgumentException(nameof(i_password) + " is empty.");
			}

			// A null options argument gets the single default "COMPRESSION_CRYPT_TYPE_PBE2", while
			// an empty array becomes null below, so callers pass an empty array to send no options
			// at all.
			if(options == null) {
				options = new List<string> { "COMPRESSION_CRYPT_TYPE_PBE2" }.ToArray();
			}

			if(options.Length == 0) {
				options = null;
			}

			using(new OperationContextScope(this.Service.InnerChannel)) {
				return this.Service.exportDataA(i_commandIdList.ToArray(), i_password, options, applicationOptionFile);
			}
		}

		/// <summary>DCM 処理結果を取得する</summary>
		/// <param name="i_jobNumber">ジョブ番号</param>
		/// <returns>処理結果</returns>
		public Status GetState(ushort i_jobNumber) {
			using(new OperationContextScope(this.Service.InnerChannel)) {
				status stat = this.Service.getState(i_jobNumber);

				// A null status is logged and returned as null, so callers must check for it.
				if(stat == null) {
					s_logger.Warn($"[{this.DeviceId}] JobNumber=[{i_jobNumber}] status is null.");
					return null;
				}

				// A missing eachSettingsStatus gives a null list, not an empty one, and each
				// Specified flag turns its value into null when unset.
				Status result = new Status {
					JobStatus = stat.jobStatus,
					EachSettingsStatusList = stat.eachSettingsStatus?.Select((eachSettingsStatusType statusType) => new EachSettingsStatus {
						CommandId = statusType.CmdID,
						Result = statusType.Value
					}).ToList(),
					SettingsReflectionStatus = stat.settingsReflectionStatusSpecified ? stat.settingsReflectionStatus : (ushort?)null,
					ExecutionTime = stat.executionTimeSpecified ? stat.executionTime : (ulong?)null
				};

				return result;
			}
		}

		/// <summary>DCM出力ファイルを取得する</summary>
		/// <param name="i_jobNumber">ジョブ番号</param>
		/// <returns>DCM出力ファイル</returns>
		public byte[] GetExportData(ushort i_jobNumber) {
			using(new OperationContextScope(this.Service.InnerChannel)) {
				getExportDataResponse response = this.Service.getExportData(i_jobNumber);

				// DCMFileData is marked XmlIgnore, so the bytes returned here are not read from
				// the XML body of the response.
				return response.DCMFileData;
			}
		}

		/// <summary>動的更新を実行する</summary>
		public void ExecuteDynamicUpdate() {
			using(new OperationContextScope(this.Service.InnerChannel)) {
				this.Service.executeDynamicUpdate();
			}
		}

		/// <summary>リソースを解放する</summary>
		public void Dispose() {
			// There is no finalizer, so release happens only through this explicit call.
			this.Dispose(true);
		}

		/// <summary>リソースを解放する</summary>
		/// <param name="disposing">リソースの解放フラグ</param>
		protected virtual void Dispose(bool disposing) {
			// Close can throw on a faulted channel, in which case Abort tears it down; nulling
			// Service makes a second Dispose a no-op.
			if(disposing && this.Service != null) {
				try {
					this.Service.Close();
				} catch(Exception) {
					this.Service.Abort();
				}
				this.Service = null;
			}
		}

	}
}
