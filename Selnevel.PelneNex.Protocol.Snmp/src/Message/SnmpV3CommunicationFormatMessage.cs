/*
 * Represents an SNMP version 3 message after a security model has been applied, ready to be
 * encoded. The header fields, the security parameters and an IScopedPduData, such as a ScopedPdu
 * or an EncryptedPdu, are fixed at construction; only MsgId can change later. ToTlv assembles them
 * into the outer sequence, and GetLentghInByteArray and ToByteArray both work from that tree. The
 * members that would register, add to or read the PDU are marked obsolete as errors and throw,
 * since the scoped data may be encrypted.
 */
using System;

namespace Selnevel.PelneNex.Protocol.Snmp.Message
{
    /// <summary>
    /// SNMPv3の通信Format用のMessageを表す
    /// </summary>
    public class SnmpV3CommunicationFormatMessage : ISnmpMessage, ITlvConvertable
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
        /// メッセージに埋め込まれたスコープPDUは、ある構造を持つ
        /// これを表すインターフェイス
        /// </summary>
        private Security.IScopedPduData m_iScopedPduData;

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="i_msgId">メッセージ識別子(message identifier)</param>
        /// <param name="i_msgMaxSize">マネージャーがサポートする最大メッセージサイズ</param>
        /// <param name="i_msgFlags">グローバルheaderData情報の1オクテットの8つのビットを表す情報</param>
        /// <param name="i_securityModel">システム(エージェント)が使うセキュリティモデル</param>
        /// <param name="i_securityParameters">セキュリティメッセージを表すオクテットからなる文字列。オクテットの意味や符号化の形式は、使用するセキュリティモデルによって異なる」</param>
        /// <param name="i_iScopedPduData">メッセージに埋め込まれたスコープPDUは、ある構造を持つ。これを表すインターフェイス</param>
        /// <exception cref="System.ArgumentNullException">引数でnullの参照が渡された場合</exception>
        public SnmpV3CommunicationFormatMessage(
            int i_msgId,
            int i_msgMaxSize,
            Constants.MsgFlags i_msgFlags,
            Constants.SecurityModel i_securityModel,
            byte[] i_securityParameters,
            Security.IScopedPduData i_iScopedPduData)
        {
            // Only the reference arguments are checked. The integer and enum header values are
            // stored as given, without range checks.
            if (null == i_securityParameters)
            {
                throw new System.ArgumentNullException();
            }
            if (null == i_iScopedPduData)
            {
                throw new System.ArgumentNullException();
            }

            this.m_msgId = i_msgId;
            this.m_msgMaxSize = i_msgMaxSize;
            this.m_msgFlags = i_msgFlags;
            this.m_securityModel = i_securityModel;
            // The parameters are copied, so later changes by the caller do not alter the message
            // that will be encoded.
            this.m_securityParameters = (byte[])i_securityParameters.Clone();
            // The copy is made through the interface's Clone, so an EncryptedPdu stays an
            // EncryptedPdu and a ScopedPdu stays a ScopedPdu.
            this.m_iScopedPduData = (Security.IScopedPduData)i_iScopedPduData.Clone();
        }
        
        /// <summary>
        /// このメソッドは使えません
        /// </summary>
        /// <param name="i_pdu">PDU</param>
        /// <exception cref="System.InvalidOperationException">このメソッド呼び出しには対応していない場合</exception>
        [Obsolete("暗号化処理後のScopedPduDataにはPDUは登録できないので、" +
            "このI/Fは使えません", 
            true)]
        public void RegisterPdu(Pdu.AbstractPdus i_pdu)
        {
            // Because the Obsolete error flag is set, a direct call on this class is a compile
            // error. Any call that still reaches the body at run time gets
            // InvalidOperationException.
            throw new System.InvalidOperationException();
        }

        /// <summary>
        /// このメソッドは使えません
        /// </summary>
        /// <param name="i_varBind">変数束縛情報</param>
        /// <param name="o_resultByteLength">追加してMessageの最大バイト数に達した場合には追加をせず、その地点でのこのメッセージのバイト数</param>
        /// <returns>変数束縛情報を追加した場合はtrue、追加できなかった場合はfalse</returns>
        /// <exception cref="System.InvalidOperationException">このメソッド呼び出しには対応していない場合</exception>
        [Obsolete("暗号化処理後のScopedPduDataにはVarBindを追加できないので、" +
            "このI/Fは使えません", 
            true)]
        public bool AddVarBind(VarBind.AbstractVarBind i_varBind, out int o_resultByteLength)
        {
            // Like RegisterPdu, this always throws. The throw leaves the method before
            // o_resultByteLength is ever assigned.
            throw new System.InvalidOperationException();
        }

