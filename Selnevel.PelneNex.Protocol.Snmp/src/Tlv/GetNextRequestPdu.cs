using System.Collections.Generic;

namespace Selnevel.PelneNex.Protocol.Snmp.Tlv
{
    /// <summary>
    /// Identifier 0xA1(GetNextRequestPdu)に対応するクラスです。
    /// 
    /// コンストラクタ呼出し時にMessageを入力します。Identifierによって
    /// 「0xA1(GetNextRequestPdu)」がセットされると、この GetNextRequestPdu クラスが使用されます。
    /// TlvFactory クラスを使用して Identifier、およびListをセットして保持するだけのメカニズムを提供する。
    /// </summary>
    public class GetNextRequestPdu : AbstractConstructorTlv
    {

        /// <summary>
        /// GetNextRequestPduのコンストラクタで、呼出し時にバイト配列を入力します。
        /// </summary>
        /// <param name="i_message">変換元となるバイト配列TLVバイナリ</param>
        /// <param name="i_messageOffset">TLVバイナリの開始地点</param>
        /// <param name="i_messageLength">TLVバイナリの長さ</param>
        public GetNextRequestPdu(byte[] i_message, uint i_messageOffset, uint i_messageLength)
        {
            m_DataType = Constants.TagId.GETNEXTREQUESTPDU;
            // The factory parses the region into child elements, kept in message order.
            m_childrenList = m_tlvFactory.CreateList(i_message, i_messageOffset, i_messageLength);
        }


        /// <summary>
        /// GetNextRequestPduのコンストラクタで、引数の無い場合には、
        /// Identifier、および List をセットして保持するだけのメカニズムを提供する。
        /// </summary>
        public GetNextRequestPdu()
        {
            this.m_DataType = Constants.TagId.GETNEXTREQUESTPDU;
            // This starts with no children, which are filled in with Add.
            this.m_childrenList = new List<ITlvComponent>();
        }
    }
}
