/*
 * Represents an SNMP version 3 message before a security model is applied, used to collect a PDU
 * and its variable bindings while tracking the encoded size. The constructor sets the header
 * values, security parameters, context engine ID and context name. The PDU is added later with
 * RegisterPdu and then filled through AddVarBind or the Pdu property. GetLentghInByteArray
 * measures the message as if its scoped part were an unencrypted ScopedPdu. ToTlv and ToByteArray
 * are obsolete errors that throw, so bytes come only from a SnmpV3CommunicationFormatMessage.
 */
using System;

namespace Selnevel.PelneNex.Protocol.Snmp.Message
{
    /// <summary>
    /// SNMPv3の平文Format用のMessageを表す
    /// </summary>
    public class SnmpV3PlainFormatMessage : ISnmpMessage, ITlvConvertable
    {
        /// <summary>
        /// SNMPのMessageの最大バイト数
        /// </summary>
        public const int MAX_BINARY_LENGTH = Int32.MaxValue;
        /// <summary>
        /// バージョン番号(32bit符号付き整数として表現)
        /// </summary>
        private const int m_snmpVersion = 3;
        /// <summary>
        /// メッセージ識別子(message identifier)(32bit符号付き整数として表現)
        /// </summary>
        private int m_msgId;
        /// <summary>
        /// マネージャーがサポートする最大メッセージサイズ(32bit符号付き整数として表現)
        /// </summary>
        private int m_msgMaxSize;
        /// <summary>
        /// グローバルheaderData情報の1オクテットの8つのビットを表す情報(32bit符号付き整数として表現。大文字小文字は区別されない)
        /// </summary>
        private Constants.MsgFlags m_msgFlags;
        /// <summary>
        /// システム(エージェント)が使うセキュリティモデル(32bit符号付き整数として表現)
        /// 処理系が採用するセキュリティモデルが使えるかどうか判定するために使用します
        /// </summary>
        private Constants.SecurityModel m_securityModel;
        /// <summary>
        /// セキュリティメッセージを表すオクテットからなる文字列
        /// オクテットの意味や符号化の形式は、使用するセキュリティモデルによって異なる
        /// </summary>
        private byte[] m_securityParameters;
        /// <summary>
        /// メッセージに埋め込まれたスコープPDUと対になったオーセリテイテイブSNMPエンジンを表す
        /// </summary>
        private byte[] m_contextEngineId;
        /// <summary>
        /// コンテキストの名前
        /// </summary>
        private byte[] m_contextName;
        /// <summary>
        /// PDU
        /// </summary>
        private Pdu.AbstractPdus m_pdu;

        /// <summary>
        /// セキュリティモデル適用前のMessageを作成する
        /// このクラスのままだと、ネットワークに流せない仕様になっているので、
        /// ネットワークに流したい場合は、セキュリティモデルを適用して得られる、
        /// SnmpV3CommunicationFormatMessageクラスを使用する
        /// </summary>
        /// <param name="i_msgId">メッセージ識別子(message identifier)</param>
        /// <param name="i_msgMaxSize">マネージャーがサポートする最大メッセージサイズ</param>
        /// <param name="i_msgFlags">グローバルheaderData情報の1オクテットの8つのビットを表す情報</param>
        /// <param name="i_securityModel">システム(エージェント)が使うセキュリティモデル</param>
        /// <param name="i_securityParameters">セキュリティメッセージを表すオクテットからなる文字列。オクテットの意味や符号化の形式は、使用するセキュリティモデルによって異なる」</param>
        /// <param name="i_contextEngineId">メッセージに埋め込まれたスコープPDUと対になったオーセリテイテイブSNMPエンジンを表す</param>
        /// <param name="i_contextName">コンテキストの名前</param>
        /// <exception cref="System.ArgumentNullException">引数でnullの参照が渡された場合</exception>
        public SnmpV3PlainFormatMessage(
            int i_msgId,
            int i_msgMaxSize,
            Constants.MsgFlags i_msgFlags,
            Constants.SecurityModel i_securityModel,
            byte[] i_securityParameters,
            byte[] i_contextEngineId,
            byte[] i_contextName)
        {
            // The PDU is not a constructor argument, so m_pdu stays null until RegisterPdu is
            // called. GetLentghInByteArray, AddVarBind and Pdu all need that call to have happened
            // first.
            if (null == i_securityParameters)
            {
                throw new System.ArgumentNullException();
            }
            if (null == i_contextEngineId)
            {
                throw new System.ArgumentNullException();
            }
            if (null == i_contextName)
            {
                throw new System.ArgumentNullException();
            }

            this.m_msgId = i_msgId;
            this.m_msgMaxSize = i_msgMaxSize;
            this.m_msgFlags = i_msgFlags;
            this.m_securityModel = i_securityModel;
            // The arrays are copied, so the caller's later changes do not reach the message.
            this.m_securityParameters = (byte[])i_securityParameters.Clone();

            this.m_contextEngineId = (byte[])i_contextEngineId.Clone();
            this.m_contextName = (byte[])i_contextName.Clone();
        }

