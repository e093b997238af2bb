/*
 * Represents a GetBulkRequest PDU node whose children are parsed from message bytes or added
 * later, and whose serialization comes from the base class.
 */
using System.Collections.Generic;

namespace Selnevel.PelneNex.Protocol.Snmp.Tlv
{
    /// <summary>
    /// Identifier 0xA5(GetBulkRequestPdu)に対応するクラスです。
    /// </summary>
    public class GetBulkPdu : AbstractConstructorTlv
    {
        /// <summary>
        /// GetBulkPduのコンストラクタで、呼出し時にバイト配列を入力します。
        /// </summary>
        /// <param name="i_message">変換元となるバイト配列TLVバイナリ</param>
        /// <param name="i_messageOffset">TLVバイナリの開始地点</param>
        /// <param name="i_messageLength">TLVバイナリの長さ</param>
        public GetBulkPdu(byte[] i_message, uint i_messageOffset, uint i_messageLength)
        {
            m_DataType = Constants.TagId.GETBULKREQUESTPDU;
            // The factory parses the region into child nodes, replacing the empty list made by the
            // base field initializer.
            m_childrenList = m_tlvFactory.CreateList(i_message, i_messageOffset, i_messageLength);
        }


        /// <summary>
        /// GetBulkPduのコンストラクタで、引数の無い場合には、
        /// Identifier、および List をセットして保持するだけのメカニズムを提供する。
        /// </summary>
        public GetBulkPdu()
        {
            this.m_DataType = Constants.TagId.GETBULKREQUESTPDU;
            // Starts with no children, which callers add with Add before calling ToByteArray.
            this.m_childrenList = new List<ITlvComponent>();
        }
    }
}
