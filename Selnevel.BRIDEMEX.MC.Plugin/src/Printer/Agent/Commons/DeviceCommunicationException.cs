using System;


namespace Selnevel.BRIDEMEX.MC.Plugin.Printer.Agent.Commons
{
    /// <summary>
    /// Printer Device通信でのException
    /// </summary>
    [Serializable]
    public class DeviceCommunicationException : Exception
    {
        /// <summary>
        /// Exception発生原因を表すEnum
        /// </summary>
        public enum REASON
        {
            /// <summary>
            /// SNMP NoAccess エラー
            /// </summary>
            SNMPNoAccess = 0,
            /// <summary>
            /// SNMP NoSuchName エラー
            /// </summary>
            SNMPNoSuchName,
            /// <summary>
            /// SNMP サポート未対応
            /// </summary>
            SNMPNotSupport,
            /// <summary>
            /// SNMP BadValue エラー
            /// </summary>
            SNMPBadValue,
            /// <summary>
            /// SNMP Readonly エラー
            /// </summary>
            SNMPReadOnly,
            /// <summary>
            /// SNMP 認証エラー
            /// </summary>
            SNMPAuthorizationError,
            /// <summary>
            /// SNMP データタイプが間違っている
            /// </summary>
            SNMPWrongType,
            /// <summary>
            /// SNMP データ長が間違っている
            /// </summary>
            SNMPWrongLength,
            /// <summary>
            /// SNMP データエンコードが間違っている
            /// </summary>
            SNMPWrongEncoding,
            /// <summary>
            /// SNMP データ値　が間違っている
            /// </summary>
            SNMPWrongValue,
            /// <summary>
            /// SNMP エラー
            /// </summary>
            SNMPOthers,
            /// <summary>
            /// CPCA認証エラー
            /// </summary>
            CPCAAuthorizationError,
            /// <summary>
            /// CPCAサポート未対応
            /// </summary>
            CPCANotSupport,
            /// <summary>
            /// CPCAのエラー
            /// </summary>
            CPCAOthers,
            /// <summary>
            /// CPCA 認証情報に取得出来ない
            /// </summary>
            NoCPCAAuthInfo,
	        /// <summary>
            /// SNMP 認証情報に取得出来ない
            /// </summary>
            NoSNMPAuthInfo,
            /// <summary>
            /// Timeout のエラー
            /// </summary>
            Timeout,
            /// <summary>
            /// ソケットのウエイトで発生するエラー
            /// </summary>
            UDPSocketTimeout,
            /// <summary>
            /// リブートによる内部Exception
            /// </summary>
            RebootConfirmTimeout,
            /// <summary>
            /// 上記以外のエラー
            /// </summary>
            Others,
        }

        /// <summary>
        /// デフォルトセットのコンストラクタ
        /// </summary>
        public DeviceCommunicationException()
        {
        }

        /// <summary>
        /// 発生原因付きコンストラクタ
        /// </summary>
        /// <param name="message">引数</param>
        public DeviceCommunicationException(string message)
            : base(message)
        {
        }

        /// <summary>
        /// ネストしたExceptionコンストラクタ
        /// </summary>
        /// <param name="message">message引数</param>
        /// <param name="innerException">innerException引数</param>
        public DeviceCommunicationException(string message, Exception innerException)
            : base(message, innerException)
        {
        }


        // The following constructor is for deserialization.
        /// <summary>
        /// exceptionから発生するコンストラクタ
        /// </summary>
        /// <param name="serializationInfo">serializationInfoパター</param>
        /// <param name="streamingContext">streamContext</param>
        protected DeviceCommunicationException(System.Runtime.Serialization.SerializationInfo serializationInfo,
            System.Runtime.Serialization.StreamingContext streamingContext)
        {
        }

        /// <summary>
        /// 発生原因付きのコンストラクタ
        /// </summary>
        /// <param name="reason">発生原因</param>
        public DeviceCommunicationException(REASON reason)
        {
            // Only this constructor, the SMOP one and the one taking a reason and an exception set
            // Reason. The others leave it at 0, which is SNMPNoAccess.
            Reason = reason;
        }