        /// <summary>
        /// PDUを登録する
        /// </summary>
        /// <param name="i_pdu">PDU</param>
        /// <exception cref="System.ArgumentNullException">引数でnullの参照が渡された場合</exception>
        public void RegisterPdu(Pdu.AbstractPdus i_pdu)
        {
            // A null PDU is rejected, so once registered the PDU is never null.
            if (null == i_pdu)
            {
                throw new System.ArgumentNullException();
            }

            // The PDU is copied on registration, so later changes to the caller's object are not
            // seen here. Calling again replaces the earlier PDU.
            this.m_pdu = (Pdu.AbstractPdus)i_pdu.Clone();
        }

        /// <summary>
        /// PDU内のVarBindListに変数束縛情報を追加する
        /// </summary>
        /// <param name="i_varBind">変数束縛情報</param>
        /// <param name="o_resultByteLength">追加してMessageの最大バイト数に達した場合には追加をせず、その地点でのこのメッセージのバイト数</param>
        /// <returns>変数束縛情報を追加した場合はtrue、追加できなかった場合はfalse</returns>
        /// <exception cref="System.ArgumentNullException">引数でnullの参照が渡された場合</exception>
        public bool AddVarBind(
            VarBind.AbstractVarBind i_varBind,
            out int o_resultByteLength)
        {
            // A null binding is rejected before any length is computed.
            if (null == i_varBind)
            {
                throw new System.ArgumentNullException();
            }

            // The current encoded length plus the encoded length of the new binding must stay
            // below MAX_BINARY_LENGTH. For example, a 120-byte message and a 30-byte binding give
            // 150, well under the limit, so the binding is added.
            if (this.GetLentghInByteArray() + i_varBind.GetLentghInByteArray() < SnmpV3PlainFormatMessage.MAX_BINARY_LENGTH)
            {
                // メッセージの最大バイト数に達しないので追加
                this.Pdu.AddVarBind(i_varBind);
                // The binding has already been added to the stored PDU through the Pdu property.
                // That property returns the held object rather than a copy, so this length
                // includes the new binding.
                o_resultByteLength = this.GetLentghInByteArray();
                return true;
            }

            // メッセージの最大バイト数に達するので追加しない
            o_resultByteLength = this.GetLentghInByteArray();
            // On refusal the message is unchanged, and the reported length is its current size.
            return false;
        }

        /// <summary>
        /// Tlvへ変換
        /// </summary>
        /// <returns>Tlv</returns>
        /// <exception cref="System.InvalidOperationException">このメソッド呼び出しには対応していない場合</exception>
        [Obsolete("このクラスはセキュリティモデル適用前の状態なので、Tlvに変換できません。" +
            "セキュリティモデルを適用して得られる、SnmpV3CommunicationFormatMessageをTlvに変換してください。",
            true)]
        public Tlv.ITlvComponent ToTlv()
        {
            // Always throws at run time. Direct calls are rejected at compile time by the Obsolete
            // error flag.
            throw new System.InvalidOperationException();
        }

