/*
 * Models an unencrypted scoped PDU: a context engine ID, a context name and a PDU, kept together
 * so they can be encoded as one sequence TLV or rebuilt from bytes. One constructor takes the
 * three parts directly. The other parses a TLV byte stream with TlvFactory and passes the PDU
 * component to PdusFactory. Both store private copies, and the getters and Clone return fresh
 * copies, so an instance shares no mutable state with callers. ToTlv writes the parts in the order
 * the byte constructor reads them: engine ID, then name, then PDU.
 */
using System;
using System.Collections.Generic;

namespace Selnevel.PelneNex.Protocol.Snmp.Message.Security
{
    /// <summary>
    /// セキュリティの"暗号化"を施していないPDUを表す
    /// </summary>
    public class ScopedPdu : IScopedPduData
    {
        /// <summary>
        /// メッセージに埋め込まれた、スコープPDU(v2c形式のPDUとして読む)と対になったオーセリテイテイブSNMPエンジンを表す
        /// </summary>
        private byte[] m_contextEngineId;
        /// <summary>
        /// コンテキストの名前
        /// </summary>
        private byte[] m_contextName;
        /// <summary>
        /// スコープPDU(≒PDU, v2c形式のPDUとして読む)
        /// </summary>
        private Pdu.AbstractPdus m_data_in_snmpV2cFromat;

        /// <summary>
        /// メッセージに埋め込まれた、スコープPDU(v2c形式のPDUとして読む)と対になったオーセリテイテイブSNMPエンジンを表す、コンテキストの名前、スコープPDU(≒PDU, v2c形式のPDUとして読む)を使って、暗号化を施していないPDUを作る
        /// </summary>
        /// <param name="i_contextEngineId">メッセージに埋め込まれた、スコープPDU(v2c形式のPDUとして読む)と対になったオーセリテイテイブSNMPエンジンを表す</param>
        /// <param name="i_contextName">コンテキストの名前</param>
        /// <param name="i_pdu">スコープPDU(≒PDU, v2c形式のPDUとして読む)</param>
        /// <exception cref="System.ArgumentNullException">引数でnullの参照が渡された場合</exception>
        public ScopedPdu(byte[] i_contextEngineId, byte[] i_contextName, Pdu.AbstractPdus i_pdu)
        {
            // All three parts must be non-null because the getters, Clone and ToTlv call Clone or
            // ToTlv on them without further checks.
            if (null == i_contextEngineId)
            {
                throw new System.ArgumentNullException();
            }
            if (null == i_contextName)
            {
                throw new System.ArgumentNullException();
            }
            if (null == i_pdu)
            {
                throw new System.ArgumentNullException();
            }

            // Each part is copied, so the caller can reuse or change its arrays and PDU after
            // construction without affecting this instance.
            this.m_contextEngineId = (byte[])i_contextEngineId.Clone();
            this.m_contextName = (byte[])i_contextName.Clone();
            this.m_data_in_snmpV2cFromat = (Pdu.AbstractPdus)i_pdu.Clone();
        }

