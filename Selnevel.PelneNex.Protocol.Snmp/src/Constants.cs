namespace Selnevel.PelneNex.Protocol.Snmp
{
	/// <summary>
	/// Shared defaults for this library. SNMP_PORT 161 is the standard agent port, and
	/// DEFAULT_SOURCE_PORT 0 is passed as the local port, so when it is bound the operating system
	/// picks a free one. DEFAULT_MSG_MAX_SIZE 484 is the smallest message size every SNMP engine
	/// must accept.
	/// </summary>
	public class Constants
	{
		/// <summary>maxMsgSize最大値に設定するデフォルト値</summary>
		public const int DEFAULT_MSG_MAX_SIZE = 484;

		/// <summary>ユニキャスト送信タイムアウトのデフォルト</summary>
		public const int DEFAULT_TIMEOUT_MILLISEC_UNICAST = 3000;

		/// <summary>ユニキャスト送信リトライ数のデフォルト</summary>
		public const int DEFAULT_RETRY_COUNT_UNICAST = 3;

		/// <summary>ブロードキャスト送信タイムアウトのデフォルト</summary>
		public const int DEFAULT_TIMEOUT_MILLISEC_BROADCAST = 30000;

		/// <summary>送受信で使用するデフォルトポート番号</summary>
		public const int DEFAULT_SOURCE_PORT = 0;

		/// <summary>送受信で使用するデフォルトポート番号(エージェントのポート。実行・テストでは代わりのエージェントのポートを設定できる)</summary>
		public static int SNMP_PORT = 161;

		/// <summary>Errorで返るその他OID一覧</summary>
		public const string ERROR_OID_USMSTATSUNSUPPORTEDSECLEVELS = "1.3.6.1.6.3.15.1.1.1.0";
		public const string ERROR_OID_USMSTATSNOTINTIMEWINDOWS = "1.3.6.1.6.3.15.1.1.2.0";
		public const string ERROR_OID_USMSTATSUNKNOWNUSERNAMES = "1.3.6.1.6.3.15.1.1.3.0";
		public const string ERROR_OID_USMSTATSUNKNOWNENGINEIDS = "1.3.6.1.6.3.15.1.1.4.0";
		public const string ERROR_OID_USMSTATSWRONGDIGESTS = "1.3.6.1.6.3.15.1.1.5.0";
		public const string ERROR_OID_USMSTATSDECRYPTIONERRORS = "1.3.6.1.6.3.15.1.1.6.0";
		/// <summary>
		/// This entry has no trailing .0 and is the parent of the three entries below it, so it
		/// names a subtree rather than a single instance.
		/// </summary>
		public const string ERROR_OID_SNMPMPDSTATS = "1.3.6.1.6.3.11.2.1";
		public const string ERROR_OID_SNMPUNKNOWNSECURITYMODELS = "1.3.6.1.6.3.11.2.1.1.0";
		public const string ERROR_OID_SNMPINVALIDMSGS = "1.3.6.1.6.3.11.2.1.2.0";
		public const string ERROR_OID_SNMPUNKNOWNPDUHANDLERS = "1.3.6.1.6.3.11.2.1.3.0";
		public const string ERROR_OID_SNMPUNAVAILABLECONTEXTS = "1.3.6.1.6.3.12.1.4.0";
		public const string ERROR_OID_SNMPUNKNOWNCONTEXTS = "1.3.6.1.6.3.12.1.5.0";

		/// <summary>
		/// Generic-trap
		/// </summary>
		/// <remarks>
		/// トラップに関する仕様はCANON PELNENEX SNMP仕様書.xlsxを参照。<br></br>
		/// ※DESKTOP OCRからはレスポンスの形態として直面する可能性があるので、他SDKの改修であっても削除不可
		/// </remarks>
		public enum GenericTrap
		{
			// ReSharper disable once MemberCanBePrivate.Global
			// ReSharper disable once UnusedMember.Global
			// ReSharper disable once InconsistentNaming
			ColdStart       = 0,
			/// <summary>
			/// These are the generic-trap codes carried in a v1 trap, so each number must stay as
			/// it is.
			/// </summary>
			WarmStart       = 1,
			LinkDown        = 2,
			LinkUp          = 3,
			// ReSharper disable once UnusedMember.Global
			// ReSharper disable once InconsistentNaming
			AuthenticationFailure = 4,
			// ReSharper disable once InconsistentNaming
			EgpNeighborLoss = 5,
			// ReSharper disable once InconsistentNaming
			// ReSharper disable once UnusedMember.Global
			EnterpriseSpecific = 6
		}

		/// <summary>
		/// SnmpErrorStatus
		/// </summary>
		public enum SnmpErrorStatus
		{
			// ReSharper disable once MemberCanBePrivate.Global
			NoError			= 0,
			/// <summary>
			/// Numbers 0 to 18 are the protocol's error-status codes, so they must not be
			/// renumbered. Only 0 to 5 can come from a v1 agent.
			/// </summary>
			TooBig			= 1,
			NoSuchName		= 2,
			BadValue		= 3,
			ReadOnly		= 4,
			GenErr			= 5,
			NoAccess		= 6,
			// (v2以降)
			WrongType		= 7,
			WrongLength		= 8,
			WrongEncoding	= 9,
			WrongValue		= 10,
			NoCreation		= 11,
			InconsistentValue = 12,
			ResourceUnavailable	= 13,
			CommitFailed	= 14,
			UndoFailed		= 15,
			AuthorizationError	= 16,
			NotWritable		= 17,
			InconsistentName = 18,
			/// <summary>
			/// Values from 19 onward are local codes, named after the ERROR_OID_ constants in the
			/// same order.
			/// </summary>
			usmStatsUnsupportedSecLevels = 19,
			usmStatsNotInTimeWindows = 20,
			usmStatsUnknownUserNames = 21,
			usmStatsUnknownEngineIDs = 22,
			usmStatsWrongDigests = 23,
			usmStatsDecryptionErrors = 24,
			snmpMPDStats = 25,
			snmpUnknownSecurityModels = 26,
			snmpInvalidMsgs = 27,
			snmpUnknownPDUHandlers = 28,
			snmpUnavailableContexts = 29,
			snmpUnknownContexts = 30,
		}

		/// <summary>
		/// MsgFlags
		/// </summary>
		/// <remarks>
		/// MsgFlags、MsgSecurityModel以外の追加を検討する場合は別テーブルのシフト方法が異なるので
		/// OctetString.CPPの改修も必要
		/// </remarks>
		public enum MsgFlagsBit
		{
			/// <summary>
			/// These are single bits, so they can be combined. MsgFlags values are sums of them.
			/// </summary>
			PrivFlag = 2,
			AuthFlag = 1,
			ReportableFlag = 4
		}

		/// <summary>
		/// MsgFlags
		/// </summary>
		/// <remarks>
		/// MsgFlags、MsgSecurityModel以外の追加を検討する場合は
		///	別テーブルのシフト方法が異なるので、OctetString.CPPの改修も必要<br></br>
		/// v1は完全ステートレスサーバなので、以下からAuthPrivは不要
		/// </remarks>
		public enum MsgFlags
		{
			/// <summary>
			/// Each value is an OR of MsgFlagsBit bits. For example, ReportableAuthPriv 7 =
			/// Reportable 4 | Priv 2 | Auth 1. No member is 2, so privacy without authentication
			/// has no name here.
			/// </summary>
			NoAuthNoPriv            = 0,
			// ReSharper disable once UnusedMember.Global
			AuthNoPriv              = 1,
			// ReSharper disable once UnusedMember.Global
			AuthPriv                = 3,
			/// <summary>
			/// 4 is the Reportable bit alone, with neither authentication nor privacy.
			/// </summary>
			ReportableNoAuthNoPriv  = 4,
			// ReSharper disable once UnusedMember.Global
			ReportableAuthNoPriv    = 5,
			// ReSharper disable once UnusedMember.Global
			ReportableAuthPriv      = 7
			
		}


		/// <summary>
		/// AuthenticationHashAlgorithm
		/// </summary>
		/// <remarks>
		/// v1通信では全く意味なしの値<br></br>
		/// 将来ユーザ指定可能にする場合でもパフォーマンスと安全性のバランスが取れているのはSHA256と判断<br></br>
		/// OctetString.CPPでシフト方法の変更が必要
		/// </remarks>
		public enum AuthenticationHashAlgorithm
		{
			// ReSharper disable once UnusedMember.Global
			// ReSharper disable once InconsistentNaming
			MD5    = 2,
			// ReSharper disable once UnusedMember.Global
			// ReSharper disable once InconsistentNaming
			SHA1   = 3,
			// ReSharper disable once UnusedMember.Global
			// ReSharper disable once InconsistentNaming
			SHA256 = 5,
			// ReSharper disable once UnusedMember.Global
			// ReSharper disable once InconsistentNaming
			SHA384 = 6,
			// ReSharper disable once UnusedMember.Global
			// ReSharper disable once InconsistentNaming
			SHA512 = 7
		}

		/// <summary>
		/// PrivacyAlgorithm
		/// </summary>
		/// <remarks>
		/// v1通信では全く意味なしの値<br></br>
		/// 将来ユーザ指定可能にする場合でもパフォーマンスと安全性のバランスが取れているのはAES128と判断<br></br>
		/// OctetString.CPPでシフト方法の変更が必要
		/// </remarks>
		public enum PrivacyAlgorithm
		{
			// ReSharper disable once UnusedMember.Global
			// ReSharper disable once InconsistentNaming
			DES	  = 2,
			// ReSharper disable once UnusedMember.Global
			// ReSharper disable once InconsistentNaming
			AES128   = 4
		}
	}
}
