/*
 * Represents an SNMP IpAddress leaf that holds exactly four bytes. Both constructors reject other
 * lengths with InvalidDataException and copy the bytes. ValueArray hands out copies, so the stored
 * address cannot be changed from outside after construction.
 */
using System.IO;

using static Selnevel.PelneNex.Protocol.Snmp.Tlv.Constants;

namespace Selnevel.PelneNex.Protocol.Snmp.Tlv
{
    /// <summary>
    /// TLV構造の要素「IpAddress（64）」の値を使うための処理クラス
    /// SNMPのv1,v2cの仕様範囲では、要素の長さが常に4であることに注意すること。
    /// </summary>
    public class IpAddress : AbstractPrimitiveTlv
    {
        /// <summary>
        /// IpAddressが保持するデータ
        /// </summary>
        private byte[] m_valueArray;


        /// <summary>
        /// IpAddressのコンストラクタで、呼出し時にバイト配列を入力する。
        /// </summary>
        /// <param name="i_message">変換元となるバイト配列TLVバイナリ</param>
        /// <param name="i_messageOffset">TLVバイナリの開始地点</param>
        /// <param name="i_messageLength">TLVバイナリの長さ</param>
        public IpAddress(byte[] i_message, uint i_messageOffset, uint i_messageLength)
        {
            // The length is checked before any copy, so a region of 0 or 16 bytes fails here with
            // InvalidDataException.
            if (i_messageLength != IpAddressBytes)
            {
                throw new InvalidDataException();
            }
            m_DataType = Constants.TagId.IPADDRESS;
            m_valueArray = new byte[i_messageLength];
            // Copies bytes starting at i_messageOffset; if the offset plus 4 runs past the end of
            // i_message, the array access throws IndexOutOfRangeException.
            for (uint i = 0; i < i_messageLength; i++)
            {
                m_valueArray[i] = i_message[i_messageOffset + i];
            }
        }


        /// <summary>
        /// IpAddressのコンストラクタで、呼出し時に値を入力する。
        /// </summary>
        /// <param name="i_valueArray">変換元IPアドレスを指すバイト配列</param>
        public IpAddress(byte[] i_valueArray)
        {
            // A null array throws NullReferenceException at this length check, before the tag is
            // set.
            if (i_valueArray.Length != IpAddressBytes)
            {
                throw new InvalidDataException();
            }
            m_DataType = Constants.TagId.IPADDRESS;
            // Cloning keeps the caller's array separate from the stored address.
            m_valueArray = (byte[])i_valueArray.Clone();
        }


        /// <summary>
        /// 自インスタンスをバイナリインスタンスに変換する。
        /// </summary>
        /// <returns>変換後バイナリデータ</returns>
        public override byte[] ToByteArray()
        {
            Selnevel.PelneNex.Protocol.Snmp.Tlv.Utility.TlvBitConverter tempTlvBitConverter = new Utility.TlvBitConverter();

            // Value
            var value = ValueArray;

            // LengthをByte配列へ変換する
            var length = tempTlvBitConverter.GetBytesFromLength((uint)value.Length);


            // 本体
            var identifier = tempTlvBitConverter.GetBytesFromTagId((uint)m_DataType);
            // With four value bytes the length field is computed from 4, so the result is the tag
            // bytes, then the length bytes, then the four address bytes.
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
        public byte[] ValueArray
        {
            // Returns a clone on every read, so each access allocates a new four-byte array.
            get { return (byte[])m_valueArray.Clone(); }
        }
    }
}