        /// <summary>
        /// Tlvへ変換
        /// </summary>
        /// <returns>Tlv</returns>
        public Tlv.ITlvComponent ToTlv()
        {
            // Builds the outer sequence in the order version, header data, security parameters,
            // scoped PDU data. The header sequence itself holds msgID, msgMaxSize, msgFlags and
            // the security model, in that order.
            Tlv.Sequence sequence = new Tlv.Sequence();
            Tlv.Integer version = new Tlv.Integer(m_snmpVersion);
            Tlv.Sequence headerData = new Tlv.Sequence();
            Tlv.Integer msgID = new Tlv.Integer(this.m_msgId);
            Tlv.Integer msgMaxSize = new Tlv.Integer(this.m_msgMaxSize);
            // The flags are cast to one byte and sent as a one-octet string, so only the low 8
            // bits of the enum value survive. For example, a value of 0x105 would be sent as 0x05.
            Tlv.OctetString msgFlags = new Tlv.OctetString(new byte[] { (byte)this.m_msgFlags });
            // The security model enum is written as its underlying integer value.
            Tlv.Integer msgSecurityModel = new Tlv.Integer((int)this.m_securityModel);
            headerData.Add(msgID);
            headerData.Add(msgMaxSize);
            headerData.Add(msgFlags);
            headerData.Add(msgSecurityModel);
            Tlv.OctetString securityParameters = new Tlv.OctetString(this.m_securityParameters);
            // The scoped part encodes itself: a ScopedPdu gives a nested sequence, and an
            // EncryptedPdu gives a single octet string of its ciphertext.
            Tlv.ITlvComponent scopedPdu = 
                this.m_iScopedPduData.ToTlv();

            sequence.Add(version);
            sequence.Add(headerData);
            sequence.Add(securityParameters);
            sequence.Add(scopedPdu);

            return sequence;
        }

        /// <summary>
        /// バイト配列の長さ(バイト)を取得する
        /// </summary>
        /// <returns>バイト配列の長さ(バイト)を取得する</returns>
        public int GetLentghInByteArray()
        {
            // The length is that of the full encoded tree from ToTlv, so each call rebuilds the
            // whole message.
            return this.ToTlv().GetLentghInByteArray();
        }

        /// <summary>
        /// バイト配列化する
        /// </summary>
        /// <returns>バイト配列</returns>
        /// <exception cref="System.InvalidOperationException">メッセージを表す内容がバイト配列の許容サイズを超えた場合</exception>
        public byte[] ToByteArray()
        {
            // ToTlv runs once for this length check and again for the returned bytes.
            if (SnmpV3CommunicationFormatMessage.MAX_BINARY_LENGTH < this.GetLentghInByteArray())
            {
                throw new System.InvalidOperationException();
            }

            return this.ToTlv().ToByteArray();
        }

        /// <summary>
        /// スナップVersionを取得する
        /// </summary>
        public int SnmpVersion
        {
            get
            {
                // Returns the constant 3 for every instance, whatever the header values are.
                return SnmpV3CommunicationFormatMessage.m_snmpVersion;
            }
        }

        /// <summary>
        /// このメソッドは使えません
        /// </summary>
        /// <exception cref="System.InvalidOperationException">このメソッド呼び出しには対応していない場合</exception>
        [Obsolete("暗号化処理後のScopedPduDataのPDUは閲覧できないので、" +
            "このI/Fは使えません", 
            true)]
        public Pdu.AbstractPdus Pdu
        {
            get
            {
                // Always throws at run time, because the PDU may sit inside ciphertext and is not
                // exposed here.
                throw new System.InvalidOperationException();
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

            // MsgId is the only header value that can change after construction. A new value
            // appears in the next ToTlv or ToByteArray result.
            set
            {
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
                // A copy is returned, so the stored parameters stay fixed.
                return (byte[])this.m_securityParameters.Clone();
            }
        }

        /// <summary>
        /// メッセージに埋め込まれたスコープPDUは、ある構造を持つ
        /// これを表すインターフェイスを取得する
        /// </summary>
        public Security.IScopedPduData ScopedPduData
        {
            get
            {
                // Unlike the other getters, this returns the stored object itself rather than a
                // copy.
                return this.m_iScopedPduData;
            }
        }
    }
}
