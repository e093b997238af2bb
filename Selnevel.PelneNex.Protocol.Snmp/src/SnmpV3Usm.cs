/*
 * Runs an SNMPv3 client that uses the User-Based Security Model. The static methods first discover
 * a remote engine's ID and then its boots and time. Each one sends a GetRequest with an empty
 * variable-binding list through a throwaway instance and reads the reply's security parameters.
 * The instance methods take those values as SnmpV3UsmCommonParameters and add the stored user,
 * password and context. They build a plain message, convert it to wire format, send it, and
 * convert the reply back with a second security model that uses the same credentials. Every
 * message ID comes from one static counter shared by all instances under a lock.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using Selnevel.PelneNex.Protocol.Snmp.Message;
using Selnevel.PelneNex.Protocol.Snmp.Message.Pdu;
using Selnevel.PelneNex.Protocol.Snmp.Message.Security;
using Selnevel.PelneNex.Protocol.Snmp.Message.VarBind;

namespace Selnevel.PelneNex.Protocol.Snmp
{
    /// <summary>
    /// SnmpV3(User-Based-Security)通信クラス
    /// </summary>
    public class SnmpV3Usm : AbstractSnmp
    {
        /// <summary>
        /// Private copy of the caller's bytes, so later changes to the caller's array do not alter
        /// the messages this instance builds.
        /// </summary>
        private byte[] m_username;
        /// <summary>
        /// Never below 484, because the constructor raises smaller requested sizes to 484.
        /// </summary>
        private int m_msgMaxSize;
        /// <summary>
        /// Flag bits used on every Get, GetNext, Walk and Set message; the constructor treats bit
        /// 0x01 as authentication and bit 0x02 as privacy.
        /// </summary>
        private Message.Constants.MsgFlags m_msgFlags;
        private SnmpV3UserBasedSecurityModel.AuthenticationHashAlgorithm m_authenticationAlgorithm;
        /// <summary>
        /// Null when the caller supplies none; it is required only when the 0x01 bit is set.
        /// </summary>
        private byte[] m_authenticationPassword;
        private SnmpV3UserBasedSecurityModel.PrivacyAlgorithm m_privacyAlgorithm;
        private byte[] m_privacyPassword;
        private byte[] m_contextName;
        /// <summary>
        /// Passed as the engine-boots argument to createMsgId, so the upper half of the ID is zero
        /// and the ID is just the counter value, for example 7.
        /// </summary>
        private const int MSGID_FOR_ENGINEID_DISCOVERY = 0;
        /// <summary>
        /// Lower 16 bits of every message ID, shared by all instances and all threads; it counts 0
        /// to 65535 and then wraps to 0.
        /// </summary>
        private static int m_msgIdLowerCounter = 0;
        /// <summary>
        /// Lock object that serializes reads and updates of m_msgIdLowerCounter in createMsgId.
        /// </summary>
        private static object sync = new object();

        /// <summary>
        /// Configured flags with the ReportableNoAuthNoPriv bits OR-ed in, so the authentication
        /// and privacy bits are kept; only Synchronization_SetParam uses this property.
        /// </summary>
        private Message.Constants.MsgFlags m_msgFlagsSync
        {
            get
            {
                return this.m_msgFlags | Message.Constants.MsgFlags.ReportableNoAuthNoPriv;
            }
        }

        /// <summary>
        /// constructor
        /// </summary>
        /// <param name="i_username">username</param>
        /// <param name="i_contextName">context name</param>
        /// <param name="i_isReportable">reportableの有効/無効</param>
        public SnmpV3Usm(byte[] i_username, byte[] i_contextName, bool i_isReportable)
            : this(
            484, 
            i_isReportable ? Constants.MsgFlags.ReportableNoAuthNoPriv : Constants.MsgFlags.NoAuthNoPriv, 
            i_username, 
            Constants.AuthenticationHashAlgorithm.MD5, 
            null, 
            Constants.PrivacyAlgorithm.DES, 
            null,
            i_contextName)
            
        {

        }

        /// <summary>
        /// constructor
        /// </summary>
        /// <param name="i_msgMaxSize">max message size[byte]</param>
        /// <param name="i_msgFlags">reportableの有効無効,認証・暗号化の有効無効</param>
        /// <param name="i_username">username</param>
        /// <param name="i_authenticationAlgorithm">認証アルゴリズム</param>
        /// <param name="i_authenticationPassword">認証パスワード</param>
        /// <param name="i_privacyAlgorithm">暗号化アルゴリズム</param>
        /// <param name="i_privacyPassword">暗号化パスワード</param>
        /// <param name="i_contextName">context</param>
        public SnmpV3Usm(
            System.Int32 i_msgMaxSize, 
            Constants.MsgFlags i_msgFlags, 
            byte[] i_username, 
            Constants.AuthenticationHashAlgorithm i_authenticationAlgorithm, 
            byte[] i_authenticationPassword, 
            Constants.PrivacyAlgorithm i_privacyAlgorithm, 
            byte[] i_privacyPassword,
            byte[] i_contextName)
        {
            // Empty arrays pass these checks; the discovery helpers rely on that when they build
            // instances with a zero-length user and context.
            if (i_username == null)
            {
                throw new ArgumentNullException();
            }
            if (i_contextName == null)
            {
                throw new ArgumentNullException();
            }
            // 認証あり(=1)の場合、認証パスワードが設定されていないとエラー
            if ((((int)i_msgFlags) & 0x01) != 0)
            {
                // The three-argument constructor passes null for both passwords, so it works only
                // when the flag it chooses has neither the 0x01 nor the 0x02 bit; otherwise this
                // check throws.
                if (i_authenticationPassword == null)
                {
                    throw new ArgumentNullException();
                }
            }
            // 暗号化あり(=2)の場合、暗号化パスワードが設定されていないとエラー
            if ((((int)i_msgFlags) & 0x02) != 0)
            {
                if (i_privacyPassword == null)
                {
                    throw new ArgumentNullException();
                }
            }
            // Enforces the 484-byte floor: a request of 100 becomes 484, while 1500 is kept as
            // 1500.
            this.m_msgMaxSize = (484 > i_msgMaxSize) ? 484 : i_msgMaxSize;
            // Converts the public flags enum to the message-layer enum by its underlying value.
            this.m_msgFlags = (Message.Constants.MsgFlags)i_msgFlags;
            // Clones the array so the stored user name is independent of the caller's array.
            this.m_username = (byte[])i_username.Clone();

            // Converts by underlying value, so the public enum and the security model's enum must
            // give each algorithm the same number.
            this.m_authenticationAlgorithm = (SnmpV3UserBasedSecurityModel.AuthenticationHashAlgorithm)i_authenticationAlgorithm;
            if (i_authenticationPassword != null)
            {
                // Cloned so that clearing or reusing the caller's array afterwards does not change
                // the key material used here.
                this.m_authenticationPassword = (byte[])i_authenticationPassword.Clone();
            }
            else
            {
                // Stays null and is passed as null to every SnmpV3UserBasedSecurityModel this
                // instance creates.
                this.m_authenticationPassword = null;
            }

            // Also converted by underlying value, the same way as the authentication algorithm.
            this.m_privacyAlgorithm = (SnmpV3UserBasedSecurityModel.PrivacyAlgorithm)i_privacyAlgorithm;
            if (i_privacyPassword != null)
            {
                this.m_privacyPassword = (byte[])i_privacyPassword.Clone();
            }
            else
            {
                this.m_privacyPassword = null;
            }
            // Cloned, and sent as the context name in every request except the static discovery
            // ones.
            this.m_contextName = (byte[])i_contextName.Clone();

        }

        /// <summary>
        /// EngineId Discovery(Unicast)
        /// </summary>
        /// <param name="i_targetIp">対象IPアドレス</param>
        /// <param name="i_timeoutMillisec">通信Timeout時間[ms]</param>
        /// <param name="i_maxRetry">リトライ回数</param>
        /// <param name="o_v3CommonParams">取得EngineId,EngineBoot,EngineTime</param>
        /// <returns>成否</returns>
        public static bool EngineIdDiscovery_Unicast(
            IPAddress i_targetIp,
            int i_timeoutMillisec,
            int i_maxRetry,
            out SnmpV3UsmCommonParameters o_v3CommonParams)
        {
            // Engine-id discovery メッセージを生成する
            // 1. Generate: GetRequest (with NOTIFKEY flag set and with empty varBindList)
            //    o reportable flag: set
            //    o USM security parameters: authoritativeEngineID is zero-length string, 
            //                               all other parameters are not specified.
            //    o scopedPDU.contextEngineID is zero-length string

            SnmpV3UserBasedSecurityModel security = SnmpV3UserBasedSecurityModel.GetProveInstance();
            // Fixed discovery settings: ID from createMsgId(0), size 484, reportable with no
            // authentication or privacy, empty context engine ID and empty context name; the probe
            // instance supplies the security parameters.
            SnmpV3PlainFormatMessage msgPlain = new SnmpV3PlainFormatMessage(createMsgId(MSGID_FOR_ENGINEID_DISCOVERY), 484, Message.Constants.MsgFlags.ReportableNoAuthNoPriv, Message.Constants.SecurityModel.UserbaseSecurityModel, security.SecurityParameters, new byte[0]/*contextEngineId*/, new byte[0]);

            // No variable bindings are added, so the request carries an empty varBindList.
            AbstractPdu pdu = new GetRequest();
            msgPlain.RegisterPdu(pdu);
            // Plain message must be converted to the communication format before it can be sent.
            SnmpV3CommunicationFormatMessage msgCommunication = security.ConvertFormat(msgPlain);



            // 2. Send above REQ and receive REPORT
            //    REPORT must be reportable
            //    REPORT has USM security parameters including authoritativeEngineID

            SnmpV3Usm usm = new SnmpV3Usm(new byte[0], new byte[0], true);

            // Throwaway instance has an empty user and context; it serves only to send, so its
            // credentials play no part in this request.
            ISnmpMessage msgRes = usm.sendUnicast(i_targetIp, msgCommunication, i_timeoutMillisec, i_maxRetry);


            // No reply at all: returns false and default-constructed parameters rather than null,
            // so callers can still read the out value.
            if (msgRes == null)
            {
                o_v3CommonParams = new SnmpV3UsmCommonParameters();
                return false;
            }

            // Any reply that is not an SNMPv3 communication-format message also counts as failure.
            SnmpV3CommunicationFormatMessage msgV3Communication = msgRes as SnmpV3CommunicationFormatMessage;
            if (msgV3Communication == null)
            {
                o_v3CommonParams = new SnmpV3UsmCommonParameters();
                return false;
            }

            // Parses only the reply's security parameters; the PDU is never decoded.
            SnmpV3UserBasedSecurityModel msv3usm = new SnmpV3UserBasedSecurityModel(msgV3Communication.SecurityParameters);

            // Only the authoritative engine ID is kept; boots and time are left to the
            // synchronization step.
            o_v3CommonParams = new SnmpV3UsmCommonParameters(msv3usm.MsgAuthoritativeEngineId);
            return true;
        }
        /// <summary>
        /// EngineId Discovery(broadcast)
        /// </summary>
        /// <param name="i_targetIp">対象IPアドレス</param>
        /// <param name="i_timeoutMillisec">通信Timeout時間[ms]</param>
        /// <param name="i_maxRetry">リトライ回数</param>
        /// <param name="o_v3CommonParamsKeyValuePairList">IPアドレス、取得EngineId,EngineBoot,EngineTime KeyValuePairのList</param>
        /// <returns>成否</returns>
        public static bool EngineIdDiscovery_Broadcast(
            IPAddress i_targetIp,
            int i_timeoutMillisec,
            int i_maxRetry,
            out List<KeyValuePair<IPAddress, SnmpV3UsmCommonParameters>> o_v3CommonParamsKeyValuePairList)
        {
            // Engine-id discovery メッセージを生成する
            // 1. Generate: GetRequest (with NOTIFKEY flag set and with empty varBindList)
            //    o reportable flag: set
            //    o USM security parameters: authoritativeEngineID is zero-length string, 
            //                               all other parameters are not specified.
            //    o scopedPDU.contextEngineID is zero-length string

            SnmpV3UserBasedSecurityModel security = SnmpV3UserBasedSecurityModel.GetProveInstance();
            // Identical to the unicast discovery message: counter-only ID, 484 bytes, reportable,
            // no authentication or privacy, empty context.
            SnmpV3PlainFormatMessage msgPlain = new SnmpV3PlainFormatMessage(createMsgId(MSGID_FOR_ENGINEID_DISCOVERY), 484, Message.Constants.MsgFlags.ReportableNoAuthNoPriv, Message.Constants.SecurityModel.UserbaseSecurityModel, security.SecurityParameters, new byte[0]/*contextEngineId*/, new byte[0]);

            AbstractPdu pdu = new GetRequest();
            msgPlain.RegisterPdu(pdu);
            // One converted message is built and then sent to the broadcast address.
            SnmpV3CommunicationFormatMessage msgCommunication = security.ConvertFormat(msgPlain);



            // 2. Send above REQ and receive REPORT
            //    REPORT must be reportable
            //    REPORT has USM security parameters including authoritativeEngineID

            SnmpV3Usm usm = new SnmpV3Usm(new byte[0], new byte[0], true);

            // Returns one entry per responder, each pairing the source address with its parsed
            // message.
            List<KeyValuePair<IPAddress, ISnmpMessage>> msgResList = usm.sendBroadcast(i_targetIp, msgCommunication, i_timeoutMillisec);


            // A null list is the only case that returns false here.
            if (msgResList == null)
            {
                o_v3CommonParamsKeyValuePairList = new List<KeyValuePair<IPAddress, SnmpV3UsmCommonParameters>>();
                return false;
            }
            // Returns true even when this list ends up empty, for example when no reply was
            // usable.
            o_v3CommonParamsKeyValuePairList = new List<KeyValuePair<IPAddress, SnmpV3UsmCommonParameters>>();
            foreach (var kvp in msgResList)
            {
                // Replies without a message are skipped without failing the whole call.
                if (kvp.Value == null)
                {
                    continue;
                }
                // Non-v3 replies are skipped as well, so the output can be shorter than
                // msgResList.
                SnmpV3CommunicationFormatMessage msgV3Communication = kvp.Value as SnmpV3CommunicationFormatMessage;
                if (msgV3Communication == null)
                {
                    continue;
                }

                SnmpV3UserBasedSecurityModel msv3usm = new SnmpV3UserBasedSecurityModel(msgV3Communication.SecurityParameters);
                // Keyed by the responder's address; each value holds only that responder's engine
                // ID.
                o_v3CommonParamsKeyValuePairList.Add(new KeyValuePair<IPAddress, SnmpV3UsmCommonParameters>(kvp.Key, new SnmpV3UsmCommonParameters(msv3usm.MsgAuthoritativeEngineId)));
            }

            return true;
        }


        /// <summary>
        /// 時刻同期
        /// </summary>
        /// <param name="i_targetIp">対象IPアドレス</param>
        /// <param name="i_targetEngineId">対象EngineId</param>
        /// <param name="i_timeoutMillisec">通信Timeout時間[ms]</param>
        /// <param name="i_maxRetry">リトライ回数</param>
        /// <param name="o_v3CommonParams">取得EngineId,EngineBoot,EngineTime</param>
        /// <returns>成否</returns>
        public static bool Synchronization(
            IPAddress i_targetIp,
            byte[] i_targetEngineId,
            int i_timeoutMillisec,
            int i_maxRetry,
            out SnmpV3UsmCommonParameters o_v3CommonParams)
        {
            // Security model seeded with the known engine ID, so the reply should carry that
            // engine's boots and time.
            SnmpV3UserBasedSecurityModel security = SnmpV3UserBasedSecurityModel.GetSynchronizeInstance(i_targetEngineId);

            // Send a blank message to obtain EngineTime, EngineBoot
            SnmpV3PlainFormatMessage msgPlain = new SnmpV3PlainFormatMessage(createMsgId(MSGID_FOR_ENGINEID_DISCOVERY), 484, Message.Constants.MsgFlags.ReportableNoAuthNoPriv, Message.Constants.SecurityModel.UserbaseSecurityModel, security.SecurityParameters, new byte[0]/*ContextEngineId*/, new byte[0]/*context*/);

            // Empty varBindList again; the request exists only to trigger a reply with time
            // values.
            AbstractPdu pdu = new GetRequest();
            msgPlain.RegisterPdu(pdu);

            SnmpV3CommunicationFormatMessage msgCommunication = security.ConvertFormat(msgPlain);

            // Throwaway sender, as in discovery; no credentials are attached to this request.
            SnmpV3Usm usm = new SnmpV3Usm(new byte[0], new byte[0], true);

            // Retries and timeout are passed unchanged to sendUnicast.
            ISnmpMessage msgRes = usm.sendUnicast(i_targetIp, msgCommunication, i_timeoutMillisec, i_maxRetry);

            // Timeout or no reply: false with default parameters.
            if (msgRes == null)
            {
                o_v3CommonParams = new SnmpV3UsmCommonParameters();
                return false;
            }

            // Reply that is not SNMPv3 communication format: false.
            SnmpV3CommunicationFormatMessage msgV3Communication = msgRes as SnmpV3CommunicationFormatMessage;
            if (msgV3Communication == null)
            {
                o_v3CommonParams = new SnmpV3UsmCommonParameters();
                return false;
            }

            // Only the security parameters are parsed; the reply's PDU is not decoded.
            SnmpV3UserBasedSecurityModel usm2 = new SnmpV3UserBasedSecurityModel(msgV3Communication.SecurityParameters);
            // Engine ID comes from the input, not the reply; boots and time come from the reply.
            // The result is meant for the Get, Set and Walk calls.
            o_v3CommonParams = new SnmpV3UsmCommonParameters(i_targetEngineId, usm2.MsgAuthoritativeEngineBoots, usm2.MsgAuthoritativeEngineTime);
            return true;

        }

        /// <summary>
        /// 時刻同期(データからセットしたパラメータ)
        /// </summary>
        /// <param name="i_targetIp">対象IPアドレス</param>
        /// <param name="i_targetEngineId">対象EngineId</param>
        /// <param name="i_timeoutMillisec">通信Timeout時間[ms]</param>
        /// <param name="i_maxRetry">リトライ回数</param>
        /// <param name="o_v3CommonParams">取得EngineId,EngineBoot,EngineTime</param>
        /// <returns>成否</returns>
        public bool Synchronization_SetParam(
            IPAddress i_targetIp,
            byte[] i_targetEngineId,
            int i_timeoutMillisec,
            int i_maxRetry,
            out SnmpV3UsmCommonParameters o_v3CommonParams)
        {
            // Unlike Synchronization, this version uses the stored user and both credentials, with
            // boots and time set to 0. The request is therefore authenticated or encrypted
            // according to m_msgFlags.
            SnmpV3UserBasedSecurityModel security = new SnmpV3UserBasedSecurityModel(i_targetEngineId, 0, 0, this.m_username, this.m_authenticationAlgorithm, this.m_authenticationPassword,this.m_privacyAlgorithm, this.m_privacyPassword);

            // Send a blank message to obtain EngineTime, EngineBoot
            SnmpV3PlainFormatMessage msgPlain = new SnmpV3PlainFormatMessage(createMsgId(security.MsgAuthoritativeEngineBoots), this.m_msgMaxSize, this.m_msgFlagsSync, Message.Constants.SecurityModel.UserbaseSecurityModel, security.SecurityParameters, security.MsgAuthoritativeEngineId, this.m_contextName);

            // Empty GetRequest; the exchange exists only to obtain the engine's boots and time
            // values.
            GetRequest pdu = new GetRequest();
            msgPlain.RegisterPdu(pdu);

            // Applies this instance's credentials while converting to wire format.
            SnmpV3CommunicationFormatMessage msgCommunication = security.ConvertFormat(msgPlain);

            // Sent through this instance rather than a throwaway one.
            ISnmpMessage msgRes = this.sendUnicast(i_targetIp, msgCommunication, i_timeoutMillisec, i_maxRetry);

            // Returns default parameters instead of null when there is no reply.
            if (msgRes == null)
            {
                o_v3CommonParams = new SnmpV3UsmCommonParameters();
                return false;
            }

            // Reply must be SNMPv3 communication format, otherwise false.
            SnmpV3CommunicationFormatMessage msgV3Communication = msgRes as SnmpV3CommunicationFormatMessage; 
            if (msgV3Communication == null)
            {
                o_v3CommonParams = new SnmpV3UsmCommonParameters();
                return false;
            }

            // Reads boots and time from the reply's security parameters without authenticating or
            // decrypting the reply.
            SnmpV3UserBasedSecurityModel msv3usm = new SnmpV3UserBasedSecurityModel(msgV3Communication.SecurityParameters);
            // Engine ID is echoed from i_targetEngineId.
            o_v3CommonParams = new SnmpV3UsmCommonParameters(i_targetEngineId, msv3usm.MsgAuthoritativeEngineBoots, msv3usm.MsgAuthoritativeEngineTime);
            return true;

        }

        /// <summary>
        /// varBindList NULLのリクエスト
        /// </summary>
        /// <remarks>
        /// 機器のもつSnmpEngineIdがとれる
        /// </remarks>
        /// <param name="i_target">対象IPアドレス。</param>
        /// <param name="i_v3UsmCommonParams">SnmpV3UsmCommonParameters。</param>
        /// <param name="i_objectIdentifierList">リクエスト対象OIDリスト</param>
        /// <param name="i_timeoutMillisec">通信Timeout時間[ms]</param>
        /// <param name="i_maxRetry">リトライ回数</param>
        /// <param name="o_snmpResponse">SNMP GETResponse 結果</param>
        /// <returns>結果正常の有無。応答が正常ならリクエストに対応した機器の結果を返す 正常ならtrue。</returns>
        public bool GetRequest(IPAddress i_target, SnmpV3UsmCommonParameters i_v3UsmCommonParams, List<string> i_objectIdentifierList, int i_timeoutMillisec, int i_maxRetry, out SnmpGetResponse o_snmpResponse)
        {
            // OID strings are parsed into arrays of numbers before the request is built.
            List<UInt32[]> getObjectIdList = new List<UInt32[]>();
            UInt32[] l_snmpV3OidArray;

            foreach (string oidString in i_objectIdentifierList)
            {
                // Strings that fail to parse are silently dropped, so the request can carry fewer
                // bindings than the caller listed, even none.
                if (Utility.StringOidToUintArray(oidString, out l_snmpV3OidArray))
                {
                    // Each parsed array is cloned before it is stored in the list.
                    getObjectIdList.Add((UInt32[])l_snmpV3OidArray.Clone());
                }
            }

            // Delegates to the numeric overload, which adds the PDU type.
            return this.GetRequest(i_target, i_v3UsmCommonParams, getObjectIdList, i_timeoutMillisec, i_maxRetry, out o_snmpResponse);
        }

        /// <summary>
        /// varBindList NULLのリクエスト
        /// </summary>
        /// <remarks>
        /// 機器のもつSnmpEngineIdがとれる<para />
        /// SnmpOIDは "." 区切りの数値文字列のみ対応
        /// </remarks>
        /// <param name="i_target">対象IPアドレス。</param>
        /// <param name="i_v3UsmCommonParams">SnmpV3UsmCommonParameters。</param>
        /// <param name="i_objectIdentifierList">リクエスト対象OIDリスト</param>
        /// <param name="i_timeoutMillisec">通信Timeout時間[ms]</param>
        /// <param name="i_maxRetry">リトライ回数</param>
        /// <param name="o_snmpResponse">SNMP GETResponse 結果</param>
        /// <returns>結果正常の有無。応答が正常ならリクエストに対応した機器の結果を返す 正常ならtrue。</returns>
        public bool GetRequest(IPAddress i_target, SnmpV3UsmCommonParameters i_v3UsmCommonParams, List<UInt32[]> i_objectIdentifierList, int i_timeoutMillisec, int i_maxRetry, out SnmpGetResponse o_snmpResponse)
        {
            // Fresh GetRequest that acts as a template; the helper clones it before adding
            // bindings.
            AbstractPdu pdu = new GetRequest();
            return this.getAndGetNextRequest_unicast(i_target, i_v3UsmCommonParams, pdu, i_objectIdentifierList, i_timeoutMillisec, i_maxRetry, out o_snmpResponse);
           
        }
        /// <summary>
        /// varBindList NULLのリクエスト
        /// </summary>
        /// <param name="i_target">対象IPアドレス。</param>
        /// <param name="i_v3UsmCommonParams">SnmpV3UsmCommonParameters。</param>
        /// <param name="i_objectIdentifierList">リクエスト対象OIDリスト</param>
        /// <param name="i_timeoutMillisec">通信Timeout時間[ms]</param>
        /// <param name="i_maxRetry">リトライ回数</param>
        /// <param name="o_snmpResponse">SNMP GETResponse 結果</param>
        /// <returns>結果正常の有無。応答が正常ならリクエストに対応した機器の結果を返す 正常ならtrue。</returns>
        public bool GetRequest_CheckReportOID(IPAddress i_target, SnmpV3UsmCommonParameters i_v3UsmCommonParams, List<string> i_objectIdentifierList, int i_timeoutMillisec, int i_maxRetry, out SnmpGetResponse o_snmpResponse)
        {
            // Same parsing as GetRequest: OID strings that do not parse are dropped without error.
            List<UInt32[]> getObjectIdList = new List<UInt32[]>();
            UInt32[] l_snmpV3OidArray;
            foreach (string oidString in i_objectIdentifierList)
            {
                if (Utility.StringOidToUintArray(oidString, out l_snmpV3OidArray))
                {
                    getObjectIdList.Add((UInt32[])l_snmpV3OidArray.Clone());
                }
            }

            AbstractPdu pdu = new GetRequest();
            // Same path as the numeric GetRequest, but the result is then passed to
            // checkReportOID.
            bool result = this.getAndGetNextRequest_unicast(
                i_target,
                i_v3UsmCommonParams,
                pdu,
                getObjectIdList,
                i_timeoutMillisec,
                i_maxRetry,
                out o_snmpResponse);
            
            // Reporting is rewritten only on success; a failed call returns its null response
            // unchanged.
            if (result)
            {
                if (o_snmpResponse != null)
                {
                    // Replaces the response with a copy whose ErrorStatus may name a Report
                    // counter.
                    o_snmpResponse = this.checkReportOID(o_snmpResponse);
                }
            }
            return result;
        }

        /// <summary>
        /// GetNextRequest GetBulkRequest未対応
        /// </summary>
        /// <remarks>
        /// varBindList NULLのリクエスト<para />
        /// 機器のもつSnmpEngineIdがとれる
        /// </remarks>
        /// <param name="i_target">対象IPアドレス。</param>
        /// <param name="i_v3UsmCommonParams">SnmpV3UsmCommonParameters。</param>
        /// <param name="i_objectIdentifierList">リクエスト対象OIDリスト</param>
        /// <param name="i_timeoutMillisec">通信Timeout時間[ms]</param>
        /// <param name="i_maxRetry">リトライ回数</param>
        /// <param name="o_snmpResponse">SNMP GETResponse 結果</param>
        /// <returns>結果正常の有無。応答が正常ならリクエストに対応した機器の結果を返す 正常ならtrue。</returns>
        public bool GetNextRequest(IPAddress i_target, SnmpV3UsmCommonParameters i_v3UsmCommonParams, List<string> i_objectIdentifierList, int i_timeoutMillisec, int i_maxRetry, out SnmpGetResponse o_snmpResponse)
        {
            // Same string-to-array conversion as the Get overload, with the same silent dropping
            // of bad OIDs.
            List<UInt32[]> getObjectIdList = new List<UInt32[]>();
            UInt32[] l_snmpV3OidArray;

            foreach (string oidString in i_objectIdentifierList)
            {
                if (Utility.StringOidToUintArray(oidString, out l_snmpV3OidArray))
                {
                    getObjectIdList.Add((UInt32[])l_snmpV3OidArray.Clone());
                }
            }
            // Delegates to the numeric GetNext overload.
            return this.GetNextRequest(i_target, i_v3UsmCommonParams, getObjectIdList, i_timeoutMillisec, i_maxRetry, out o_snmpResponse);
        }

        /// <summary>
        /// GetNextRequest GetBulkRequest未対応
        /// </summary>
        /// <remarks>
        /// varBindList NULLのリクエスト<para />
        /// 機器のもつSnmpEngineIdがとれる
        /// </remarks>
        /// <param name="i_target">対象IPアドレス。</param>
        /// <param name="i_v3UsmCommonParams">SnmpV3UsmCommonParameters。</param>
        /// <param name="i_objectIdentifierList">リクエスト対象OIDリスト</param>
        /// <param name="i_timeoutMillisec">通信Timeout時間[ms]</param>
        /// <param name="i_maxRetry">リトライ回数</param>
        /// <param name="o_snmpResponse">SNMP GETResponse 結果</param>
        /// <returns>結果正常の有無。応答が正常ならリクエストに対応した機器の結果を返す 正常ならtrue。</returns>
        public bool GetNextRequest(IPAddress i_target, SnmpV3UsmCommonParameters i_v3UsmCommonParams, List<UInt32[]> i_objectIdentifierList, int i_timeoutMillisec, int i_maxRetry, out SnmpGetResponse o_snmpResponse)
        {
            // GetNextRequest template; each listed OID yields its successor in the reply.
            AbstractPdu pdu = new GetNextRequest();
            return this.getAndGetNextRequest_unicast(i_target, i_v3UsmCommonParams, pdu, i_objectIdentifierList, i_timeoutMillisec, i_maxRetry, out o_snmpResponse);
 
        }

        /// <summary>
        /// Walk。GetBulkRequest未対応
        /// </summary>
        /// <param name="i_target">対象IPアドレス。</param>
        /// <param name="i_v3UsmCommonParams">SnmpV3UsmCommonParameters。</param>
        /// <param name="i_rootObjectIdentifier">Walk開始OID。</param>
        /// <param name="i_timeoutMillisec">通信Timeout時間[ms]</param>
        /// <param name="i_maxRetry">リトライ回数</param>
        /// <param name="o_walkResult">SNMP GETResponse 結果。Walkに成功し、かつ返した SNMP GET-Response PDU における Error-Status が"0"（noError）ならば、すべての変数のValueに対して、"endOfMibView"(上記結果に吸収する)を除いた値を取得できる。Walkが成功しなかった場合、または endOfMibView 以外の何らかのエラーを返してきた場合には、取得できなかった変数の値に"null"が入る</param>
        public void Walk(IPAddress i_target, SnmpV3UsmCommonParameters i_v3UsmCommonParams, string i_rootObjectIdentifier, int i_timeoutMillisec, int i_maxRetry, out SnmpGetResponse o_walkResult)
        {
            UInt32[] l_snmpV3OidArray;
            // Root OID that does not parse makes the walk throw ArgumentException instead of
            // returning a result.
            if (!Utility.StringOidToUintArray(i_rootObjectIdentifier, out l_snmpV3OidArray))
            {
                throw new ArgumentException();
            }

            // Continues with the parsed numeric root.
            this.Walk(i_target, i_v3UsmCommonParams, l_snmpV3OidArray, i_timeoutMillisec, i_maxRetry, out o_walkResult);
        }

        /// <summary>
        /// Walk。GetBulkRequest未対応
        /// </summary>
        /// <param name="i_target">対象IPアドレス。</param>
        /// <param name="i_v3UsmCommonParams">SnmpV3UsmCommonParameters。</param>
        /// <param name="i_rootObjectIdentifier">Walk開始OID。</param>
        /// <param name="i_timeoutMillisec">通信Timeout時間[ms]</param>
        /// <param name="i_maxRetry">リトライ回数</param>
        /// <param name="o_walkResult">SNMP GETResponse 結果。Walkに成功し、かつ返した SNMP GET-Response PDU における Error-Status が"0"（noError）ならば、すべての変数のValueに対して、"endOfMibView"(上記結果に吸収する)を除いた値を取得できる。Walkが成功しなかった場合、または endOfMibView 以外の何らかのエラーを返してきた場合には、取得できなかった変数の値に"null"が入る</param>
        public void Walk(IPAddress i_target, SnmpV3UsmCommonParameters i_v3UsmCommonParams, uint[] i_rootObjectIdentifier, int i_timeoutMillisec, int i_maxRetry, out SnmpGetResponse o_walkResult)
        {
            // All three inputs are checked here, before any network traffic.
            if (i_target == null)
            {
                throw new ArgumentNullException();
            }
            if (i_v3UsmCommonParams == null)
            {
                throw new ArgumentNullException();
            }
            if (i_rootObjectIdentifier == null)
            {
                throw new ArgumentNullException();
            }

            //停止条件にするRoot Oid文字列
            string rootOidString;
            // Root's dotted text is what the stop test below compares against.
            if (!Utility.UintArrayToOidString((UInt32[])i_rootObjectIdentifier.Clone(), out rootOidString))
            {
                // Root that cannot be turned back into text also throws ArgumentException.
                throw new ArgumentException();
            }

            // GetNextRequestを用いて実施
            AbstractPdu pdu = new GetNextRequest();

            // OID walk対象OID
            UInt32[] walkOid = (UInt32[])i_rootObjectIdentifier.Clone();
            // SnmpGetResponse
            SnmpGetResponse getResponse;
            // 戻り値 VarBindList(IPAddressを省く)
            List<SnmpVarBind> resultSnmpVarBindList = new List<SnmpVarBind>();
            // 戻り値 ErrorStatus
            Constants.SnmpErrorStatus resultErrorStatus = Constants.SnmpErrorStatus.GenErr;
            // 戻り値 ErrorIndex
            int resultErrorIndex = 0;

            // 対象OIDリスト
            List<UInt32[]> getNextRequestObjectIdList = new List<UInt32[]>();

            //Walk Exec Start
            while(true)
            {
                //対象OIDは1つ固定
                getNextRequestObjectIdList.Clear();
                // Exactly one OID per round: the one returned by the previous round, starting at
                // the root.
                getNextRequestObjectIdList.Add(walkOid);
                // Same GetNextRequest object is passed every round; the helper clones it, so
                // bindings never build up across iterations.
                bool result = this.getAndGetNextRequest_unicast(
                    i_target,
                    i_v3UsmCommonParams,
                    pdu,
                    getNextRequestObjectIdList,
                    i_timeoutMillisec,
                    i_maxRetry,
                    out getResponse);

                //<非対応事項>
                //GetBulkRequestには今のとこ･･･対応しない
                //GetNextRequestがMaxRepititionsOverで返却に失敗した際の
                //GetNextRequest*(non-repeaters)のみの検索もしない。

                if (result == false)
                {
                    //レスポンス無し時には終了
                    break;
                }
                // getResponse is always set when result is true. Any non-NoError status ends the
                // walk and keeps the bindings gathered so far.
                if (getResponse.ErrorStatus != Constants.SnmpErrorStatus.NoError)
                {
                    //エラー返却時には終了
                    break;
                }

                //次に取得するOID
                string oidString_now  = getResponse.VarBindList[0].OidString;
                // Next round starts from the OID the agent just returned.
                walkOid = (UInt32[])getResponse.VarBindList[0].OidUIntArray.Clone();

                //停止条件にする親子関係にならない場合は正常終了
                if (false == oidString_now.Contains(rootOidString + "."))
                {
                    // Substring stop test: with root 1.3.6.1.2.1.1, the reply 1.3.6.1.2.1.1.5.0
                    // contains "1.3.6.1.2.1.1." and the walk goes on; 1.3.6.1.2.1.2.1.0 does not,
                    // so the walk stops without keeping it.
                    break;
                }
                // Only bindings that pass the subtree test are kept, one per round.
                resultSnmpVarBindList.Add(getResponse.VarBindList[0]);
                // Always NoError at this point. The result reads NoError once at least one binding
                // is collected and stays GenErr when none is.
                resultErrorStatus = getResponse.ErrorStatus;
                // Index from the last accepted reply, which is 0 unless the agent reports
                // otherwise.
                resultErrorIndex = getResponse.ErrorIndex;

            }

            // Built on every exit path, so o_walkResult is never null. A walk that fails on its
            // first request returns GenErr, index 0 and an empty list.
            o_walkResult = new SnmpGetResponse(i_target, resultErrorStatus, resultErrorIndex, resultSnmpVarBindList);
        }
        /// <summary>
        /// SetRequest(Unicast専用)
        /// </summary>
        /// <param name="i_target">対象IPアドレス。</param>
        /// <param name="i_v3UsmCommonParams">SnmpV3UsmCommonParameters。</param>
        /// <param name="i_setRequestList">SnmpSetRequest。</param>
        /// <param name="i_timeoutMillisec">通信Timeout時間[ms]</param>
        /// <param name="i_maxRetry">リトライ回数()</param>
        /// <param name="o_snmpResponse">SNMP GETResponse 結果</param>
        /// <returns>結果正常の有無。正常ならtrue。</returns>
        public bool SetRequest_Unicast(IPAddress i_target, SnmpV3UsmCommonParameters i_v3UsmCommonParams, List<SnmpSetRequest> i_setRequestList, int i_timeoutMillisec, int i_maxRetry, out SnmpGetResponse o_snmpResponse)
        {
            // Target and list are checked here; the common parameters are read directly on the
            // next line.
            if(i_target == null)
            {
                throw new ArgumentNullException();
            }
            // Null list throws, whereas an empty list still sends a SetRequest with no bindings.
            if (i_setRequestList == null)
            {
                throw new ArgumentNullException();
            }
            
            // 設定情報の変換
            SnmpV3UserBasedSecurityModel security = new SnmpV3UserBasedSecurityModel(i_v3UsmCommonParams.EngineId, i_v3UsmCommonParams.EngineBoots, i_v3UsmCommonParams.EngineTime, this.m_username, m_authenticationAlgorithm, m_authenticationPassword,m_privacyAlgorithm, m_privacyPassword);
            // Upper half of the message ID comes from the engine boots. m_msgFlags is used
            // unchanged, so the request is reportable only if the configured flags say so.
            SnmpV3PlainFormatMessage msgPlain = new SnmpV3PlainFormatMessage(createMsgId(security.MsgAuthoritativeEngineBoots), this.m_msgMaxSize, m_msgFlags, Message.Constants.SecurityModel.UserbaseSecurityModel, security.SecurityParameters, security.MsgAuthoritativeEngineId, this.m_contextName);

            // Bindings are added in list order; null requests and requests with a null VarBind are
            // skipped.
            SetRequest pdu = new SetRequest();
            foreach (SnmpSetRequest req in i_setRequestList)
            {
                if (req != null)
                {
                    if (req.VarBind != null)
                    {
                        pdu.AddVarBind(req.VarBind);
                    }
                }
            }
            // PDU is attached to the plain message before conversion.
            msgPlain.RegisterPdu(pdu);

            // Authentication and encryption are applied during this conversion.
            SnmpV3CommunicationFormatMessage msgCommunication = security.ConvertFormat(msgPlain);



            // リモートオブジェクトへのアクセス
            ISnmpMessage msgRes = this.sendUnicast(
                    i_target,
                    msgCommunication,
                    i_timeoutMillisec,
                    i_maxRetry);

            // No reply: null response and false.
            if (msgRes == null)
            {
                o_snmpResponse = null;
                return false;
            }

            // Reply that is not an SNMPv3 communication-format message also gives false.
            SnmpV3CommunicationFormatMessage msgV3Communication = msgRes as SnmpV3CommunicationFormatMessage;
            if (msgV3Communication == null)
            {
                o_snmpResponse = null;
                return false;
            }
            // Second security model built from the reply's parameters and this instance's
            // credentials, so the reply can be checked and decrypted.
            SnmpV3UserBasedSecurityModel security2 = new SnmpV3UserBasedSecurityModel(msgV3Communication.SecurityParameters, m_authenticationAlgorithm, m_authenticationPassword, m_privacyAlgorithm, m_privacyPassword);
            // Null here means the reply could not be turned back into a plain message, and the
            // call fails.
            SnmpV3PlainFormatMessage msgPlain2 = security2.ConvertFormat(msgV3Communication);

            if (msgPlain2 == null)
            {
                o_snmpResponse = null;
                return false;
            }

            // 結果を出力用に変換する
            AbstractPdu res = msgPlain2.Pdu as AbstractPdu;
            // Scoped PDU must be an AbstractPdu to read its bindings.
            if (res == null)
            {
                o_snmpResponse = null;
                return false;
            }
            // Reply's bindings, which may contain null entries.
            AbstractVarBind[] varbind_res = res.GetVarBindList();
            // Null binding list is treated as failure.
            if (varbind_res == null)
            {
                o_snmpResponse = null;
                return false;
            }
            // Reply with zero bindings is also treated as failure, even when the agent sent a
            // valid PDU.
            if (varbind_res.Length == 0)
            {
                o_snmpResponse = null;
                return false;
            }
            // Null entries are dropped while the rest are wrapped as SnmpVarBind.
            List<SnmpVarBind> resList = new List<SnmpVarBind>();
            foreach (AbstractVarBind binds in varbind_res)
            {
                if (binds != null)
                {
                    resList.Add(new SnmpVarBind(binds));
                }
            }

            // Returns true whatever the ErrorStatus, so callers must check the status to see
            // whether the set took effect.
            o_snmpResponse = new SnmpGetResponse(
                    i_target,
                    (Constants.SnmpErrorStatus)res.ErrorStatus,
                    res.ErrorIndex, resList);
            return true;
        }
        /// <summary>
        /// SetRequest(Unicast専用)
        /// </summary>
        /// <param name="i_target">対象IPアドレス。</param>
        /// <param name="i_v3UsmCommonParams">SnmpV3UsmCommonParameters。</param>
        /// <param name="i_setRequestList">SnmpSetRequest。</param>
        /// <param name="i_timeoutMillisec">通信Timeout時間[ms]</param>
        /// <param name="i_maxRetry">リトライ回数()</param>
        /// <param name="o_snmpResponse">SNMP GETResponse 結果</param>
        /// <returns>結果正常の有無。正常ならtrue。</returns>
        public bool SetRequest_Unicast_CheckReportOID(IPAddress i_target, SnmpV3UsmCommonParameters i_v3UsmCommonParams, List<SnmpSetRequest> i_setRequestList, int i_timeoutMillisec, int i_maxRetry, out SnmpGetResponse o_snmpResponse)
        {
            // Same exchange as SetRequest_Unicast; the Report mapping is applied afterwards.
            bool result = this.SetRequest_Unicast(i_target, i_v3UsmCommonParams, i_setRequestList, i_timeoutMillisec, i_maxRetry, out o_snmpResponse);

            if (result)
            {
                if (o_snmpResponse != null)
                {
                    // Runs only when the set returned true with a response; on failure
                    // o_snmpResponse stays null.
                    o_snmpResponse = this.checkReportOID(o_snmpResponse);
                }
            }
            return result;
        }


        /// <summary>
        /// Getリクエスト(Unicast専用)
        /// </summary>
        /// <param name="i_target">対象IPアドレス。</param>
        /// <param name="i_v3UsmCommonParams">SnmpV3UsmCommonParameters。</param>
        /// <param name="i_pdu">PDU(GetRequestもしくGetNextRequest専用)</param>
        /// <param name="i_objectIdentifierList">リクエスト対象OIDリスト</param>
        /// <param name="i_timeoutMillisec">通信Timeout時間[ms]</param>
        /// <param name="i_maxRetry">リトライ回数()</param>
        /// <param name="o_snmpResponse">SNMP GETResponse 結果</param>
        /// <returns>結果正常の有無。正常ならtrue。</returns>
        private bool getAndGetNextRequest_unicast(IPAddress i_target, SnmpV3UsmCommonParameters i_v3UsmCommonParams, AbstractPdu i_pdu, List<UInt32[]> i_objectIdentifierList, int i_timeoutMillisec, int i_maxRetry, out SnmpGetResponse o_snmpResponse)
        {

            // Every argument is checked before anything is sent; a null OID list throws, while an
            // empty list is allowed.
            if (i_target == null)
            {
                throw new ArgumentNullException();
            }
            if (i_v3UsmCommonParams == null)
            {
                throw new ArgumentNullException();
            }
            if (i_pdu == null)
            {
                throw new ArgumentNullException();
            }
            if (i_objectIdentifierList == null)
            {
                throw new ArgumentNullException();
            }
            
            // 設定情報の変換
            SnmpV3UserBasedSecurityModel security = new SnmpV3UserBasedSecurityModel(i_v3UsmCommonParams.EngineId, i_v3UsmCommonParams.EngineBoots, i_v3UsmCommonParams.EngineTime, this.m_username, m_authenticationAlgorithm, m_authenticationPassword, m_privacyAlgorithm, m_privacyPassword);
            // Security model holds the target's engine ID, boots and time plus this instance's
            // credentials. The message ID's upper half comes from the boots.
            SnmpV3PlainFormatMessage msgPlain = new SnmpV3PlainFormatMessage(createMsgId(security.MsgAuthoritativeEngineBoots), this.m_msgMaxSize, m_msgFlags, Message.Constants.SecurityModel.UserbaseSecurityModel, security.SecurityParameters, security.MsgAuthoritativeEngineId, this.m_contextName);

            // 取得するMIBに対してリクエストを構築

            // ObjectIdentifier
            AbstractPdu pdu = (AbstractPdu)i_pdu.Clone(); //PDUは入力値のまま
            // Each OID becomes a binding with a Null value, in list order.
            foreach (UInt32[] objectIdentifier in i_objectIdentifierList)
            {
                // Binding holds the OID array itself, not a copy.
                Message.VarBind.Null varBind = new Message.VarBind.Null(objectIdentifier);
                pdu.AddVarBind(varBind);
            }

            // Cloned PDU is attached to the plain message.
            msgPlain.RegisterPdu(pdu);

            // Authentication and encryption, if enabled, are applied here.
            SnmpV3CommunicationFormatMessage msgCommunication = security.ConvertFormat(msgPlain);



            // データの取得処理
            ISnmpMessage msgRes = this.sendUnicast(
                    i_target,
                    msgCommunication,
                    i_timeoutMillisec,
                    i_maxRetry);

            // No reply: o_snmpResponse is null and the result is false.
            if (msgRes == null)
            {
                o_snmpResponse = null;
                return false;
            }

            // Wrong message type: same failure result.
            SnmpV3CommunicationFormatMessage msgV3Communication = msgRes as SnmpV3CommunicationFormatMessage;
            if (msgV3Communication == null)
            {
                o_snmpResponse = null;
                return false;
            }
            // Reply is verified and decrypted with the same credentials used for the request.
            SnmpV3UserBasedSecurityModel security2 = new SnmpV3UserBasedSecurityModel(msgV3Communication.SecurityParameters, m_authenticationAlgorithm, m_authenticationPassword, m_privacyAlgorithm, m_privacyPassword);
            // Null from the conversion means the reply could not be unpacked, and the call fails.
            SnmpV3PlainFormatMessage msgPlain2 = security2.ConvertFormat(msgV3Communication);

            if (msgPlain2 == null)
            {
                o_snmpResponse = null;
                return false;
            }

            // 結果を出力用に変換する
            AbstractPdu res = msgPlain2.Pdu as AbstractPdu;
            // Reply without an AbstractPdu is a failure.
            if (res == null)
            {
                o_snmpResponse = null;
                return false;
            }
            // Binding list is read from the decoded PDU.
            AbstractVarBind[] varbind_res = res.GetVarBindList();
            if (varbind_res == null)
            {
                o_snmpResponse = null;
                return false;
            }
            // Empty binding list is treated as failure, so Walk stops when this happens.
            if (varbind_res.Length == 0)
            {
                o_snmpResponse = null;
                return false;
            }
            // Null entries are skipped when copying into the result list.
            List<SnmpVarBind> resList = new List<SnmpVarBind>();
            foreach (AbstractVarBind binds in varbind_res)
            {
                if (binds != null)
                {
                    resList.Add(new SnmpVarBind(binds));
                }
            }
            // Built with the agent's own error status and index.
            o_snmpResponse = new SnmpGetResponse(
                    i_target,
                    (Constants.SnmpErrorStatus)res.ErrorStatus,
                    res.ErrorIndex, resList);
            // True means only that a decodable reply with bindings arrived; the status inside may
            // still be an error.
            return true;
        }

        /// <summary>
        /// msgIdを生成
        /// 0-2147483647
        /// 上位16Ibit:engine boot
        /// 下位16Ibit:incrementする
        /// </summary>
        /// <param name="i_engineBoots">機器のEngine Boot</param>
        /// <returns></returns>
        public static Int32 CreateMsgId(Int32 i_engineBoots)
        {
            // Public entry point that shares the same counter as internal message creation.
            return createMsgId(i_engineBoots);
        }

        private static Int32 createMsgId(Int32 i_engineBoots)
        {

            // Result is computed and the counter advanced in one locked step.
            Int32 result = 0;
            // Lock ensures concurrent callers never read the same counter value before it is
            // incremented.
            lock (sync)
            {
                // Keeps the low 15 bits of boots and moves them to bits 16-30, so 0x8003 and 3
                // both give 0x00030000.
                Int32 engineBoots = (i_engineBoots & 0x00007FFF) << 16;
                // Counter is already kept within 16 bits; the mask makes the range explicit.
                Int32 lowerBytes = m_msgIdLowerCounter & 0x0000FFFF;
                // Example: boots 3 and counter 10 give (3 << 16) | 10 = 196618.
                result = engineBoots | lowerBytes;
                //0-2147483647(int.Max値)のため
                result = result & int.MaxValue;

                // Increments and wraps, so after 65535 the next ID's lower half is 0.
                m_msgIdLowerCounter = (m_msgIdLowerCounter + 1) & 0x0000FFFF;
            }
            return result;
        }


        /// <summary>
        /// SNMP失敗要因ResponseコードOIDの
        /// 到達したResponseOidがReportOIDの場合、
        /// SnmpGetResponseのErrorStatus値を
        /// 置き換える
        /// </summary>
        /// <param name="i_snmpResponse">応答内容</param>
        /// <returns></returns>
        private SnmpGetResponse checkReportOID(SnmpGetResponse i_snmpResponse)
        {
            // Null VarBindList returns the original object unchanged.
            SnmpGetResponse result = i_snmpResponse;
            if (i_snmpResponse.VarBindList != null)
            {

                // Starts from the agent's own status and changes it only when a listed OID
                // appears.
                Constants.SnmpErrorStatus newErrorStatus = i_snmpResponse.ErrorStatus;
                // Every binding is examined; if several listed OIDs appear, the last one in the
                // list decides.
                foreach (SnmpVarBind varBind in i_snmpResponse.VarBindList)
                {
                    // Requires an exact match of the whole dotted string; the case labels set
                    // which status each listed OID gives.
                    switch (varBind.OidString)
                    {
                        case "1.3.6.1.6.3.15.1.1.1.0": newErrorStatus = Constants.SnmpErrorStatus.usmStatsUnsupportedSecLevels; break;
                        case "1.3.6.1.6.3.15.1.1.2.0": newErrorStatus = Constants.SnmpErrorStatus.usmStatsNotInTimeWindows; break;
                        case "1.3.6.1.6.3.15.1.1.3.0": newErrorStatus = Constants.SnmpErrorStatus.usmStatsUnknownUserNames; break;
                        case "1.3.6.1.6.3.15.1.1.4.0": newErrorStatus = Constants.SnmpErrorStatus.usmStatsUnknownEngineIDs; break;
                        case "1.3.6.1.6.3.15.1.1.5.0": newErrorStatus = Constants.SnmpErrorStatus.usmStatsWrongDigests; break;
                        case "1.3.6.1.6.3.15.1.1.6.0": newErrorStatus = Constants.SnmpErrorStatus.usmStatsDecryptionErrors; break;
                        case "1.3.6.1.6.3.11.2.1": newErrorStatus = Constants.SnmpErrorStatus.snmpMPDStats; break;
                        case "1.3.6.1.6.3.11.2.1.1.0": newErrorStatus = Constants.SnmpErrorStatus.snmpUnknownSecurityModels; break;
                        case "1.3.6.1.6.3.11.2.1.2.0": newErrorStatus = Constants.SnmpErrorStatus.snmpInvalidMsgs; break;
                        case "1.3.6.1.6.3.11.2.1.3.0": newErrorStatus = Constants.SnmpErrorStatus.snmpUnknownPDUHandlers; break;
                        case "1.3.6.1.6.3.12.1.4.0": newErrorStatus = Constants.SnmpErrorStatus.snmpUnavailableContexts; break;
                        case "1.3.6.1.6.3.12.1.5.0": newErrorStatus = Constants.SnmpErrorStatus.snmpUnknownContexts; break;
                        // Other OIDs leave the status as it is.
                        default:break;
                    }
                }

                // Returns a new response that holds a new list of the same SnmpVarBind objects,
                // keeping source and ErrorIndex.
                result = new SnmpGetResponse(i_snmpResponse.ResponseSource, 
                                                newErrorStatus, 
                                                i_snmpResponse.ErrorIndex, 
                                                new List<SnmpVarBind>( i_snmpResponse.VarBindList));
            }
            return result;
        }
    }

}