        /// <summary>
        /// Smopの発生原因付きコンストラクタ
        /// </summary>
        /// <param name="Status">エラーに伴ってStatus</param>
        public DeviceCommunicationException(Selnevel.PelneNex.Protocol.Snmp.Smop.SmopResponse.ErrorStatus Status)
        {
            // The SMOP error status is mapped one to one onto the SNMP reasons. This constructor
            // only ever yields an SNMP reason, never a CPCA, timeout or reboot one.
            switch (Status)
            {
                case Selnevel.PelneNex.Protocol.Snmp.Smop.SmopResponse.ErrorStatus.NoSuchName:
                    Reason = DeviceCommunicationException.REASON.SNMPNoSuchName;
                    break;
                case Selnevel.PelneNex.Protocol.Snmp.Smop.SmopResponse.ErrorStatus.BadValue:
                    Reason = DeviceCommunicationException.REASON.SNMPBadValue;
                    break;
                case Selnevel.PelneNex.Protocol.Snmp.Smop.SmopResponse.ErrorStatus.ReadOnly:
                    Reason = DeviceCommunicationException.REASON.SNMPReadOnly;
                    break;
                case Selnevel.PelneNex.Protocol.Snmp.Smop.SmopResponse.ErrorStatus.NoAccess:
                    Reason = DeviceCommunicationException.REASON.SNMPNoAccess;
                    break;
                case Selnevel.PelneNex.Protocol.Snmp.Smop.SmopResponse.ErrorStatus.WrongType:
                    Reason = DeviceCommunicationException.REASON.SNMPWrongType;
                    break;
                case Selnevel.PelneNex.Protocol.Snmp.Smop.SmopResponse.ErrorStatus.WrongLength:
                    Reason = DeviceCommunicationException.REASON.SNMPWrongLength;
                    break;
                case Selnevel.PelneNex.Protocol.Snmp.Smop.SmopResponse.ErrorStatus.WrongEncoding:
                    Reason = DeviceCommunicationException.REASON.SNMPWrongEncoding;
                    break;
                case Selnevel.PelneNex.Protocol.Snmp.Smop.SmopResponse.ErrorStatus.WrongValue:
                    Reason = DeviceCommunicationException.REASON.SNMPWrongValue;
                    break;
                case Selnevel.PelneNex.Protocol.Snmp.Smop.SmopResponse.ErrorStatus.AuthorizationError:
                    Reason = DeviceCommunicationException.REASON.SNMPAuthorizationError;
                    break;
                // Any status without a case above lands here. A new status needs its own case to
                // get a specific reason.
                default:
                    Reason = DeviceCommunicationException.REASON.SNMPOthers;
                    break;
            }
        }

        /// <summary>
        /// ネストしたException
        /// </summary>
        public DeviceCommunicationException InnerException { get; }

        /// <summary>
        /// 発生原因と発生先を一律処理化するコンストラクタ
        /// </summary>
        /// <param name="reason">発生原因</param>
        /// <param name="exception">発生先</param>
        public DeviceCommunicationException(REASON reason, DeviceCommunicationException exception)
        {
            // No message is passed to the base, so Message is the default text of Exception.
            this.Reason = reason;
            // This sets the InnerException declared in this class, which hides the base one. Code
            // that reads the object as Exception sees the base InnerException, which stays null
            // here.
            this.InnerException = exception;
        }

        /// <summary>
        /// 発生原因
        /// </summary>
        public REASON Reason { get; private set; }

        /// <summary>
        /// 一律処理用
        /// </summary>
        /// <param name="info">情報</param>
        /// <param name="context">コンテキスト</param>
        [System.Security.Permissions.SecurityPermissionAttribute(System.Security.Permissions.SecurityAction.Demand, SerializationFormatter = true)]
        public override void GetObjectData(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
        {
            // Base fields are written first, so the standard Exception data keeps its usual keys
            // alongside the two added below.
            base.GetObjectData(info, context);
            // The keys come from nameof, so renaming Reason or InnerException also changes the key
            // names written here.
            info.AddValue(nameof(Reason), Reason);
            info.AddValue(nameof(DeviceCommunicationException) + "." + nameof(InnerException), InnerException);
        }
    }
}
