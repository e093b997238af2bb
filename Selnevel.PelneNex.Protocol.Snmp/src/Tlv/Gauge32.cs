/*
 * Represents an SNMP Gauge32 leaf that holds an unsigned 32-bit value, built either by decoding a
 * byte region or from a uint. ToByteArray rebuilds the tag, length and value encoding from that
 * value.
 */
namespace Selnevel.PelneNex.Protocol.Snmp.Tlv
{
    /// <summary>
    /// TLV構造の要素「Gauge32（66）」の値を使うための処理クラス
    /// </summary>
    public class Gauge32 : AbstractPrimitiveTlv
    {
        /// <summary>
        /// Gauge32が保持するデータ
        /// </summary>
        private uint m_value;


        /// <summary>
        /// Gauge32のコンストラクタで、呼出し時にバイト配列を入力する。
        /// </summary>
        /// <param name="i_message">変換元となるバイト配列TLVバイナリ</param>
        /// <param name="i_messageOffset">TLVバイナリの開始地点</param>
        /// <param name="i_messageLength">TLVバイナリの長さ</param>
        public Gauge32(byte[] i_message, uint i_messageOffset, uint i_messageLength)
        {
            m_DataType = Constants.TagId.GAUGE32;
            // TlvBitConverter.ToUInt32 decodes the region at the given offset and length. This
            // constructor reads no tag, so choosing Gauge32 for the region is left to the caller.
            m_value = m_tlvBitConverter.ToUInt32(i_message, i_messageOffset, i_messageLength);
        }


        /// <summary>
        /// Gauge32のコンストラクタで、整数値を入力する。
        /// </summary>
        /// <param name="i_value">TLV構造が持つ値</param>
        public Gauge32(uint i_value)
        {
            m_DataType = Constants.TagId.GAUGE32;
            m_value = i_value;
        }


        /// <summary>
        /// 自インスタンスをバイナリインスタンスに変換する。
        /// </summary>
        /// <returns>変換後バイナリデータ</returns>
        public override byte[] ToByteArray()
        {
            Selnevel.PelneNex.Protocol.Snmp.Tlv.Utility.TlvBitConverter tempTlvBitConverter = new Utility.TlvBitConverter();

            // Value
            var value = tempTlvBitConverter.GetBytes(m_value);

            // LengthをByte配列へ変換する
            var length = tempTlvBitConverter.GetBytesFromLength((uint)value.Length);


            // 本体
            var identifier = tempTlvBitConverter.GetBytesFromTagId((uint)m_DataType);
            // The layout is tag, then length, then value; for example, one tag byte, one length
            // byte and two value bytes give a four-byte array with the value at indexes 2 and 3.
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
        public uint Value
        {
            get { return m_value; }
        }
    }
}
