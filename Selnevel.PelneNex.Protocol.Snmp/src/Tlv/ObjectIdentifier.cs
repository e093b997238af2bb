using System;
using System.Collections.Generic;
using System.Linq;

namespace Selnevel.PelneNex.Protocol.Snmp.Tlv
{
    /// <summary>
    /// Meaning of this type is object identifier value
    /// </summary>
    public class ObjectIdentifier : AbstractPrimitiveTlv
    {

        /// <summary>
        /// Arcs are kept in order. The first two share one encoded byte.
        /// </summary>
        private IList<UInt32> m_list = new List<UInt32>();

        /// <summary>
        /// The first value byte packs arcs X and Y as X*40+Y, so 0x2B (43) gives 1 and 3. Every
        /// later arc is a base-128 group.
        /// </summary>
        public ObjectIdentifier(Byte[] i_message, UInt32 i_messageOffset, UInt32 i_messageLength)
        {
            m_DataType = Constants.TagId.OBJECTIDENTIFIRE;
            // An empty value is rejected because the first two arcs need at least one byte.
            if (i_messageLength < 1)
            {
                throw new IndexOutOfRangeException();
            }
            m_list.Add(DecodeFirstSubObjectIdentifire(i_message, i_messageOffset, i_messageLength));
            m_list.Add(DecodeSecondSubObjectIdentifire(i_message, i_messageOffset, i_messageLength));
            UInt32 l_offset;
            // Starts at 1 because the first byte has already been used for both leading arcs.
            UInt32 l_decodedLength = 1;
            while (l_decodedLength < i_messageLength)
            {
                // Passes only the remaining count, so one arc cannot read past the value span.
                m_list.Add(DecodeSubObjectIdentifire(i_message, i_messageOffset + l_decodedLength, i_messageLength - l_decodedLength, out l_offset));
                l_decodedLength += l_offset;
                if (i_messageLength < l_decodedLength)
                {
                    throw new IndexOutOfRangeException();
                }
            }
        }


        /// <summary>
        /// The array is copied element by element. Encoding reads elements 0 and 1, so fewer than
        /// two arcs throws IndexOutOfRangeException in ToByteArray.
        /// </summary>
        public ObjectIdentifier(UInt32[] i_valueArray)
        {
            m_DataType = Constants.TagId.OBJECTIDENTIFIRE;
            for (Int32 l_index = 0; l_index < i_valueArray.Length; ++l_index)
            {
                m_list.Add(i_valueArray[l_index]);
            }
        }


        /// <summary>
        /// Convert from this object to byte array.
        /// </summary>
        /// <returns>byte array of this object</returns>
        public override Byte[] ToByteArray()
        {
            Utility.TlvBitConverter l_bitConverter = new Utility.TlvBitConverter();
            Byte[] l_value = ValueToByteArray();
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
        /// It can get value of ObjectIdentifire as an array
        /// </summary>
        public UInt32[] ValueArray
        {
            get
            {
                UInt32[] l_returnValue = new UInt32[m_list.Count];
                m_list.CopyTo(l_returnValue, 0);
                return l_returnValue;
            }
        }

        /// <summary>
        /// length of value
        /// </summary>
        public Int32 Length
        {
            get { return m_list.Count; }
        }


        /// <summary>
        /// Decode first sub object identifire.
        /// </summary>
        /// <param name="i_target">target</param>
        /// <param name="i_offset">start position</param>
        /// <param name="i_count">count</param>
        /// <returns>decodeed value</returns>
        private UInt32 DecodeFirstSubObjectIdentifire(Byte[] i_target, UInt32 i_offset, UInt32 i_count)
        {
            // Reads only the first byte. Bytes 0 to 39 give 0 and 40 to 79 give 1.
            return i_target[i_offset] / 40u;
        }


        /// <summary>
        /// Decode second sub object identifire.
        /// </summary>
        /// <param name="i_target">target</param>
        /// <param name="i_offset">start position</param>
        /// <param name="i_count">count</param>
        /// <returns>decodeed value</returns>
        private UInt32 DecodeSecondSubObjectIdentifire(Byte[] i_target, UInt32 i_offset, UInt32 i_count)
        {
            // The remainder pairs with the quotient above: 43 % 40 = 3.
            return i_target[i_offset] % 40u;
        }


        /// <summary>
        /// Decode sub object idenifire.
        /// </summary>
        /// <param name="i_target">target</param>
        /// <param name="i_offset">start position</param>
        /// <param name="i_count">count</param>
        /// <param name="o_subOidLength">sub oid length</param>
        /// <returns>decodeed value</returns>
        private UInt32 DecodeSubObjectIdentifire(Byte[] i_target, UInt32 i_offset, UInt32 i_count, out UInt32 o_subOidLength)
        {
            // Each byte adds its low 7 bits, and a set top bit means more bytes follow. 86 48
            // gives (6 << 7) + 72 = 840, with a length of 2.
            UInt32 tmp_value = 0;
            o_subOidLength = 0;
            for (UInt32 tmp_leftCount = 0; tmp_leftCount < i_count; tmp_leftCount++)
            {
                o_subOidLength += 1;
                if (tmp_value <= 0x01FFFFFF) // 0x01FFFFFF is greatest value when shifted left by 7 bits will not cause overflow. (int r or unit r = varBind << 7 == varBind * 128 will not cause overflow)
                {
                    tmp_value <<= 7;
                    tmp_value += (byte)(i_target[i_offset + tmp_leftCount] & (byte)127); // 7 bits are used
                    
                    if ((i_target[i_offset + tmp_leftCount] & 0x80) == 0) // (Target & 0x80) means 10000000 (2), it is matter to convert tmp_value.
                    {
                        return tmp_value;
                    }

                }
                else
                {
                    throw new System.OverflowException();
                }

            }
            // Reached when every byte has its continuation bit set, so the arc never ends inside
            // the span.
            throw new IndexOutOfRangeException();
        }


        /// <summary>
        /// Convert from list&lt;UInt32&gt; to byte array.
        /// </summary>
        /// <returns>converted byte array</returns>
        private Byte[] ValueToByteArray()
        {
            Byte l_target;
            UInt32[] l_data = ValueArray;
            List<Byte> l_convertedData = new List<Byte>();
            // Inverse of the first-byte split: arcs 1 and 3 give 43 (0x2B).
            l_convertedData.Add((byte)((l_data[0] * 40 + l_data[1])));

            for (Int32 t1 = 2; t1 < l_data.Length; ++t1)
            {
                List<Byte> tmpByte = new List<Byte>();
                UInt32 l_temporaryBuffer = l_data[t1];
                // Low groups come out first. Every group after the first emitted gets the 0x80
                // bit, so after Reverse only the last byte has it clear. 840 gives 48, 86, then 86
                // 48. do-while makes an arc of 0 encode as one byte 00.
                do
                {
                    l_target = (byte)(l_temporaryBuffer & 127);
                    if (0 < tmpByte.Count)
                    {
                        l_target |= 128;
                    }
                    tmpByte.Add(l_target);
                    l_temporaryBuffer >>= 7;
                }
                while (0 < l_temporaryBuffer);

                tmpByte.Reverse();
                l_convertedData.AddRange(tmpByte);
            }

            Byte[] l_returnValue = new Byte[l_convertedData.Count];
            l_convertedData.CopyTo(l_returnValue, 0);
            return l_returnValue;
        }
    }
}
