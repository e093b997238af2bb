/*
 * Represents the noSuchObject marker, an element that carries no value.
 */
namespace Selnevel.PelneNex.Protocol.Snmp.Tlv
{
    /// <summary>
    /// TLV構造の要素「NoSuchObject（128）」を扱うための処理クラス
    /// </summary>
    public class NoSuchObject : AbstractPrimitiveTlv
    {
        /// <summary>
        /// NoSuchObjectのコンストラクタで、呼出し時にバイト配列を入力する。
        /// </summary>
        /// <param name="i_message">変換元となるバイト配列TLVバイナリ</param>
        /// <param name="i_messageOffset">TLVバイナリの開始地点</param>
        /// <param name="i_messageLength">TLVバイナリの長さ</param>
        public NoSuchObject(byte[] i_message, uint i_messageOffset, uint i_messageLength)
        {
            // The message bytes are ignored and only the tag is recorded, because this element has
            // no content to decode.
            m_DataType = Constants.TagId.NOSUCHOBJECT;
        }


        /// <summary>
        /// NoSuchObjectのコンストラクタ
        /// </summary>
        public NoSuchObject()
        {
            m_DataType = Constants.TagId.NOSUCHOBJECT;
        }


        /// <summary>
        /// 自インスタンスをバイナリインスタンスに変換する。
        /// </summary>
        /// <returns>変換後バイナリデータ</returns>
        public override byte[] ToByteArray()
        {
            // Serializes to a fixed two bytes: the tag 128, which fits in one byte, followed by a
            // zero length.
            return new byte[] { (byte)Constants.TagId.NOSUCHOBJECT, 0 };
        }
    }
}
