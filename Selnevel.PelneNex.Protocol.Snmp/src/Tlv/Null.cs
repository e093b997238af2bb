namespace Selnevel.PelneNex.Protocol.Snmp.Tlv
{
    /// <summary>
    /// TLV構造の要素「Null（5）」を扱うための処理クラス
    /// </summary>
    public class Null : AbstractPrimitiveTlv
    {
        /// <summary>
        /// Nullのコンストラクタで、呼出し時にバイト配列を入力する。
        /// </summary>
        /// <param name="i_message">変換元となるバイト配列TLVバイナリ</param>
        /// <param name="i_messageOffset">TLVバイナリの開始地点</param>
        /// <param name="i_messageLength">TLVバイナリの長さ</param>
        public Null(byte[] i_message, uint i_messageOffset, uint i_messageLength)
        {
            // The message contents are ignored. Null has no value.
            m_DataType = Constants.TagId.NULL;
        }


        /// <summary>
        /// Nullのコンストラクタ
        /// </summary>
        public Null()
        {
            m_DataType = Constants.TagId.NULL;
        }


        /// <summary>
        /// 自インスタンスをバイナリインスタンスに変換する。
        /// </summary>
        /// <returns>変換後バイナリデータ</returns>
        public override byte[] ToByteArray()
        {
            // The encoding is always the tag 5 followed by a zero length.
            return new byte[] { 0x05, 0x00 };
        }

    }

}
