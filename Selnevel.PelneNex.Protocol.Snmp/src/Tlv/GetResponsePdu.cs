using System.Collections.Generic;

namespace Selnevel.PelneNex.Protocol.Snmp.Tlv
{
    /// <summary>
    /// Identifier 0xA2(GetResponsePdu)に対応するクラスです。
    /// TlvFactory クラスを使用して
    /// 「Identifier、および
    /// List」をセットして保持するだけのメカニズムを提供する。
    /// </summary>
    public class GetResponsePdu : AbstractConstructorTlv
    {
        /// <summary>
        /// GetResponsePduのコンストラクタで、呼出し時にバイト配列を入力します。
        /// </summary>
        /// <param name="i_message">変換元となるバイト配列TLVバイナリ</param>
        /// <param name="i_messageOffset">TLVバイナリの開始地点</param>
        /// <param name="i_messageLength">TLVバイナリの長さ</param>
        public GetResponsePdu(byte[] i_message, uint i_messageOffset, uint i_messageLength)
        {
            this.m_DataType = Constants.TagId.GETRESPONSEPDU;
            // The factory parses the region into child elements, kept in message order.
            this.m_childrenList = this.m_tlvFactory.CreateList(i_message, i_messageOffset, i_messageLength);
        }


        /// <summary>
        /// GetResponsePduのコンストラクタで、引数の無い場合には、
        /// Identifier、および List をセットして保持するだけのメカニズムを提供する。
        /// </summary>
        public GetResponsePdu()
        {
            this.m_DataType = Constants.TagId.GETRESPONSEPDU;
            // This starts with no children, which are filled in with Add.
            this.m_childrenList = new List<ITlvComponent>();
        }
    }
}
