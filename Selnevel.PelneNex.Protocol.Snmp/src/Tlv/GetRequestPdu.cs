/*
 * Represents a GetRequest PDU node. Its children either come from parsing message bytes or are
 * added later with Add, and the base class serializes them under tag 160.
 */
using System.Collections.Generic;

namespace Selnevel.PelneNex.Protocol.Snmp.Tlv
{
    /// <summary>
    /// Identifier 0xA0(GetRequestPdu)に対応するクラスです。
    /// 
    /// コンストラクタ呼出し時にMessageを入力します。Identifierによって
    /// 「0xA0(GetRequestPdu)」がセットされると、このGetRequestPdu クラスが使用されます。
    /// TlvFactory クラスを使用して「Identifier、およびList」をセットして保持するだけのメカニズムを提供する。
    /// </summary>
    public class GetRequestPdu : AbstractConstructorTlv
    {
        /// <summary>
        /// GetRequestPduのコンストラクタで、呼出し時にバイト配列を入力する。
        /// </summary>
        /// <param name="i_message">変換元となるバイト配列TLVバイナリ</param>
        /// <param name="i_messageOffset">TLVバイナリの開始地点</param>
        /// <param name="i_messageLength">TLVバイナリの長さ</param>
        public GetRequestPdu(byte[] i_message, uint i_messageOffset, uint i_messageLength)
        {
            this.m_DataType = Constants.TagId.GETREQUESTPDU;
            // The factory parses the region into child nodes, replacing the empty list made by the
            // base field initializer.
            this.m_childrenList = m_tlvFactory.CreateList(i_message, i_messageOffset, i_messageLength);
        }


        /// <summary>
        /// GetRequestPduのコンストラクタで、引数の無い場合には、
        /// Identifier、およびList をセットして保持するだけのメカニズムを提供する。
        /// </summary>
        public GetRequestPdu()
        {
            this.m_DataType = Constants.TagId.GETREQUESTPDU;
            // Starts with no children, so ToByteArray on a fresh instance gives only the tag and a
            // zero-length value until Add is called.
            this.m_childrenList = new List<ITlvComponent>();
        }
    }
}
