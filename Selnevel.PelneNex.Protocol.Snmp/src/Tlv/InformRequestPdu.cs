/*
 * Represents an InformRequest PDU node whose children are parsed from message bytes or added
 * later, and whose serialization comes from the base class.
 */
using System.Collections.Generic;

namespace Selnevel.PelneNex.Protocol.Snmp.Tlv
{
    /// <summary>
    /// Identifier 0xA6(InformRequestPdu)に対応するクラスです。
    /// </summary>
    public class InformRequestPdu : AbstractConstructorTlv
    {
        /// <summary>
        /// InformRequestPduのコンストラクタで、呼出し時にバイト配列を入力します。
        /// </summary>
        /// <param name="i_message">変換元となるバイト配列TLVバイナリ</param>
        /// <param name="i_messageOffset">TLVバイナリの開始地点</param>
        /// <param name="i_messageLength">TLVバイナリの長さ</param>
        public InformRequestPdu(byte[] i_message, uint i_messageOffset, uint i_messageLength)
        {
            m_DataType = Constants.TagId.INFORMREQUESTPDU;
            // The factory parses the region into child nodes, replacing the empty list made by the
            // base field initializer.
            m_childrenList = m_tlvFactory.CreateList(i_message, i_messageOffset, i_messageLength);
        }


        /// <summary>
        /// InformRequestPduのコンストラクタで、引数の無い場合には、
        /// Identifier、および List をセットして保持するだけのメカニズムを提供する。
        /// </summary>
        public InformRequestPdu()
        {
            m_DataType = Constants.TagId.INFORMREQUESTPDU;
            // Starts with no children, which callers add with Add before calling ToByteArray.
            m_childrenList = new List<ITlvComponent>();
        }
    }
}
