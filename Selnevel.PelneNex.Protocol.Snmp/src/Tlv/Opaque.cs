/*
 * Holds an opaque value as raw bytes and writes it out as OctetString does, only under the OPAQUE
 * tag. The bytes come either from a slice of a received message or from a clone of caller bytes,
 * and ValueArray and ToByteArray hand out copies only.
 */
using System;
using System.Runtime.Remoting.Messaging;

namespace Selnevel.PelneNex.Protocol.Snmp.Tlv
{
    public class Opaque : AbstractPrimitiveTlv
    {
        private byte[] m_valueArray;

        
        public Opaque(Byte[] i_message, UInt32 i_messageOffset, UInt32 i_messageLength)
        {
            m_DataType = Constants.TagId.OPAQUE;
            // A zero length gives an empty value.
            m_valueArray = new byte[i_messageLength];

            for (int l_messageIndex = 0; l_messageIndex < i_messageLength; l_messageIndex++)
            {
                // The int index is cast to UInt32 to form the offset; bytes past the end of the
                // array throw IndexOutOfRangeException.
                m_valueArray[l_messageIndex] = i_message[i_messageOffset + (UInt32)l_messageIndex];
            }
        }

        /// <summary>
        /// Constructor for making a  message.
        /// </summary>
        /// <param name="i_valueArray">Value[Value]</param>
        public Opaque(Byte[] i_valueArray)
        {
            this.m_DataType = Constants.TagId.OPAQUE;
            // A null argument throws NullReferenceException at Clone.
            this.m_valueArray = (Byte[])i_valueArray.Clone();
        }

        /// <summary>
        /// Convert from this object to byteArray[].
        /// </summary>
        /// <returns>bytearray of this object.</returns>
        public override Byte[] ToByteArray()
        {

            Utility.TlvBitConverter l_bitConverter = new Utility.TlvBitConverter();
            Byte[] l_value = this.ValueArray;
            // A 5-byte value gives the length byte 05, so the whole encoding is 1 + 1 + 5 = 7
            // bytes.
            Byte[] l_length = l_bitConverter.GetBytesFromLength((UInt32)(l_value.Length));
            Byte[] l_tag = l_bitConverter.GetBytesFromTagId((UInt32)m_DataType);
            
            Byte[] returnBytes = new Byte[l_tag.Length + l_length.Length + l_value.Length];

            for (Int32 loopIndex = 0; loopIndex < l_tag.Length; ++loopIndex)
            {
                returnBytes[loopIndex] = l_tag[loopIndex];
            }

            for (Int32 loopIndex = 0; loopIndex < l_length.Length; ++loopIndex)
            {
                returnBytes[l_tag.Length + loopIndex] = l_length[loopIndex];
            }

            for (Int32 loopIndex = 0; loopIndex < l_value.Length; ++loopIndex)
            {
                returnBytes[l_tag.Length + l_length.Length + loopIndex] = l_value[loopIndex];
            }

            return returnBytes;
        }

        public Byte[] ValueArray
        {
            get { return (Byte[])this.m_valueArray.Clone(); }
        }


    }
}