        /// <summary>
        /// この形式でセキュリティの"暗号化"を施していないPDUを表すバイト列から、AbstractPdusの派生クラスを読み込んでScopedPduを作成する
        /// </summary>
        /// <param name="i_byteArray">この形式でセキュリティの"暗号化"を施していないPDUを表すバイト列</param>
        /// <exception cref="System.ArgumentNullException">引数でnullの参照が渡された場合</exception>
        /// <exception cref="Message.Factory.StructureException">不正な構造のバイト配列だった場合</exception>
        /// <exception cref="Message.Factory.UnknownDataException">不明なデータだった場合</exception>
        public ScopedPdu(byte[] i_byteArray)
        {
            Tlv.Factory.TlvFactory tlvFactory = new Tlv.Factory.TlvFactory();
            // The components are consumed in a fixed order from this single enumerator. Each step
            // tests the type of Current and throws StructureException when it does not match.
            IEnumerator<Tlv.ITlvComponent> enumerater = tlvFactory.Create(i_byteArray).GetEnumerator();

            enumerater.MoveNext();
            // The stream must start with a sequence. The component after it is taken as the
            // context engine ID.
            if (enumerater.Current is Tlv.Sequence)
            {
                enumerater.MoveNext();
            }
            else
            {
                throw new Factory.StructureException();
            }

            byte[] contextEngineId;
            {
                Tlv.OctetString componentInSequence = enumerater.Current as Tlv.OctetString;
                if (null != componentInSequence)
                {
                    contextEngineId = (byte[])componentInSequence.ValueArray.Clone();
                    enumerater.MoveNext();
                }
                else
                {
                    throw new Factory.StructureException();
                }
            }

            byte[] contextName;
            {
                // The second octet string is the context name. A non-octet-string component in
                // this position also counts as a malformed structure.
                Tlv.OctetString componentInSequence = enumerater.Current as Tlv.OctetString;
                if (null != componentInSequence)
                {
                    contextName = (byte[])componentInSequence.ValueArray.Clone();
                    enumerater.MoveNext();
                }
                else
                {
                    throw new Factory.StructureException();
                }
            }

            Message.Factory.PdusFactory pdusFactory = new Factory.PdusFactory();
            // The component after the context name is passed to PdusFactory to build the PDU.
            // Nothing after it is read.
            Pdu.AbstractPdus pdu = pdusFactory.Create(enumerater.Current);

            // The parsed values are copied again before they are stored, matching the copy rule of
            // the other constructor.
            this.m_contextEngineId = (byte[])contextEngineId.Clone();
            this.m_contextName = (byte[])contextName.Clone();
            this.m_data_in_snmpV2cFromat = (Pdu.AbstractPdus)pdu.Clone();
        }

        /// <summary>
        /// メッセージに埋め込まれた、スコープPDU(v2c形式のPDUとして読む)と対になったオーセリテイテイブSNMPエンジンを表す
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
        /// スコープPDU(≒PDU, v2c形式のPDUとして読む)
        /// </summary>
        public Pdu.AbstractPdus Data
        {
            get
            {
                // Data returns a copy of the PDU, so adding variable bindings to the returned
                // object does not change this scoped PDU.
                return (Pdu.AbstractPdus)this.m_data_in_snmpV2cFromat.Clone();
            }
        }

        /// <summary>
        /// メンバ変数の値を別インスタンスにコピーした参照を作成する
        /// </summary>
        /// <returns>メンバ変数の値を別インスタンスにコピーした参照</returns>
        public Object Clone()
        {
            // The constructor copies its arguments again, so the result shares no arrays or PDU
            // object with this instance.
            return new ScopedPdu(
                (byte[])this.m_contextEngineId.Clone(),
                (byte[])this.m_contextName.Clone(),
                (Pdu.AbstractPdus)this.m_data_in_snmpV2cFromat.Clone());
        }


        /// <summary>
        /// Tlvへ変換
        /// </summary>
        /// <returns>Tlv</returns>
        public Tlv.ITlvComponent ToTlv()
        {
            // The sequence holds the engine ID, the name and the PDU's own TLV in this order,
            // which is the order the byte constructor expects when reading them back.
            Tlv.Sequence sequence = new Tlv.Sequence();
            Tlv.OctetString contextEngineId = new Tlv.OctetString(this.m_contextEngineId);
            Tlv.OctetString contextName = new Tlv.OctetString(this.m_contextName);
            Tlv.ITlvComponent iTlvComponent = this.m_data_in_snmpV2cFromat.ToTlv();

            sequence.Add(contextEngineId);
            sequence.Add(contextName);
            sequence.Add(iTlvComponent);

            return sequence;
        }

        /// <summary>
        /// バイト配列の長さ(±#オクテット)を取得する
        /// </summary>
        /// <returns>バイト配列の長さ(±#オクテット)</returns>
        public int GetLentghInByteArray()
        {
            // The length counts the whole encoded sequence, including tag and length octets, so it
            // grows whenever any of the three parts grows.
            return this.ToTlv().ToByteArray().Length;
        }
    }
}
