/*
 * Represents an SNMP INTEGER leaf that holds a signed 32-bit value, built either from a byte
 * region or from an int, and re-encoded as tag, length and value.
 */
using Selnevel.PelneNex.Protocol.Snmp.Tlv.Enumerator;


namespace Selnevel.PelneNex.Protocol.Snmp.Tlv
{
    /// <summary>
    /// 「Identifier: 0x02(2)」のプリミティブタグを持つ構造体を扱うためのクラスです。
    /// 
    /// コンストラクタ呼出し時に Message を入力します。Identifier によって
    /// プリミティブタグを持つ構造体「0x02」がセットされると、
    /// このクラスは「0x02」に割り当てられます。
    /// 
    /// 実際の用途では、int型が使用されます。
    /// </summary>
    public class Integer : AbstractPrimitiveTlv
    {
        /// <summary>
        /// 整数値を格納するフィールド
        /// </summary>
        private int m_value;


        /// <summary>
        /// Integerのコンストラクタで、呼出し時にバイト配列を入力する。
        /// </summary>
        /// <param name="i_message">変換元となるバイト配列TLVバイナリ</param>
        /// <param name="i_messageOffset">TLVバイナリの開始地点</param>
        /// <param name="i_messageLength">TLVバイナリの長さ</param>
        public Integer(byte[] i_message, uint i_messageOffset, uint i_messageLength)
        {
            m_DataType = Constants.TagId.INTEGER;
            // TlvBitConverter.ToInt32 decodes the region at the given offset and length, and this
            // constructor does no tag or range check itself.
            m_value = m_tlvBitConverter.ToInt32(i_message, i_messageOffset, i_messageLength);
        }


        /// <summary>
        /// Integerのコンストラクタで、整数値を入力する。
        /// </summary>
        /// <param name="i_value">TLV構造が持つ値</param>
        public Integer(int i_value)
        {
            m_DataType = Constants.TagId.INTEGER;
            m_value = i_value;
        }


        /// <summary>
        /// 自インスタンスをバイナリインスタンスに変換する。
        /// </summary>
        /// <returns>変換後バイナリデータ</returns>
        public override byte[] ToByteArray()
        {
            // A new converter is created on each call. The value bytes come from the int overload
            // of GetBytes, and the length field is derived from their count.
            var tempTlvBitConverter = new Utility.TlvBitConverter();

            // Value
            var value = tempTlvBitConverter.GetBytes(m_value);

            // LengthをByte配列へ変換する
            var length = tempTlvBitConverter.GetBytesFromLength((uint)value.Length);

            // 本体
            var identifier = tempTlvBitConverter.GetBytesFromTagId((uint)m_DataType);
            // The layout is tag, then length, then value, and the three loops copy each part to
            // its offset; the value bytes start at identifier.Length + length.Length.
            byte[] totalByteArray = new byte[identifier.Length + length.Length + value.Length];

            for (int i = 0; i < identifier.Length; i++)
            {
                totalByteArray[i] = identifier[i];
            }
            for (int i = 0; i < length.Length; i++)
            {
                totalByteArray[identifier.Length + i] = length[i];
            }
            for (int i = 0; i < value.Length; i++)
            {
                totalByteArray[identifier.Length + length.Length + i] = value[i];
            }

            return totalByteArray;
        }


        /// <summary>
        /// 保持しているデータを取得する
        /// </summary>
        public int Value
        {
            // Returns the value as it was decoded or given, unchanged by serialization.
            get { return m_value; }
        }
    }
}
