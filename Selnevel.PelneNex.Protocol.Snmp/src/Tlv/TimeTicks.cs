/*
 * Holds a TIMETICKS value as an unsigned 32-bit number. It is decoded from the value bytes through
 * the inherited m_tlvBitConverter, while ToByteArray makes its own TlvBitConverter and writes the
 * fewest big-endian bytes that keep the top bit clear.
 */
using System;
using System.Runtime.Remoting.Messaging;

namespace Selnevel.PelneNex.Protocol.Snmp.Tlv
{
    /// <summary>
    /// Meaning of this type is unsigned integer value
    /// </summary>
    public class TimeTicks : AbstractPrimitiveTlv
    {
        private UInt32 m_value;

        public TimeTicks(Byte[] i_message, UInt32 i_messageOffset, UInt32 i_messageLength)
        {
            m_DataType = Constants.TagId.TIMETICKS;
            m_value = m_tlvBitConverter.ToUInt32(i_message, i_messageOffset, i_messageLength);
        }

        public TimeTicks(UInt32 i_value)
        {
            m_DataType = Constants.TagId.TIMETICKS;
            m_value = i_value;
        }

        /// <summary>
        /// Convert from this object to byte array.
        /// </summary>
        /// <returns>byte array of this object</returns>
        public override Byte[] ToByteArray()
        {
            Utility.TlvBitConverter l_bitConverter = new Utility.TlvBitConverter();
            // GetBytes(UInt32) drops leading zero bytes but keeps one before a set high bit: 5
            // becomes 05 and 200 becomes 00 C8, so values from 0x80000000 up take five bytes.
            Byte[] l_value = l_bitConverter.GetBytes(m_value);
            // With at most five value bytes, the length is always a single short-form byte.
            Byte[] l_length = l_bitConverter.GetBytesFromLength((UInt32)(l_value.Length));
            Byte[] l_tag = l_bitConverter.GetBytesFromTagId((UInt32)m_DataType);
            Byte[] returnBytes = new Byte[l_tag.Length + l_length.Length + l_value.Length];

            for (Int32 l_index = 0; l_index < l_tag.Length; ++l_index)
            {
                returnBytes[l_index] = l_tag[l_index];
            }

            for (Int32 l_index = 0; l_index < l_length.Length; ++l_index)
            {
                returnBytes[l_tag.Length + l_index] = l_length[l_index];
            }

            for (Int32 l_index = 0; l_index < l_value.Length; ++l_index)
            {
                returnBytes[l_tag.Length + l_length.Length + l_index] = l_value[l_index];
            }

            return returnBytes;
        }




        /// <summary>
        /// integer value
        /// </summary>
        public UInt32 Value
        {
            get { return m_value; }
        }
        


    }
}