        /// <summary>
        /// バイト配列の長さ(バイト)を取得する
        /// </summary>
        /// <returns>バイト配列の長さ(バイト)を取得する</returns>
        public int GetLentghInByteArray()
        {
            // Builds the same outer layout as SnmpV3CommunicationFormatMessage.ToTlv: version,
            // header sequence, security parameters, then the scoped part. Here the scoped part is
            // a plain ScopedPdu.
            Tlv.Sequence sequence = new Tlv.Sequence();
            Tlv.Integer version = new Tlv.Integer(m_snmpVersion);
            Tlv.Sequence headerData = new Tlv.Sequence();
            Tlv.Integer msgID = new Tlv.Integer(this.m_msgId);
            Tlv.Integer msgMaxSize = new Tlv.Integer(this.m_msgMaxSize);
            // Only the low 8 bits of the flags are kept, matching the one-octet flags field of the
            // communication format.
            Tlv.OctetString msgFlags = new Tlv.OctetString(new byte[] { (byte)this.m_msgFlags });
            Tlv.Integer msgSecurityModel = new Tlv.Integer((int)this.m_securityModel);
            headerData.Add(msgID);
            headerData.Add(msgMaxSize);
            headerData.Add(msgFlags);
            headerData.Add(msgSecurityModel);
            Tlv.OctetString securityParameters = new Tlv.OctetString(this.m_securityParameters);
            // A new ScopedPdu is made on each call, which copies the engine ID, name and PDU. Its
            // constructor throws ArgumentNullException if no PDU has been registered yet.
            Security.ScopedPdu scopedPdu =
                new Security.ScopedPdu(this.m_contextEngineId, this.m_contextName, this.m_pdu);

            Tlv.ITlvComponent component = scopedPdu.ToTlv();

            sequence.Add(version);
            sequence.Add(headerData);
            sequence.Add(securityParameters);
            sequence.Add(component);

            // Only the total length is returned. The sequence built here is discarded, and each
            // call repeats the whole build.
            return sequence.GetLentghInByteArray();
        }

        /// <summary>
        /// バイト配列化する
        /// </summary>
        /// <returns>バイト配列</returns>
        /// <exception cref="System.InvalidOperationException">このメソッド呼び出しには対応していない場合</exception>
        [Obsolete("このクラスはセキュリティモデル適用前の状態なので、バイト列化できません。" +
            "セキュリティモデルを適用して得られる、SnmpV3CommunicationFormatMessageをバイト列化してください。",
            true)]
        public byte[] ToByteArray()
        {
            // Always throws at run time, like ToTlv.
            throw new System.InvalidOperationException();
        }

        /// <summary>
        /// スナップVersionを取得する
        /// </summary>
        public int SnmpVersion
        {
            get
            {
                // Returns the constant 3.
                return SnmpV3PlainFormatMessage.m_snmpVersion;
            }
        }

        /// <summary>
        /// メッセージ識別子(message identifier)を取得/設定する
        /// SNMPのmsgIDは、マネージャの仕様としてランダムな値が設定されます
        /// </summary>
        public int MsgId
        {
            get
            {
                return this.m_msgId;
            }
            set
            {
                // MsgId is the only header field with a setter, and the next computed length
                // reflects the new value.
                this.m_msgId = value;
            }
        }

        /// <summary>
        /// マネージャーがサポートする最大メッセージサイズを取得する
        /// </summary>
        public int MsgMaxSize
        {
            get
            {
                return this.m_msgMaxSize;
            }
        }

        /// <summary>
        /// グローバルheaderData情報の1オクテットの8つのビットを表す情報を取得する
        /// </summary>
        public Constants.MsgFlags MsgFlags
        {
            get
            {
                return this.m_msgFlags;
            }
        }

        /// <summary>
        /// システム(エージェント)が使うセキュリティモデルを取得する
        /// 処理系が採用するセキュリティモデルが使えるかどうか判定するために使用する
        /// </summary>
        public Constants.SecurityModel SecurityModel
        {
            get
            {
                return this.m_securityModel;
            }
        }

        /// <summary>
        /// セキュリティメッセージを表すオクテットからなる文字列を取得する
        /// オクテットの意味や符号化の形式は、使用するセキュリティモデルによって異なる
        /// </summary>
        public byte[] SecurityParameters
        {
            get
            {
                // A copy is returned, so callers cannot change the stored array.
                return (byte[])this.m_securityParameters.Clone();
            }
        }

        /// <summary>
        /// メッセージに埋め込まれたスコープPDUと対になったオーセリテイテイブSNMPエンジンを表す
        /// </summary>
        public byte[] ContextEngineId
        {
            get
            {
                return (byte[])this.m_contextEngineId.Clone();
            }
        }
        
        /// <summary>
        /// コンテキストの名前
        /// </summary>
        public byte[] ContextName
        {
            get
            {
                return (byte[])this.m_contextName.Clone();
            }
        }

        /// <summary>
        /// PDUを取得する
        /// </summary>
        /// <exception cref="System.InvalidOperationException">PDU未登録で、getが呼ばれた場合</exception>
        public Pdu.AbstractPdus Pdu
        {
            get
            {
                // Reading Pdu before RegisterPdu throws InvalidOperationException instead of
                // returning null.
                if (null == this.m_pdu)
                {
                    throw new System.InvalidOperationException();
                }
                // The stored PDU itself is returned, not a copy, so changes made through it, as
                // AddVarBind makes, alter this message's PDU.
                return this.m_pdu;
            }
        }
    }
}
